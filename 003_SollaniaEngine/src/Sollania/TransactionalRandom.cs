/*
 * Gives random doubles that can be replayed. After Capture, each draw is recorded so that Restore
 * can rewind the cursor and later calls return the same values before fresh ones.
 */
using System;
using System.Collections.Generic;

namespace Sollania;

internal sealed class TransactionalRandom
{
    private readonly Random _random;
    private readonly List<double> _draws;
    private int _cursor;
    private bool _recording;

    public TransactionalRandom(int? seed = null)
    {
        _random = seed is { } value ? new Random(value) : new Random();
        _draws = [];
    }

    /// <summary>
    /// Drops draws already consumed, so the returned checkpoint is always 0.
    /// </summary>
    internal int Capture()
    {
        _recording = true;
        if (_cursor > 0)
            _draws.RemoveRange(0, _cursor);
        _cursor = 0;
        return _cursor;
    }

    internal void Restore(int cursor) => _cursor = cursor;

    internal double NextDouble()
    {
        if (!_recording)
            return _random.NextDouble();

        if (_cursor == _draws.Count)
            _draws.Add(_random.NextDouble());
        return _draws[_cursor++];
    }
}
