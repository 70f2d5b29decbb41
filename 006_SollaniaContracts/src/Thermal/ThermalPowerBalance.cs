/*
 * Immutable record of a thermal power balance: one input power set against the terms that account
 * for where it went. The constructor checks each term and the combined sum, then builds a
 * ThermalResidual once purely to reject inputs that cannot produce one. So every existing instance
 * has finite terms, a positive minimum reference power and a valid residual. Residual is
 * recomputed on each read from the stored terms through the same factory.
 */
using System;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Thermal;

public readonly record struct ThermalPowerBalance
{
    /// <summary>
    /// Convenience overload for callers with no heat gained from the environment; it forwards zero
    /// for that term.
    /// </summary>
    public ThermalPowerBalance(
        double inputPowerKw,
        double usefulHeatToSteamKw,
        double environmentLossKw,
        double storageRateKw,
        double downstreamPowerKw,
        double minimumReferencePowerKw)
        : this(
            inputPowerKw,
            usefulHeatToSteamKw,
            environmentLossKw,
            environmentHeatGainKw: 0.0,
            storageRateKw,
            downstreamPowerKw,
            minimumReferencePowerKw)
    {
    }

    /// <summary>
    /// System.Text.Json uses this constructor, so deserialized balances pass the same checks.
    /// Input, storage and downstream terms may be negative; useful heat, environment loss and
    /// environment gain must be zero or more.
    /// </summary>
    [JsonConstructor]
    public ThermalPowerBalance(
        double inputPowerKw,
        double usefulHeatToSteamKw,
        double environmentLossKw,
        double environmentHeatGainKw,
        double storageRateKw,
        double downstreamPowerKw,
        double minimumReferencePowerKw)
    {
        RequireFinite(inputPowerKw, nameof(inputPowerKw));
        RequireNonNegativeFinite(usefulHeatToSteamKw, nameof(usefulHeatToSteamKw));
        RequireNonNegativeFinite(environmentLossKw, nameof(environmentLossKw));
        RequireNonNegativeFinite(environmentHeatGainKw, nameof(environmentHeatGainKw));
        RequireFinite(storageRateKw, nameof(storageRateKw));
        RequireFinite(downstreamPowerKw, nameof(downstreamPowerKw));
        RequirePositiveFinite(minimumReferencePowerKw, nameof(minimumReferencePowerKw));

        // This sum is checked on its own because large finite terms can still add up to infinity.
        var accountedPowerKw = usefulHeatToSteamKw + environmentLossKw
                               - environmentHeatGainKw + storageRateKw + downstreamPowerKw;
        RequireFinite(accountedPowerKw, nameof(accountedPowerKw));
        // The result is discarded. The call throws before any property is set if input minus
        // accounted overflows to infinity, for example an input of 1e308 with an accounted power
        // of -1e308.
        _ = ThermalResidual.FromPowerTerms(inputPowerKw, accountedPowerKw, minimumReferencePowerKw);

        InputPowerKw = inputPowerKw;
        UsefulHeatToSteamKw = usefulHeatToSteamKw;
        EnvironmentLossKw = environmentLossKw;
        EnvironmentHeatGainKw = environmentHeatGainKw;
        StorageRateKw = storageRateKw;
        DownstreamPowerKw = downstreamPowerKw;
        MinimumReferencePowerKw = minimumReferencePowerKw;
    }

    public double InputPowerKw { get; }

    public double UsefulHeatToSteamKw { get; }

    public double EnvironmentLossKw { get; }

    public double EnvironmentHeatGainKw { get; }

    /// <summary>
    /// Negative when the environment gives more heat than it takes.
    /// </summary>
    public double EnvironmentNetPowerKw => EnvironmentLossKw - EnvironmentHeatGainKw;

    public double StorageRateKw { get; }

    public double DownstreamPowerKw { get; }

    public double MinimumReferencePowerKw { get; }

    /// <summary>
    /// Same formula as the constructor's sum. For example, input 1000, useful 800, loss 50, gain
    /// 10, storage 20 and downstream 100 give 960 accounted, a residual of 40 kW and a relative
    /// value of 0.04.
    /// </summary>
    public double AccountedPowerKw =>
        UsefulHeatToSteamKw + EnvironmentNetPowerKw + StorageRateKw + DownstreamPowerKw;

    public ThermalResidual Residual => ThermalResidual.FromPowerTerms(
        InputPowerKw,
        AccountedPowerKw,
        MinimumReferencePowerKw);

    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
        {
            throw new ArgumentOutOfRangeException(parameterName, "Value must be finite.");
        }
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        RequireFinite(value, parameterName);
        if (value < 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, "Value must be greater than or equal to zero.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        RequireFinite(value, parameterName);
        if (value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, "Value must be greater than zero.");
        }
    }
}
