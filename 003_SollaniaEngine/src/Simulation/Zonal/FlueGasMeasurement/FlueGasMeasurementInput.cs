using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.FlueGasMeasurement;

/// <summary>
/// Points the measurement at the boiler-exit gaseous stream.
/// </summary>
public sealed record FlueGasMeasurementInput
{
    /// <summary>
    /// Initializes a new step input after checking that the measured stream has a dry gaseous composition.
    /// </summary>
    /// <param name="stackExhaustGas">Hot-gas stream at the measured boiler exit.</param>
    /// <param name="oxygenSetpointFraction">Value compared with the dry stack oxygen fraction.</param>
    /// <param name="baseLambdaCommand">Unmodified operator lambda command used as the controller bias.</param>
    /// <param name="airGasAutomaticEnabled">True when the closed-loop master and airflow path are enabled.</param>
    /// <param name="oxygenTrimEnabled">True when measured stack oxygen may adjust the final command.</param>
    /// <param name="stepSeconds">Positive simulation time covered by this sample in seconds.</param>
    /// <param name="actualPressureKpaAbsolute">Positive actual pressure in kilopascals absolute.</param>
    public FlueGasMeasurementInput(
        HotGasStream stackExhaustGas,
        double oxygenSetpointFraction,
        double baseLambdaCommand,
        bool airGasAutomaticEnabled,
        bool oxygenTrimEnabled,
        double stepSeconds,
        double actualPressureKpaAbsolute)
    {
        ArgumentNullException.ThrowIfNull(stackExhaustGas);
        // Both limits are inclusive, so a target of exactly zero or exactly one oxygen is
        // accepted.
        if (!double.IsFinite(oxygenSetpointFraction) || oxygenSetpointFraction is < 0d or > 1d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(oxygenSetpointFraction),
                oxygenSetpointFraction,
                "Oxygen setpoint must be a finite fraction from zero to one.");
        }

        // Zero and negative commands are rejected because the command serves as a multiplicative
        // air-to-fuel bias.
        if (!double.IsFinite(baseLambdaCommand) || baseLambdaCommand <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(baseLambdaCommand),
                baseLambdaCommand,
                "Base lambda command must be finite and greater than zero.");
        }

        if (!double.IsFinite(stepSeconds) || stepSeconds <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(stepSeconds),
                stepSeconds,
                "Step duration must be finite and greater than zero.");
        }

        // The dry basis leaves out water vapour and any other species. A stream that is all
        // moisture, or that has empty fractions, sums to nearly zero here.
        double drySpecies =
            stackExhaustGas.Composition.CarbonDioxideMassFraction
            + stackExhaustGas.Composition.NitrogenMassFraction
            + stackExhaustGas.Composition.OxygenMassFraction
            + stackExhaustGas.Composition.SulfurDioxideMassFraction;
        // The threshold of 1e-9, rather than zero, also rejects sums left over only by round-off.
        // This keeps a positive denominator for any oxygen fraction expressed on a dry basis.
        if (drySpecies <= 1e-9)
        {
            throw new ArgumentException(
                "Stack gas must contain a positive dry gaseous fraction.",
                nameof(stackExhaustGas));
        }

        // This check runs after the composition check, so a stream with no dry fraction is
        // reported first. Unlike the other checks, it throws without a value or message.
        if (!double.IsFinite(actualPressureKpaAbsolute) || actualPressureKpaAbsolute <= 0d)
            throw new ArgumentOutOfRangeException(nameof(actualPressureKpaAbsolute));
        // Properties are assigned only after every check has passed, so a rejected sample never
        // yields a partly filled instance.
        ActualPressureKpaAbsolute = actualPressureKpaAbsolute;
        StackExhaustGas = stackExhaustGas;
        OxygenSetpointFraction = oxygenSetpointFraction;
        BaseLambdaCommand = baseLambdaCommand;
        // The two flags are not cross-checked, so trim may be enabled while automatic air-gas
        // control is off. Any combination is stored as given.
        AirGasAutomaticEnabled = airGasAutomaticEnabled;
        OxygenTrimEnabled = oxygenTrimEnabled;
        StepSeconds = stepSeconds;
    }

    /// <summary>
    /// Actual pressure in kilopascals absolute.
    /// </summary>
    public double ActualPressureKpaAbsolute { get; }

    /// <summary>
    /// Hot-gas stream at the measured boiler exit.
    /// </summary>
    public HotGasStream StackExhaustGas { get; }

    /// <summary>
    /// Oxygen fraction target compared with the dry stack fraction.
    /// </summary>
    public double OxygenSetpointFraction { get; }

    /// <summary>
    /// Current unmodified operator base lambda command.
    /// </summary>
    public double BaseLambdaCommand { get; }

    /// <summary>
    /// True when the closed-loop master and airflow path are enabled.
    /// </summary>
    public bool AirGasAutomaticEnabled { get; }

    /// <summary>
    /// True when measured stack oxygen may adjust the final command.
    /// </summary>
    public bool OxygenTrimEnabled { get; }

    /// <summary>
    /// Simulation time covered by this sample in seconds.
    /// </summary>
    public double StepSeconds { get; }
}
