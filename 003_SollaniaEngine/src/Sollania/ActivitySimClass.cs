/*
 * Generates a smoothly varying consumption value. Each time step is cut into fixed update
 * intervals, and on each interval the value moves along a smoothstep curve from the segment's
 * start toward a randomly drawn target, over a randomly drawn duration. Step drives the loop: it
 * calls TryAdvanceOneUpdate until no full interval is left and raises OnConsumptionChanged once
 * per interval advanced. All fields are guarded by one lock, and the event is raised outside it.
 * Start must run first, since updates are skipped while not running or while paused.
 */
namespace Sollania;

public sealed class ActivitySimClass
{
    /// <summary>
    /// Slack in the interval check, so time that should add up to exactly one interval still counts
    /// despite floating-point rounding.
    /// </summary>
    private const double TimeEpsilon = 1e-12;
    private readonly object _sync = new();
    /// <summary>
    /// Replaced by SetRandomSeed; its cursor is part of StepState, so capture and restore also
    /// rewind the random draws.
    /// </summary>
    private TransactionalRandom _rand = new();

    public double MinConsumption { get; set; } = 50;
    public double MaxConsumption { get; set; } = 90;

    public double MinSegmentSeconds { get; set; } = 4;
    public double MaxSegmentSeconds { get; set; } = 8;

    public int UpdatesPerSecond { get; set; } = 20;

    private double _startConsumption;
    private double _targetConsumption;
    private double _segmentDuration;
    private double _segmentElapsed;
    private double _accumulatedTime;
    private double _currentConsumption;

    private bool _paused;
    private bool _running;

    /// <summary>
    /// Текущее потребление (кг/с), чтобы системы (UV, NH3) могли реагировать.
    /// </summary>
    public double CurrentConsumption
    {
        get
        {
            lock (_sync)
            {
                return _currentConsumption;
            }
        }
    }

    /// <summary>
    /// Пауза генератора (не путать с Stop: при Stop внутренний счётчик сбрасывается).
    /// </summary>
    public bool Pause
    {
        get
        {
            lock (_sync)
            {
                return _paused;
            }
        }
        set
        {
            lock (_sync)
            {
                _paused = value;
            }
        }
    }

    public bool IsRunning
    {
        get
        {
            lock (_sync)
            {
                return _running;
            }
        }
    }

    /// <summary>
    /// Событие: любое изменение текущего потребления.
    /// </summary>
    public event Action<double>? OnConsumptionChanged;

    /// <summary>
    /// Copies every stepping field plus the random cursor; RestoreStepState writes the same set
    /// back, returning the generator to the captured point.
    /// </summary>
    internal StepState CaptureStepState()
    {
        return new StepState
        {
            _startConsumption = _startConsumption,
            _targetConsumption = _targetConsumption,
            _segmentDuration = _segmentDuration,
            _segmentElapsed = _segmentElapsed,
            _accumulatedTime = _accumulatedTime,
            _currentConsumption = _currentConsumption,
            _paused = _paused,
            _running = _running,
            RandomCursor = _rand.Capture(),
        };
    }

    internal void RestoreStepState(StepState state)
    {
        _startConsumption = state._startConsumption;
        _targetConsumption = state._targetConsumption;
        _segmentDuration = state._segmentDuration;
        _segmentElapsed = state._segmentElapsed;
        _accumulatedTime = state._accumulatedTime;
        _currentConsumption = state._currentConsumption;
        _paused = state._paused;
        _running = state._running;
        _rand.Restore(state.RandomCursor);
    }

    internal sealed record StepState
    {
        public required double _startConsumption { get; init; }
        public required double _targetConsumption { get; init; }
        public required double _segmentDuration { get; init; }
        public required double _segmentElapsed { get; init; }
        public required double _accumulatedTime { get; init; }
        public required double _currentConsumption { get; init; }
        public required bool _paused { get; init; }
        public required bool _running { get; init; }
        public required int RandomCursor { get; init; }
    }

    /// <summary>
    /// Случайная повторяемая последовательность (в т.ч. для replay после рестарта).
    /// </summary>
    public void SetRandomSeed(int seed)
    {
        lock (_sync)
        {
            _rand = new TransactionalRandom(seed);
        }
    }

