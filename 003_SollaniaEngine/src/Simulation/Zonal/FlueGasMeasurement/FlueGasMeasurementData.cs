/*
 * Holds the immutable results of one flue-gas measurement step. FlueGasFlowResult carries
 * per-species molar flows, mass and volume flows, and residuals. FlueGasMeasurementResult wraps
 * those flows with oxygen-analyzer readings, trim-loop values, lambda commands and a state object.
 * OxygenAnalyzerSample pairs an elapsed time with a filtered oxygen reading. Both result records
 * have internal constructors, so only code in this assembly builds them. Values are stored as
 * passed; apart from the two molar totals, nothing here computes or checks them.
 */
namespace Sollania.Engine.Simulation.Zonal.FlueGasMeasurement;

/// <summary>
/// The constructor arguments go into get-only properties, so a with-expression on this record can
/// change only the two init properties below.
/// </summary>
public sealed record FlueGasFlowResult
{
    internal FlueGasFlowResult(
        double carbonDioxideKmolPerSecond,
        double waterVaporKmolPerSecond,
        double nitrogenKmolPerSecond,
        double oxygenKmolPerSecond,
        double sulfurDioxideKmolPerSecond,
        double wetGasMassFlowKgPerSecond,
        double dryGasMassFlowKgPerSecond,
        double waterVaporMassFlowKgPerSecond,
        double entrainedAshMassFlowKgPerSecond,
        double actualWetVolumeFlowCubicMetresPerSecond,
        double normalWetVolumeFlowCubicMetresPerSecond,
        double normalDryVolumeFlowCubicMetresPerSecond,
        double totalMassBalanceResidualKgPerSecond,
        double wetDryMassIdentityResidualKgPerSecond)
    {
        CarbonDioxideKmolPerSecond = carbonDioxideKmolPerSecond;
        WaterVaporKmolPerSecond = waterVaporKmolPerSecond;
        NitrogenKmolPerSecond = nitrogenKmolPerSecond;
        OxygenKmolPerSecond = oxygenKmolPerSecond;
        SulfurDioxideKmolPerSecond = sulfurDioxideKmolPerSecond;
        WetGasMassFlowKgPerSecond = wetGasMassFlowKgPerSecond;
        DryGasMassFlowKgPerSecond = dryGasMassFlowKgPerSecond;
        WaterVaporMassFlowKgPerSecond = waterVaporMassFlowKgPerSecond;
        EntrainedAshMassFlowKgPerSecond = entrainedAshMassFlowKgPerSecond;
        ActualWetVolumeFlowCubicMetresPerSecond = actualWetVolumeFlowCubicMetresPerSecond;
        NormalWetVolumeFlowCubicMetresPerSecond = normalWetVolumeFlowCubicMetresPerSecond;
        NormalDryVolumeFlowCubicMetresPerSecond = normalDryVolumeFlowCubicMetresPerSecond;
        TotalMassBalanceResidualKgPerSecond = totalMassBalanceResidualKgPerSecond;
        WetDryMassIdentityResidualKgPerSecond = wetDryMassIdentityResidualKgPerSecond;
    }

    /// <summary>
    /// This is not a constructor argument: an object initializer or with-expression sets it, and if
    /// neither does it stays 0.
    /// </summary>
    public double ActualPressureKpaAbsolute { get; init; }
    /// <summary>
    /// Being nullable, null marks a temperature that was not supplied; it stays null when the
    /// initializer leaves it out.
    /// </summary>
    public double? MaterialTemperatureKelvin { get; init; }

    public double CarbonDioxideKmolPerSecond { get; }
    public double WaterVaporKmolPerSecond { get; }
    public double NitrogenKmolPerSecond { get; }
    public double OxygenKmolPerSecond { get; }
    public double SulfurDioxideKmolPerSecond { get; }

    /// <summary>
    /// This is computed on each read from the stored component flows, so it cannot drift from them.
    /// For example, a dry flow of 0.85 plus 0.15 of water vapor gives 1.0 kmol/s.
    /// </summary>
    public double WetMolarFlowKmolPerSecond => DryMolarFlowKmolPerSecond + WaterVaporKmolPerSecond;

