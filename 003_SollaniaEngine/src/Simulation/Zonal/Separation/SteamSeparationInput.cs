using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Separation;

/// <summary>
/// Describes the wet separator discharge stream for one macro-step.
/// </summary>
public sealed record SteamSeparationInput
{
    /// <summary>
    /// Creates one saturated wet-steam separation input.
    /// </summary>
    /// <param name="wetSteamIn">Saturated wet steam entering the wetness separator.</param>
    /// <param name="macroStepSeconds">Macro-step duration in seconds.</param>
    public SteamSeparationInput(SteamStream wetSteamIn, double macroStepSeconds)
    {
        // A null stream is rejected first so the quality check below never dereferences null.
        ArgumentNullException.ThrowIfNull(wetSteamIn);
        // Only a stream carrying a vapour quality is accepted, which is what lets the inlet vapour
        // flow property use the null-forgiving Value; for example, 2 kg/s at quality 0.9 splits
        // into 1.8 kg/s vapour and 0.2 kg/s liquid.
        if (!wetSteamIn.VaporQualityFraction.HasValue)
        {
            throw new ArgumentException(
                "The separator inlet must be a saturated liquid-vapor mixture.",
                nameof(wetSteamIn));
        }

        // NaN fails IsFinite, so zero, negative, NaN and infinite durations all throw here.
        if (!double.IsFinite(macroStepSeconds) || macroStepSeconds <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(macroStepSeconds),
                macroStepSeconds,
                "Macro-step duration must be finite and greater than zero.");
        }

        WetSteamIn = wetSteamIn;
        MacroStepSeconds = macroStepSeconds;
    }

    /// <summary>
    /// Gets the wet steam entering the separator.
    /// </summary>
    public SteamStream WetSteamIn { get; }

    /// <summary>
    /// Gets the finite macro-step duration in seconds.
    /// </summary>
    public double MacroStepSeconds { get; }

    /// <summary>
    /// Gets vapor mass flow entering the separator.
    /// </summary>
    public double InletVaporMassFlowKgPerSecond =>
        WetSteamIn.MassFlowKgPerSecond * WetSteamIn.VaporQualityFraction!.Value;

    /// <summary>
    /// Gets liquid mass flow entering the separator.
    /// </summary>
    public double InletLiquidMassFlowKgPerSecond =>
        WetSteamIn.MassFlowKgPerSecond - InletVaporMassFlowKgPerSecond;
}
