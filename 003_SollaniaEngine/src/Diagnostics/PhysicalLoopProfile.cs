using System.Diagnostics;

namespace Sollania.Engine.Diagnostics;

internal static class PhysicalLoopProfile
{
    private static readonly long[] Ticks = new long[Enum.GetValues<PhysicalLoopBlock>().Length];
    private static readonly long[] Calls = new long[Ticks.Length];

    internal static bool Enabled
    {
#if PHYSICAL_LOOP_PROFILE
        get => true;
#else
        get => false;
#endif
    }

    internal static Scope Begin(PhysicalLoopBlock block) => new(block);

    internal static object ReadAndReset() => Enum.GetValues<PhysicalLoopBlock>().Select(block => new
    {
        section = block.ToString(),
        microseconds = Interlocked.Exchange(ref Ticks[(int)block], 0) * 1_000_000.0 / Stopwatch.Frequency,
        calls = Interlocked.Exchange(ref Calls[(int)block], 0)
    }).ToArray();

    internal readonly struct Scope : IDisposable
    {
        private readonly PhysicalLoopBlock _block;
        private readonly long _started;

        public Scope(PhysicalLoopBlock block) { _block = block; _started = Stopwatch.GetTimestamp(); }
        public void Dispose()
        {
            Interlocked.Add(ref Ticks[(int)_block], Stopwatch.GetTimestamp() - _started);
            Interlocked.Increment(ref Calls[(int)_block]);
        }
    }
}