    /// <summary>
    /// This sums the four non-water species; water vapor is added only in the wet total above. For
    /// example, CO2 0.10 + N2 0.70 + O2 0.05 + SO2 0 = 0.85 kmol/s.
    /// </summary>
    public double DryMolarFlowKmolPerSecond =>
        CarbonDioxideKmolPerSecond + NitrogenKmolPerSecond + OxygenKmolPerSecond + SulfurDioxideKmolPerSecond;

    /// <summary>
    /// The mass and volume flows from here down are kept as passed to the constructor and are not
    /// derived from the molar flows.
    /// </summary>
    public double WetGasMassFlowKgPerSecond { get; }
    public double DryGasMassFlowKgPerSecond { get; }
    public double WaterVaporMassFlowKgPerSecond { get; }
    public double EntrainedAshMassFlowKgPerSecond { get; }
    public double ActualWetVolumeFlowCubicMetresPerSecond { get; }
    public double NormalWetVolumeFlowCubicMetresPerSecond { get; }
    public double NormalDryVolumeFlowCubicMetresPerSecond { get; }
    public double TotalMassBalanceResidualKgPerSecond { get; }
    public double WetDryMassIdentityResidualKgPerSecond { get; }
}

/// <summary>
/// Value-equality record that joins one step's analyzer fractions, trim-loop values, lambda
/// commands, flow result and resulting state.
/// </summary>
public sealed record FlueGasMeasurementResult
{
    internal FlueGasMeasurementResult(
        double rawOxygenDryMoleFraction,
        double rawCarbonDioxideDryMoleFraction,
        double measuredOxygenDryMoleFraction,
        double oxygenSetpointFraction,
        double oxygenErrorFraction,
        double oxygenTrimIntegral,
        double oxygenTrimOutput,
        bool oxygenTrimSaturated,
        bool oxygenTrimEnabled,
        bool airGasAutomaticEnabled,
        bool coupledAirTrimAuthority,
        double baseLambdaCommand,
        double appliedLambdaCommand,
        FlueGasFlowResult flows,
        FlueGasMeasurementState stateAfter)
    {
        RawOxygenDryMoleFraction = rawOxygenDryMoleFraction;
        RawCarbonDioxideDryMoleFraction = rawCarbonDioxideDryMoleFraction;
        MeasuredOxygenDryMoleFraction = measuredOxygenDryMoleFraction;
        OxygenSetpointFraction = oxygenSetpointFraction;
        OxygenErrorFraction = oxygenErrorFraction;
        OxygenTrimIntegral = oxygenTrimIntegral;
        OxygenTrimOutput = oxygenTrimOutput;
        OxygenTrimSaturated = oxygenTrimSaturated;
        OxygenTrimEnabled = oxygenTrimEnabled;
        AirGasAutomaticEnabled = airGasAutomaticEnabled;
        CoupledAirTrimAuthority = coupledAirTrimAuthority;
        BaseLambdaCommand = baseLambdaCommand;
        AppliedLambdaCommand = appliedLambdaCommand;
        Flows = flows;
        StateAfter = stateAfter;
    }

    public double RawOxygenDryMoleFraction { get; }
    public double RawCarbonDioxideDryMoleFraction { get; }
    public double MeasuredOxygenDryMoleFraction { get; }
    public double OxygenSetpointFraction { get; }
    public double OxygenErrorFraction { get; }
    public double OxygenTrimIntegral { get; }
    public double OxygenTrimOutput { get; }
    public bool OxygenTrimSaturated { get; }
    public bool OxygenTrimEnabled { get; }
    public bool AirGasAutomaticEnabled { get; }
    public bool CoupledAirTrimAuthority { get; }

    /// <summary>
    /// This is the constant true for every instance; having no backing field, it takes no part in
    /// record equality.
    /// </summary>
    public bool AnalyzerExecuted => true;

    public double BaseLambdaCommand { get; }
    public double AppliedLambdaCommand { get; }
    /// <summary>
    /// Because FlueGasFlowResult is a record, two measurement results compare this member by value.
    /// </summary>
    public FlueGasFlowResult Flows { get; }
    /// <summary>
    /// This is held by reference as passed, and record equality compares it through its own Equals.
    /// </summary>
    public FlueGasMeasurementState StateAfter { get; }
}

/// <summary>
/// The two positional values are fixed at construction and compared by value; nothing here limits
/// the fraction's range or the sign of the time.
/// </summary>
public readonly record struct OxygenAnalyzerSample(
    double ElapsedTimeSeconds,
    double FilteredOxygenDryMoleFraction);
