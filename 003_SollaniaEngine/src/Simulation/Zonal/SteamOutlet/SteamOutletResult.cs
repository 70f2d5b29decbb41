namespace Sollania.Engine.Simulation.Zonal.SteamOutlet;

/// <summary>
/// Complete local result of one factory-sink boundary coupling step.
/// </summary>
public sealed record SteamOutletResult
{
    /// <summary>
    /// The constructor only stores values and never checks them. The balance residuals below are
    /// derived from what it stores, so callers must pass StateBefore and StateAfter from the same
    /// macro-step as Input.
    /// </summary>
    internal SteamOutletResult(
        SteamOutletInput input,
        SteamOutletState stateBefore,
        SteamOutletState stateAfter,
        double effectiveAreaSquareMetres,
        ProcessSteamFlowRegime processFlowRegime,
        double processPressureRatio,
        double processCriticalPressureRatio,
        double processValveCapacityMassFlowKgPerSecond,
        double headerInletMassFlowKgPerSecond,
        double factorySteamFlowKgPerSecond,
        double factoryWaterSpecificEnthalpyKjPerKg,
        double factoryDryAirFlowKgPerSecond,
        double factoryDryAirSpecificEnthalpyKjPerKg,
        double factoryLineLawResidualKpa,
        int couplingIterations,
        bool converged)
    {
        // Input must not be null. RequestedProcessValveOpening and several residuals read it
        // lazily, so a null fails on first access rather than here.
        Input = input;
        // StateBefore is kept alongside StateAfter because every storage-rate residual takes their
        // difference. For example, header mass going from 10.0 kg to 10.5 kg over a 0.5 s step
        // gives 1.0 kg/s of storage.
        StateBefore = stateBefore;
        StateAfter = stateAfter;
        EffectiveAreaSquareMetres = effectiveAreaSquareMetres;
        ProcessFlowRegime = processFlowRegime;
        ProcessPressureRatio = processPressureRatio;
        ProcessCriticalPressureRatio = processCriticalPressureRatio;
        ProcessValveCapacityMassFlowKgPerSecond = processValveCapacityMassFlowKgPerSecond;
        // The mass, energy and shortfall properties all reuse this flow. For example, an available
        // flow of 3.0 kg/s with an accepted inlet of 2.4 kg/s gives a shortfall of 0.6 kg/s.
        HeaderInletMassFlowKgPerSecond = headerInletMassFlowKgPerSecond;
        // Steam leaving to the factory is subtracted in the mass residual and carried at the
        // factory water enthalpy in both energy residuals. A storage rate of 1.0 kg/s, an inlet of
        // 2.4 kg/s and a demand of 1.4 kg/s give a residual of zero.
        FactorySteamFlowKgPerSecond = factorySteamFlowKgPerSecond;
        FactoryWaterSpecificEnthalpyKjPerKg = factoryWaterSpecificEnthalpyKjPerKg;
        // Dry air has no inlet term in the air residual, so this outflow is added to the storage
        // rate. Only an air mass drop matching this flow gives a zero residual.
        FactoryDryAirFlowKgPerSecond = factoryDryAirFlowKgPerSecond;
        FactoryDryAirSpecificEnthalpyKjPerKg = factoryDryAirSpecificEnthalpyKjPerKg;
        // This stays a separate value because it cannot be derived from the pressures held here.
        FactoryLineLawResidualKpa = factoryLineLawResidualKpa;
        // The iteration count is stored independently of Converged. A result can report many
        // iterations and still be unconverged, so read both.
        CouplingIterations = couplingIterations;
        Converged = converged;
    }

    /// <summary>Physical input of the completed macro-step.</summary>
    public SteamOutletInput Input { get; }

    /// <summary>Header/process state at the beginning of the macro-step.</summary>
    public SteamOutletState StateBefore { get; }

    /// <summary>Accepted header/process state after reconstruction and relaxation.</summary>
    public SteamOutletState StateAfter { get; }

    /// <summary>Requested command after clamping but before relaxation.</summary>
    public double RequestedProcessValveOpening => Input.RequestedProcessValveOpening;

    /// <summary>Relaxed effective opening actually used for the physical solve.</summary>
    public double EffectiveProcessValveOpening => StateAfter.EffectiveProcessValveOpening;

    /// <summary>Calibrated effective throat area in square metres.</summary>
    public double EffectiveAreaSquareMetres { get; }

    /// <summary>Choked or subsonic process-valve flow regime.</summary>
    public ProcessSteamFlowRegime ProcessFlowRegime { get; }

