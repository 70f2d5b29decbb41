/*
 * Turns one engine snapshot that carries zonal plant data into a fixed, ordered list of ten
 * label-id/display-text pairs, tagged with the snapshot's sequence number. Create checks that the
 * zonal data is present and that the snapshot's identity values are finite and nonnegative. It
 * then passes each temperature through Label, which rejects non-finite or negative Kelvin values.
 * A temperature whose stream has no mass flow, or whose combustion has released no power, is shown
 * as "prefix N/A"; every other one is shown in whole degrees Celsius. OptionalLabel handles the
 * adiabatic flame temperature, which may be absent.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;

namespace Sollania;

/// <summary>Immutable, separately numbered mimic labels derived from one complete runtime snapshot.</summary>
public sealed record ZonalMimicTemperaturePresentation
{
    /// <summary>
    /// These ids are the keys of the Labels pairs and identify which mimic element each text
    /// belongs to.
    /// </summary>
    public const string CombustionSourceTemperatureLabelId = "COMB_SOURCE_TEMP";
    public const string TheoreticalAdiabaticFlameTemperatureLabelId = "ADIABAT_TEMP";
    public const string ZoneOneWaterwallsLabelId = "ZONE1_WW_TEMP";
    public const string ZoneOneEnvelopeLabelId = "ZONE1_ENV_TEMP";
    public const string ZoneOneGasOutLabelId = "ZONE1_GO_TEMP";
    public const string SuperheaterGasOutLabelId = "SH_GO_TEMP";
    public const string ZoneTwoGasOutLabelId = "ZONE2_GO_TEMP";
    public const string ZoneTwoEvaporatorMetalLabelId = "ZONE2_EVMETAL_TEMP";
    public const string ZoneTwoEnvelopeLabelId = "ZONE2_ENV_TEMP";
    public const string SteamSaturationLabelId = "STEAM_SAT_TEMP";

    private ZonalMimicTemperaturePresentation(long snapshotSequence, ImmutableArray<KeyValuePair<string, string>> labels)
    {
        SnapshotSequence = snapshotSequence;
        Labels = labels;
    }

    public long SnapshotSequence { get; }
    public ImmutableArray<KeyValuePair<string, string>> Labels { get; }

    public static ZonalMimicTemperaturePresentation Create(EngineSnapshot snapshot, IFormatProvider? formatProvider = null)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // A snapshot without zonal data is rejected outright rather than yielding a partial label
        // set.
        var zonal = snapshot.ZonalPlant
            ?? throw new ArgumentException(
                "A zonal mimic presentation requires a full zonal snapshot.",
                nameof(snapshot));
        // The simulation time is validated here even though only the sequence number is stored.
        if (snapshot.SnapshotSequence < 0 || snapshot.StepIndex < 0
            || !double.IsFinite(snapshot.SimulationTimeSeconds) || snapshot.SimulationTimeSeconds < 0)
        {
            throw new InvalidOperationException("The common snapshot identity must be finite and nonnegative.");
        }

        // A null provider falls back to the current culture, so the digits and sign can vary by
        // machine; pass an invariant culture for stable text.
        var provider = formatProvider ?? CultureInfo.CurrentCulture;
        // The collection-expression array is wrapped without copying, and the label order below is
        // the order callers see in Labels.
        return new ZonalMimicTemperaturePresentation(
            snapshot.SnapshotSequence,
            ImmutableCollectionsMarshal.AsImmutableArray([
                Label(CombustionSourceTemperatureLabelId, "Tsrc", zonal.Combustion.GasOut.TemperatureKelvin,
                    zonal.Combustion.TotalReleasedPowerKw > 0, provider),
                OptionalLabel(TheoreticalAdiabaticFlameTemperatureLabelId, "Tad",
                    zonal.Combustion.TheoreticalAdiabaticFlameTemperatureKelvin, provider),
                Label(ZoneOneWaterwallsLabelId, "E1 met", zonal.FurnaceZone1.WaterwallsMetalNode.TemperatureKelvin,
                    provider),
                Label(ZoneOneEnvelopeLabelId, "Z1 env", zonal.FurnaceZone1.EnvelopeNode.TemperatureKelvin, provider),
                Label(ZoneOneGasOutLabelId, "Z1 out", zonal.FurnaceZone1.Common.GasOut.TemperatureKelvin,
                    zonal.FurnaceZone1.Common.GasOut.MassFlowKgPerSecond > 0, provider),
                Label(SuperheaterGasOutLabelId, "SH out", zonal.ConvectiveZone2.SuperheaterTrain.GasOut.TemperatureKelvin,
                    zonal.ConvectiveZone2.SuperheaterTrain.GasOut.MassFlowKgPerSecond > 0, provider),
                Label(ZoneTwoGasOutLabelId, "Z2 out", zonal.ConvectiveZone2.Common.GasOut.TemperatureKelvin,
                    zonal.ConvectiveZone2.Common.GasOut.MassFlowKgPerSecond > 0, provider),
                Label(ZoneTwoEvaporatorMetalLabelId, "E2 met", zonal.ConvectiveZone2.Evaporator2MetalNode.TemperatureKelvin,
                    provider),
                Label(ZoneTwoEnvelopeLabelId, "Z2 env", zonal.ConvectiveZone2.Envelope.Node.TemperatureKelvin, provider),
                Label(SteamSaturationLabelId, "Temp", zonal.SteamWaterSystem.TemperatureKelvin, provider)]));
    }

    /// <summary>
    /// A missing value becomes "prefix N/A" without any range check, while a present value is
    /// validated and always shown.
    /// </summary>
    private static KeyValuePair<string, string> OptionalLabel(
        string id,
        string prefix,
        double? temperatureKelvin,
        IFormatProvider formatProvider)
        => temperatureKelvin is { } value
            ? Label(id, prefix, value, formatProvider)
            : new KeyValuePair<string, string>(id, $"{prefix} N/A");

    /// <summary>
    /// This overload treats the temperature as always observable, so metal, envelope and saturation
    /// labels always display a number.
    /// </summary>
    private static KeyValuePair<string, string> Label(
        string id,
        string prefix,
        double temperatureKelvin,
        IFormatProvider formatProvider)
        => Label(id, prefix, temperatureKelvin, true, formatProvider);

    private static KeyValuePair<string, string> Label(
        string id,
        string prefix,
        double temperatureKelvin,
        bool isObservable,
        IFormatProvider formatProvider)
    {
        // Validation runs before the observability check, so a NaN or negative temperature throws
        // even when the label would otherwise read N/A.
        if (!double.IsFinite(temperatureKelvin) || temperatureKelvin < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(temperatureKelvin),
                temperatureKelvin,
                "Mimic temperatures must be finite absolute temperatures.");
        }

        if (!isObservable)
        {
            return new KeyValuePair<string, string>(id, $"{prefix} N/A");
        }

        // For example, 1073.15 K gives 800 and is shown as "Tsrc 800 °C"; 263.15 K gives "-10 °C",
        // since the "0" format rounds to a whole degree.
        var celsius = temperatureKelvin - 273.15;
        var value = $"{prefix} {celsius.ToString("0", formatProvider)} °C";
        return new KeyValuePair<string, string>(id, value);
    }
}
