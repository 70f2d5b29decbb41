/*
 * Builds the engine and exposes its read-only views. The constructor validates the operational
 * projection and then the zonal runtime configuration, and requires the fixed step to equal the
 * configured macro step; each check throws `ArgumentException` with the messages joined one per
 * line. It then cold-starts the operational model and the zonal plant, zeroes the fuel and air
 * demands, installs default actuators and control modes, and wires two seeded scenario generators
 * to the steam valve and fuel moisture. Finally it sets Ready and publishes a first snapshot.
 * `GetSnapshot` reads the published snapshot with `Volatile.Read`.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Commands;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Hosting.RemotePlant;
using Sollania.Engine.Time;
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Validation;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// Capacity for the logical transition journal held in `_logicalTransitions`.
    /// </summary>
    private const int LogicalTransitionJournalCapacity = 256;

    private readonly OperationalPlantModel _plant;
    private readonly SimulationClock _clock;
    private readonly IFactoryBoundaryPressureProvider _factoryBoundaryPressureProvider;
    /// <summary>
    /// Two scenario generators. Handlers attached in the constructor turn their values into the
    /// steam valve and fuel moisture commands.
    /// </summary>
    private readonly ActivitySimClass _consumptionScenario = new();
    private readonly ActivitySimClass _moistureScenario = new();
    private readonly Queue<EngineLogicalTransitionSnapshot> _logicalTransitions = new();
    private Configuration _activeConfiguration;
    private ZonalPlantConfiguration _activeZonalConfiguration;
    private ZonalPlantRuntime _zonalPlant;
    private ZonalPlantStepResult _lastZonalStep;
    private SteamWaterLevelReferenceProjection _lastWaterLevelProjection;
    private EngineActuatorCommands _actuators = new();
    private EngineControlModes _controlModes = new();
    private AirGasControlState _airGasControl = AirGasControlState.Cold;
    /// <summary>
    /// Both revisions start at 1 and are incremented when configuration or actuator inputs change.
    /// </summary>
    private long _configurationRevision = 1L;
    private long _actuatorRevision = 1L;
    private EngineLifecycleState _lifecycle;
    private EngineFaultSnapshot _fault;
    private EngineSnapshot _latestSnapshot;
    private EngineSnapshot _lastValidSnapshot;
    private AirGasNetworkParameters _airGasParameters;
    private double _bagasseAirDemand;
    private double _gasAirDemand;
    private double _baseFuelRequested;
    private double _assistFuelRequested;
    private double _baseFuelLimited;
    private double _assistFuelLimited;
    private long _snapshotSequence;
    private long _stepDurationTicksTotal;
    private long _measuredStepCount;
    /// <summary>
    /// Five-slot store of recent step durations, kept together with the total, count and cursor
    /// fields that follow it.
    /// </summary>
    private readonly long[] _recentStepDurationTicks = new long[5];
    private long _recentStepDurationTicksTotal;
    private int _recentStepDurationCount;
    private int _recentStepDurationCursor;
    private double _lastStepMicroseconds;
    private bool _lowWaterPurgeInterlock;
    private FlameoutState _flameout = new(false, false, 0L, "", false);
    private EngineLogicalState _logicalState;
    private bool _resetLowTemperatureAlarm;
    private long _logicalTransitionSequence;
    private bool _diagnosticsRequested;
    private bool _pressureSetpointExplicitlyCommanded;
    private SteamDeliverySolidsSnapshot _steamDeliverySolids = new();
    private int _mutationGate;
    private FeedwaterManifoldResult _feedwaterCandidate;
    private FeedwaterTankBoundary _tankBoundary;
    private bool _useFiniteFeedwaterTank;
    private bool _initialDrumSolidsPending;
    private double _feedwaterIntegralBefore;
    private double _feedwaterSolidsBefore;
    private double _feedwaterLiquidBefore;

    /// <summary>Creates and synchronously cold-starts the zonal plant, then publishes Ready.</summary>
    /// <param name="initialZonalConfiguration">Compiled educational reference when null.</param>
    /// <param name="factoryBoundaryPressureProvider">Optional; the configured provider is used when null.</param>
    public SimulationEngine(
        OperationalPlantModel? plant = null,
        double fixedStepSeconds = 1.0 / 50.0,
        ZonalPlantConfiguration? initialZonalConfiguration = null,
        IFactoryBoundaryPressureProvider? factoryBoundaryPressureProvider = null)
    {
        // A null configuration falls back to the educational reference default.
        var zonalConfiguration = initialZonalConfiguration ?? ZonalEducationalReferenceProfile.CreateDefault();
        _activeConfiguration = OperationalConfigurationProjection.Create(zonalConfiguration);
        // The operational projection is validated before the zonal configuration itself.
        var configurationErrors = EngineConfigurationValidator.Validate(_activeConfiguration);
        if (!configurationErrors.IsEmpty)
            throw new ArgumentException(string.Join(Environment.NewLine, configurationErrors), nameof(initialZonalConfiguration));
        _activeZonalConfiguration = zonalConfiguration;
        var zonalErrors = ZonalConfigurationValidator.ValidateForRuntime(_activeZonalConfiguration);
        if (!zonalErrors.IsEmpty)
        {
            // Zonal errors are reported as "path: message", one per line.
            throw new ArgumentException(
                string.Join(Environment.NewLine, zonalErrors.Select(error => error.Path + ": " + error.Message)),
                nameof(initialZonalConfiguration));
        }

        // Tolerance is 1e-12 s. The default step, 1/50 = 0.02 s, must match `MacroStepSeconds`.
        if (Math.Abs(fixedStepSeconds - _activeZonalConfiguration.Numerics.MacroStepSeconds) > 1.0e-12)
        {
            throw new ArgumentException(
                "The engine fixed step must match ZonalPlantConfiguration.Numerics.MacroStepSeconds.",
                nameof(fixedStepSeconds));
        }

        _plant = plant ?? new OperationalPlantModel();
        _factoryBoundaryPressureProvider = factoryBoundaryPressureProvider ?? ConfiguredFactoryBoundaryPressureProvider.Instance;
        // The configuration is applied without reconciling dynamic state, and the model is then
        // cold-started at 0.0.
        _plant.ApplyConfiguration(_activeConfiguration, reconcileDynamicState: false);
        _plant.ResetColdStart(0.0);
        var coldPlant = CreateColdZonalPlant(_activeZonalConfiguration);
        _zonalPlant = coldPlant.Plant;
        _lastZonalStep = coldPlant.Step;
        _initialDrumSolidsPending = true;
        _steamDeliverySolids = new SteamDeliverySolidsSnapshot();
        _airGasControl = AirGasControlState.Cold;
        _flameout = new FlameoutState(false, false, 0L, "", false);
        // The chained assignment zeroes all six fuel and air demand values in one statement.
        _assistFuelLimited = _baseFuelLimited = _assistFuelRequested = _baseFuelRequested = _gasAirDemand = _bagasseAirDemand = 0.0;
        _airGasParameters = null;
        _resetLowTemperatureAlarm = true;
        ProjectZonalState(_lastZonalStep);
        ResetPressureSetpoint();
        _actuators = CreateDefaultActuatorCommands();
        _controlModes = CreateDefaultControlModes();
        ConfigureAutomaticScenarios();
        // Fixed seeds make the scenario sequences repeat the same way for every engine instance.
        _consumptionScenario.SetRandomSeed(20_260_804);
        _moistureScenario.SetRandomSeed(20_260_805);
        _consumptionScenario.OnConsumptionChanged += value =>
        {
            // The scenario value is read as a percentage, so 75 becomes a valve of 0.75, clamped
            // to [0, 1].
            _actuators.SteamValve = Math.Clamp(value / 100.0, 0.0, 1.0);
            _actuatorRevision++;
        };
        _moistureScenario.OnConsumptionChanged += value =>
        {
            var reference = _activeConfiguration.Fuel.Moisture_wb;
            // The value shifts moisture by up to ±10 % of the reference. For a reference of 0.5
            // and a value of 100: 0.5 + 1 × 0.10 × 0.5 = 0.55. The result is clamped to [0, 0.95].
            _actuators.FuelMoistureFraction = Math.Clamp(reference + value / 100.0 * 0.10 * reference, 0.0, 0.95);
            _actuatorRevision++;
        };
        _clock = new SimulationClock(fixedStepSeconds);
        // Ready is set before the logical state is evaluated and the first snapshot is built, and
        // that snapshot also seeds the last valid snapshot.
        _lifecycle = EngineLifecycleState.Ready;
        EvaluateLogicalState();
        _latestSnapshot = BuildSnapshot(default);
        _lastValidSnapshot = _latestSnapshot;
    }

    public EngineLifecycleState Lifecycle => _lifecycle;
    internal SimulationClock Clock => _clock;
    internal OperationalPlantModel Plant => _plant;
    public int ConcurrentMutationViolationCount { get; private set; }

    /// <summary>Reads the latest immutable snapshot lock-free; never exposes mutable model or clock state.</summary>
    public EngineSnapshot GetSnapshot() => Volatile.Read(ref _latestSnapshot);

    /// <summary>
    /// Returns a clone, so callers cannot change the active operational configuration.
    /// </summary>
    public Configuration GetActiveConfigurationCopy() => _activeConfiguration.Clone();

    /// <summary>
    /// Returned as it is. Setpoint changes replace this field with a new configuration value rather
    /// than editing the one handed out.
    /// </summary>
    public ZonalPlantConfiguration GetActiveZonalConfiguration() => _activeZonalConfiguration;
}