    /// <summary>Header absolute pressure divided by upstream stagnation pressure.</summary>
    public double ProcessPressureRatio { get; }

    /// <summary>Ratio at which process-valve flow chokes.</summary>
    public double ProcessCriticalPressureRatio { get; }

    /// <summary>Process-valve mass-flow rate at full calibrated opening and current pressures.</summary>
    public double ProcessValveCapacityMassFlowKgPerSecond { get; }

    /// <summary>Net macro-step mass addition into the accepted header state.</summary>
    public double HeaderInletMassFlowKgPerSecond { get; }

    /// <summary>Hydraulic factory-line steam demand balanced by the sink law.</summary>
    public double FactorySteamFlowKgPerSecond { get; }

    /// <summary>Factory-line water / internal evaporation specific enthalpy.</summary>
    public double FactoryWaterSpecificEnthalpyKjPerKg { get; }

    /// <summary>Dry-air liquid-response main flow balanced by the air sink law.</summary>
    public double FactoryDryAirFlowKgPerSecond { get; }

    /// <summary>Factory dry-air/vapour mixture specific enthalpy carrying dryer internal energy.</summary>
    public double FactoryDryAirSpecificEnthalpyKjPerKg { get; }

    /// <summary>Combined factory steam + dry-air flow.</summary>
    public double FactoryMixtureFlowKgPerSecond => FactorySteamFlowKgPerSecond + FactoryDryAirFlowKgPerSecond;

    /// <summary>Residual of the accepted hydraulic line law in kilopascals.</summary>
    public double FactoryLineLawResidualKpa { get; }

    /// <summary>How much configured upstream capacity cannot flow through the process opening.</summary>
    public double AvailableProcessShortfallMassFlowKgPerSecond =>
        Input.AvailableProcessMassFlowKgPerSecond - HeaderInletMassFlowKgPerSecond;

    /// <summary>Accepted header pressure minus the fixed factory sink pressure.</summary>
    public double HeaderLinePressureDropKpa =>
        StateAfter.Header.PressureKpaAbsolute - Input.FactorySinkPressureKpaAbsolute;

    /// <summary>
    /// Independent storage-rate residual versus header inlet minus factory demand. This residual deliberately uses separate local inputs instead of restating one formula.
    /// </summary>
    public double HeaderMassBalanceResidualKgPerSecond =>
        ((StateAfter.Header.MassKg - StateBefore.Header.MassKg) / Input.MacroStepSeconds)
        - (HeaderInletMassFlowKgPerSecond - FactorySteamFlowKgPerSecond);

    /// <summary>Independent dry-air storage-rate residual versus the air sink law.</summary>
    public double HeaderDryAirMassBalanceResidualKgPerSecond =>
        ((StateAfter.Header.DryAirMassKg - StateBefore.Header.DryAirMassKg) / Input.MacroStepSeconds)
        + FactoryDryAirFlowKgPerSecond;

    /// <summary>Independent stored-energy rate residual versus inlet/factory enthalpy transport.</summary>
    public double HeaderEnergyBalanceResidualKw =>
        ((StateAfter.Header.StoredInternalEnergyKj - StateBefore.Header.StoredInternalEnergyKj) / Input.MacroStepSeconds)
        - (
            (HeaderInletMassFlowKgPerSecond * Input.UpstreamSteam.SpecificEnthalpyKjPerKg)
            - (FactorySteamFlowKgPerSecond * FactoryWaterSpecificEnthalpyKjPerKg));

    /// <summary>Steam + dry-air non-condensable energy rate residual against the two-species boundary.</summary>
    public double HeaderTotalEnergyBalanceResidualKw =>
        ((StateAfter.Header.TotalStoredInternalEnergyKj - StateBefore.Header.TotalStoredInternalEnergyKj)
         / Input.MacroStepSeconds)
        - (
            (HeaderInletMassFlowKgPerSecond * Input.UpstreamSteam.SpecificEnthalpyKjPerKg)
            - (FactorySteamFlowKgPerSecond * FactoryWaterSpecificEnthalpyKjPerKg)
            - (FactoryDryAirFlowKgPerSecond * FactoryDryAirSpecificEnthalpyKjPerKg));

    /// <summary>Number of factory-header/downstream-path couplings used before acceptance.</summary>
    public int CouplingIterations { get; }

    /// <summary>True only when every local physical solver was valid and converged.</summary>
    public bool Converged { get; }
}