    /// <summary>
    /// Устанавливает начальное потребление (без события).
    /// </summary>
    public void Start(double initialConsumption)
    {
        lock (_sync)
        {
            _currentConsumption = initialConsumption;

            _startConsumption = initialConsumption;
            _targetConsumption = initialConsumption;
            // Makes the segment look finished, so the first update draws a new target and
            // duration, starting from the initial consumption.
            _segmentElapsed = _segmentDuration;
            _accumulatedTime = 0.0;

            _paused = false;
            _running = true;
        }
    }

    /// <summary>
    /// Clears only leftover time; consumption and segment progress stay, and a later Start
    /// overwrites them.
    /// </summary>
    public void Stop()
    {
        lock (_sync)
        {
            _running = false;
            _accumulatedTime = 0.0;
        }
    }

    /// <summary>
    /// Диапазоны load / сегментов без нового экземпляра (редактирование компонента в шлюзе).
    /// </summary>
    public void ApplyConfiguration(
        double minConsumption,
        double maxConsumption,
        double minSegmentSeconds,
        double maxSegmentSeconds)
    {
        lock (_sync)
        {
            MinConsumption = minConsumption;
            MaxConsumption = maxConsumption;
            MinSegmentSeconds = minSegmentSeconds;
            MaxSegmentSeconds = maxSegmentSeconds;
            // Keeps the current target inside the new range.
            _targetConsumption = Math.Clamp(_targetConsumption, MinConsumption, MaxConsumption);
            // Forces a fresh segment on the next update, drawn from the new limits.
            _segmentElapsed = _segmentDuration;
        }
    }

    /// <summary>
    /// Шаг по времени. Вызывать из DeviceLoopService.
    /// </summary>
    /// <param name="dt">Хост на время теста может передавать кэпнутый dt (реал-тайм не зависит).</param>
    public void Step(double dt)
    {
        // Non-finite or non-positive steps are ignored and raise no event.
        if (!double.IsFinite(dt) || dt <= 0.0)
        {
            return;
        }

        while (TryAdvanceOneUpdate(dt, out var consumption))
        {
            // The step's time is added only on the first pass; later passes use up time already
            // accumulated. With 20 updates per second (0.05 s) and dt 0.12, two updates run and
            // 0.02 s carries over.
            dt = 0.0;
            OnConsumptionChanged?.Invoke(consumption);
        }
    }

    private bool TryAdvanceOneUpdate(double dt, out double consumption)
    {
        lock (_sync)
        {
            consumption = _currentConsumption;

            // While paused, dt is not added, but leftover accumulated time is kept.
            if (!_running || _paused)
            {
                return false;
            }

            _accumulatedTime += dt;

            // UpdatesPerSecond below 1 is treated as 1, so the interval is at most one second.
            var maxInterval = 1.0 / Math.Max(1, UpdatesPerSecond);

            if (_accumulatedTime + TimeEpsilon < maxInterval)
            {
                return false;
            }

            // The epsilon can let the total fall just short of one interval; Max stops it from
            // going negative.
            _accumulatedTime = Math.Max(0.0, _accumulatedTime - maxInterval);

            if (_segmentElapsed >= _segmentDuration)
            {
                _startConsumption = _currentConsumption;

                var span = MaxConsumption - MinConsumption;
                // The draw scales the configured range; with 50 to 90 and a draw of 0.25 the
                // target is 60.
                _targetConsumption = MinConsumption + _rand.NextDouble() * span;

                var durSpan = MaxSegmentSeconds - MinSegmentSeconds;
                _segmentDuration = MinSegmentSeconds + _rand.NextDouble() * durSpan;

                _segmentElapsed = 0.0;
            }

            _segmentElapsed += maxInterval;

            // Capped at 1, so the final interval of a segment lands exactly on the target.
            var t = Math.Min(1.0, _segmentElapsed / _segmentDuration);
            // Eases in and out: 0 gives 0, 0.5 gives 0.5, 1 gives 1, with zero slope at both ends.
            var eased = t * t * (3 - 2 * t); // smoothstep

            var value = _startConsumption + (_targetConsumption - _startConsumption) * eased;

            _currentConsumption = value;
            consumption = value;

            return true;
        }
    }
}
