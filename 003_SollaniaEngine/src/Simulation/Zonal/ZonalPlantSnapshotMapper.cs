/*
 * Converts one ZonalPlantStepResult into the immutable contract snapshots, building each section
 * with a private helper that mostly copies fields and adds a few derived ratios and residuals. Map
 * is the main entry point: it passes the step result to the mappers for combustion, furnace,
 * convective zone, steam-water inventory, steam path, heat recovery and stack. Those mappers share
 * small building blocks such as MapGas, MapSteam, MapNode, MapStage and the residual helpers.
 * MapAttemperator, MapFeedwater and MapSweetwaterCondenser are separate public entry points over
 * the same result, and no state is kept between calls.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Combustion;
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Exhaust;
using Sollania.Engine.Simulation.Zonal.Radiation;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.Zones;
using Sollania.Engine.Simulation.Zonal.Recovery;
using Attemperation = Sollania.Engine.Simulation.Zonal.Attemperation;
using Feedwater = Sollania.Engine.Simulation.Zonal.Feedwater;

namespace Sollania.Engine.Simulation.Zonal;

/// <summary>
/// Immutably converts full-plant step telemetry into raw contracts at the runtime boundary.
/// </summary>
public static class ZonalPlantSnapshotMapper
{
    /// <summary>
    /// macroStepSeconds is only stored on the snapshot and feeds no computation here. The
    /// longitudinal energy section divides by the step length held in the steam outlet input
    /// instead, so the two should describe the same step.
    /// </summary>
    public static ZonalPlantSnapshot Map(
        ZonalPlantStepResult result,
        double macroStepSeconds)
    {
        // A null result throws ArgumentNullException before any section is built; the nested parts
        // read below are dereferenced without further checks.
        ArgumentNullException.ThrowIfNull(result);
        var furnace = result.FurnaceZone1;
        // The convective zone reported is the one returned by the steam-water predictor-corrector.
        // Its substep count is added into the plant total below.
        var convective = result.SteamWater.PredictorCorrector.ConvectiveZone;
        var recoveryAndStack = result.RecoveryAndStack;

        // TotalInternalSubstepCount adds the furnace and convective substep counts and then a
        // fixed three, so 12 furnace and 8 convective substeps report 23. The direct boiler
        // efficiency window is copied field by field into its contract form. The energy balance is
        // passed through unchanged, and the predictor-corrector iteration count comes from the
        // steam-water result.
        return new ZonalPlantSnapshot
        {
            AirGasNetwork = null,
            MacroStepSeconds = macroStepSeconds,
            Combustion = MapCombustion(result),
            FurnaceZone1 = MapFurnace(furnace),
            ConvectiveZone2 = MapConvective(convective),
            SteamWaterSystem = MapSteamWater(result),
            SteamPath = MapSteamPath(result),
            HeatRecovery = MapRecovery(recoveryAndStack.HeatRecovery, result),
            Stack = MapStack(recoveryAndStack.Stack),
            DirectBoilerEfficiency = new DirectBoilerEfficiencyWindowSnapshot
            {
                EfficiencyFraction = result.DirectBoilerEfficiency.Value.EfficiencyFraction,
                UsefulEnergyKj = result.DirectBoilerEfficiency.Value.UsefulEnergyKj,
                ChemicalInputEnergyKj = result.DirectBoilerEfficiency.Value.ChemicalInputEnergyKj,
                EffectiveWindowDurationSeconds = result.DirectBoilerEfficiency.Value.EffectiveWindowDurationSeconds,
                IsAvailable = result.DirectBoilerEfficiency.Value.IsAvailable
            },
            EnergyBalance = result.EnergyBalance,
            SteamWaterLongitudinalEnergy = MapSteamWaterLongitudinalEnergy(result),
            TotalInternalSubstepCount = furnace.InternalSubstepCount + convective.InternalSubstepCount + 3,
            PredictorCorrectorIterationCount = result.SteamWater.PredictorCorrector.IterationCount
        };
    }

    /// <summary>
    /// Each fuel's entry merges two sources. The combustion result gives flows, heating value,
    /// powers and composition checks. The dynamic release-efficiency result gives the nominal,
    /// target and dynamic efficiencies and the dominant limiting factor. Plant totals come from the
    /// same two sources, and the clamp list is set empty here.
    /// </summary>
    private static ZonalCombustionSnapshot MapCombustion(ZonalPlantStepResult result)
    {
        var combustion = result.Combustion;
        var releaseEfficiency = result.DynamicReleaseEfficiency;
        // The total excess air ratio is copied from the combustion result but nulled by the same
        // test used per fuel: stoichiometric air must be above zero. This keeps the fuel and plant
        // levels in agreement on when a ratio is reported.
        var snapshot = new ZonalCombustionSnapshot
        {
            Fuels = combustion.Fuels.Select(fuel =>
            {
                // The fuel id picks the efficiency record. The base fuel id reads BaseFuel, and
                // every other id, whatever its value, reads AssistFuel.
                var releaseEfficiencyFuel = fuel.FuelId == CombustionFuelId.BaseFuel
                    ? releaseEfficiency.BaseFuel
                    : releaseEfficiency.AssistFuel;
                // The per-fuel excess air ratio is actual air over stoichiometric air: 12 kg/s
                // actual against 10 kg/s stoichiometric gives 1.2. A stoichiometric flow of zero
                // or below yields null instead of a division, so a fuel with no air demand reports
                // no ratio.
                return new FuelCombustionSnapshot
                {
                    FuelId = fuel.FuelId,
                    MassFlowKgPerSecond = fuel.MassFlowKgPerSecond,
                    LowerHeatingValueAsReceivedKjPerKg = fuel.LowerHeatingValueAsReceivedKjPerKg,
                    ChemicalPowerKw = fuel.ChemicalPowerKw,
                    ReleasedPowerKw = fuel.ReleasedPowerKw,
                    UnreleasedPowerKw = fuel.UnreleasedPowerKw,
                    NominalReleaseEfficiencyFraction = releaseEfficiencyFuel.NominalReleaseEfficiency,
                    TargetReleaseEfficiencyFraction = releaseEfficiencyFuel.TargetReleaseEfficiency,
                    DynamicReleaseEfficiencyFraction = releaseEfficiencyFuel.DynamicReleaseEfficiency,
                    DominantReleaseEfficiencyLimitingFactor = releaseEfficiencyFuel.DominantLimitingFactor,
                    StoichiometricAirMassFlowKgPerSecond = fuel.StoichiometricAirMassFlowKgPerSecond,
                    ActualAirMassFlowKgPerSecond = fuel.ActualAirMassFlowKgPerSecond,
                    ExcessAirRatio = fuel.StoichiometricAirMassFlowKgPerSecond > 0
                        ? fuel.ActualAirMassFlowKgPerSecond / fuel.StoichiometricAirMassFlowKgPerSecond
                        : null,
                    CompositionIsValid = fuel.CompositionIsValid,
                    BalanceResidual = fuel.ChemicalBalanceResidual
                };
            }).ToImmutableArray(),
            TotalChemicalPowerKw = combustion.TotalChemicalPowerKw,
            TotalReleasedPowerKw = combustion.TotalReleasedPowerKw,
            TotalUnreleasedPowerKw = combustion.TotalUnreleasedPowerKw,
            TotalNominalReleaseEfficiencyFraction = releaseEfficiency.TotalNominalReleaseEfficiency,
            TotalTargetReleaseEfficiencyFraction = releaseEfficiency.TotalTargetReleaseEfficiency,
            TotalDynamicReleaseEfficiencyFraction = releaseEfficiency.TotalDynamicReleaseEfficiency,
            TotalDominantReleaseEfficiencyLimitingFactor = releaseEfficiency.TotalDominantLimitingFactor,
            ConfirmedThermalReadinessTemperatureForReleaseEfficiencyKelvin =
                releaseEfficiency.ConfirmedThermalReadinessTemperatureKelvin,
            CombustionAirInletTemperatureKelvin = combustion.CombustionAirInletTemperatureKelvin,
            CombustionAirTemperatureKelvin = combustion.CombustionAirTemperatureKelvin,
            CombustionAirPreheatPowerKw = combustion.CombustionAirPreheatPowerKw,
            AirSensibleEnthalpyPowerKw = combustion.AirSensibleEnthalpyPowerKw,
            ActualAirMassFlowKgPerSecond = combustion.ActualAirMassFlowKgPerSecond,
            StoichiometricAirMassFlowKgPerSecond = combustion.StoichiometricAirMassFlowKgPerSecond,
            ExcessAirRatio = combustion.StoichiometricAirMassFlowKgPerSecond > 0
                ? combustion.ExcessAirRatio
                : null,
            DryOxygenMoleFraction = combustion.DryOxygenMoleFraction,
            TheoreticalAdiabaticFlameTemperatureKelvin =
                combustion.TheoreticalAdiabaticFlameTemperatureKelvin,
            GasOut = MapGas(combustion.GasOut),
            SourceBalanceResidual = combustion.ChemicalBalanceResidual,
            SensibleBalanceResidual = combustion.SensiblePowerBalanceResidual,
            Clamps = ImmutableArray<ThermalClamp>.Empty,
        };
        return snapshot;
    }

    /// <summary>
    /// The common zone data takes the length of the iteration array as its iteration count. The
    /// four balance residuals go through Residual with different references, each raised to the
    /// balance's minimum reference power when smaller. Gas and external residuals use the inlet gas
    /// enthalpy flow. The waterwalls and envelope residuals use the sum of their radiative and
    /// convective net power from gas. Each metal or envelope node is paired with its own storage
    /// rate.
    /// </summary>
    private static FurnaceZoneSnapshot MapFurnace(FurnaceCoupledExchangeResult value) => new()
    {
        Common = MapZone(ThermalZoneId.FurnaceZone1, value.Input.GasIn, value.GasOut, value.Balance, value.Clamps,
            value.InternalSubstepCount, value.Iterations.Length),
        NetRadiation = MapNetRadiation(value),
        WaterwallsRadiativeNetPowerFromGasKw = value.Radiation.Waterwalls.NetPowerFromGasKw,
        WaterwallsConvectiveNetPowerFromGasKw = value.WaterwallsConvectiveNetPowerFromGasKw,
        EnvelopeRadiativeNetPowerFromGasKw = value.Radiation.Envelope.NetPowerFromGasKw,
        EnvelopeConvectiveNetPowerFromGasKw = value.EnvelopeConvectiveNetPowerFromGasKw,
        WaterwallsMetalToWaterPowerKw = value.MetalToWaterPowerKw,
        WaterwallsMetalStorageRateKw = value.WaterwallsMetalStorageRateKw,
        EnvelopeStorageRateKw = value.EnvelopeStorageRateKw,
        EnvelopeEnvironmentLossPowerKw = value.EnvelopeEnvironmentLossPowerKw,
        EnvelopeEnvironmentHeatGainPowerKw = value.EnvelopeEnvironmentHeatGainPowerKw,
        EnvelopeEnvironmentNetPowerKw = value.EnvelopeEnvironmentNetPowerKw,
        WaterwallsMetalNode = MapNode(value.StateOut.WaterwallsMetal, value.WaterwallsMetalStorageRateKw),
        EnvelopeNode = MapNode(value.StateOut.Envelope, value.EnvelopeStorageRateKw),
        GasBalanceResidual = Residual(value.GasResidualPowerKw, value.Input.GasIn.EnthalpyFlowKw,
            value.Balance.MinimumReferencePowerKw),
        WaterwallsMetalBalanceResidual = Residual(value.WaterwallsResidualPowerKw,
            value.Radiation.Waterwalls.NetPowerFromGasKw + value.WaterwallsConvectiveNetPowerFromGasKw,
            value.Balance.MinimumReferencePowerKw),
        EnvelopeBalanceResidual = Residual(value.EnvelopeResidualPowerKw,
            value.Radiation.Envelope.NetPowerFromGasKw + value.EnvelopeConvectiveNetPowerFromGasKw,
            value.Balance.MinimumReferencePowerKw),
        ExternalBalanceResidual = Residual(value.ExternalResidualPowerKw, value.Input.GasIn.EnthalpyFlowKw,
            value.Balance.MinimumReferencePowerKw)
    };

    /// <summary>
    /// Splits the furnace radiation into the waterwalls and envelope destinations. Surface
    /// temperatures before the step come from the input state and those after come from the output
    /// state. All three residuals share the furnace balance's minimum reference power as floor.
    /// </summary>
    private static NetRadiativeExchangeSnapshot MapNetRadiation(FurnaceCoupledExchangeResult value)
    {
        var referencePower = value.Balance.MinimumReferencePowerKw;
        // The waterwalls map to the first evaporator stage and the waterwalls metal node, and the
        // envelope maps to the furnace envelope stage and node. Any clamp raised for a destination
        // therefore carries that stage id.
        var waterwalls = MapNetRadiativeDestination(ThermalStageId.WaterwallsEvaporator1,
            ThermalNodeId.WaterwallsMetal, value.Radiation.Waterwalls, value.Input.StateIn.WaterwallsMetal.TemperatureKelvin,
            value.StateOut.WaterwallsMetal.TemperatureKelvin, referencePower);
        var envelope = MapNetRadiativeDestination(ThermalStageId.FurnaceEnvelope,
            ThermalNodeId.FurnaceEnvelope, value.Radiation.Envelope, value.Input.StateIn.Envelope.TemperatureKelvin,
            value.StateOut.Envelope.TemperatureKelvin, referencePower);

        // DestinationSumResidual checks that the total net radiative power equals the sum of
        // powers actually applied at the two destinations. For example, 1000 kW total against 820
        // kW applied to waterwalls and 170 kW to the envelope leaves the terms 10 kW apart.
        return new NetRadiativeExchangeSnapshot
        {
            StageId = ThermalStageId.FurnaceNetRadiation,
            EffectiveGasRadiativeTemperatureKelvin = value.Radiation.EffectiveGasRadiativeTemperatureKelvin,
            Waterwalls = waterwalls,
            Envelope = envelope,
            TotalNetPowerFromGasKw = value.Radiation.TotalNetPowerFromGasKw,
            TotalAbsorbedFromGasPowerKw = value.Radiation.TotalAbsorbedFromGasPowerKw,
            TotalReturnedToGasPowerKw = value.Radiation.TotalReturnedToGasPowerKw,
            DestinationSumResidual = ThermalResidual.FromPowerTerms(value.Radiation.TotalNetPowerFromGasKw,
                waterwalls.AppliedNetPowerFromGasKw + envelope.AppliedNetPowerFromGasKw, referencePower)
        };
    }

    /// <summary>
    /// ConstitutiveResidual compares requested with applied net power from gas: requested 800 kW
    /// and applied 750 kW leave 50 kW between the terms. An availability-limited destination gets
    /// exactly one AvailableEnergy clamp in kilowatts, holding requested and applied power under
    /// the given stage id. Otherwise the clamp list is empty.
    /// </summary>
    private static NetRadiativeDestinationSnapshot MapNetRadiativeDestination(
        ThermalStageId stageId,
        ThermalNodeId nodeId,
        NetRadiativeDestinationResult value,
        double surfaceTemperatureBeforeKelvin,
        double surfaceTemperatureAfterKelvin,
        double minimumReferencePowerKw) => new()
    {
        DestinationStageId = stageId,
        DestinationNodeId = nodeId,
        EffectiveExchangeAreaSquareMetres = value.EffectiveExchangeAreaSquareMetres,
        SurfaceTemperatureBeforeKelvin = surfaceTemperatureBeforeKelvin,
        SurfaceTemperatureAfterKelvin = surfaceTemperatureAfterKelvin,
        RequestedNetPowerFromGasKw = value.RequestedNetPowerFromGasKw,
        AppliedNetPowerFromGasKw = value.NetPowerFromGasKw,
        AbsorbedFromGasPowerKw = value.AbsorbedFromGasPowerKw,
        ReturnedToGasPowerKw = value.ReturnedToGasPowerKw,
        ConstitutiveResidual = ThermalResidual.FromPowerTerms(value.RequestedNetPowerFromGasKw,
            value.NetPowerFromGasKw, minimumReferencePowerKw),
        Clamps = value.IsAvailabilityLimited
            ? ImmutableArray.Create(new ThermalClamp(stageId, ThermalClampReason.AvailableEnergy,
                ThermalQuantityUnit.Kilowatts, value.RequestedNetPowerFromGasKw, value.NetPowerFromGasKw,
                value.NetPowerFromGasKw))
            : ImmutableArray<ThermalClamp>.Empty
    };

    /// <summary>
    /// Reports an additive balance or storage residual without letting a persistently
    /// empty stream's configured reference power dominate the normalized quantity.
    /// </summary>
    private static ThermalResidual Residual(
        double residualPowerKw,
        double referencePowerKw,
        double minimumReferencePowerKw)
    {
        // The effective reference is the larger of the reference magnitude and the floor. A 5 kW
        // residual with a reference of -200 kW and a floor of 50 kW uses 200, giving 0.025. With a
        // reference of only 10 kW the floor of 50 wins, giving 0.1.
        var effectiveReferencePowerKw =
            Math.Max(Math.Abs(referencePowerKw), minimumReferencePowerKw);
        // Only the reference is taken as a magnitude, so the residual keeps its sign and a
        // negative residual gives a negative normalized value.
        return new ThermalResidual(residualPowerKw,
            residualPowerKw / effectiveReferencePowerKw, effectiveReferencePowerKw);
    }

    /// <summary>
    /// The common data comes from the zone result, and the superheater train goes through the same
    /// mapper the steam path uses. The second evaporator becomes a plain stage with zero reported
    /// iterations, and MapStage fixes its substep count at one. The envelope residual is computed
    /// in MapConvectiveEnvelope; the evaporator metal residual is copied as the engine computed it.
    /// </summary>
    private static ConvectiveZoneSnapshot MapConvective(ConvectivePassZoneResult value) => new()
    {
        Common = MapZone(value.ZoneId, value.GasIn, value.GasOut, value.Balance, value.Clamps,
            value.InternalSubstepCount, value.InternalIterationCount),
        SuperheaterTrain = MapSuperheaterTrain(value.SuperheaterTrain),
        Evaporator2 = MapStage(value.Evaporator2.StageId, value.Evaporator2.GasIn, value.Evaporator2.GasOut,
            value.Evaporator2.Balance, value.Evaporator2.Clamps, 0),
        Evaporator2ConvectivePowerKw = value.Evaporator2ConvectivePowerKw,
        Evaporator2GasToMetalPowerKw = value.Evaporator2.GasToMetalPowerKw,
        Evaporator2MetalToWaterPowerKw = value.Evaporator2.MetalToWaterPowerKw,
        Evaporator2MetalStorageRateKw = value.Evaporator2.MetalStorageRateKw,
        Evaporator2MetalNode = MapNode(value.Evaporator2.MetalNodeOut, value.Evaporator2.MetalStorageRateKw),
        Evaporator2MetalBalanceResidual = value.Evaporator2.MetalBalanceResidual,
        Envelope = MapConvectiveEnvelope(value.Envelope)
    };

    /// <summary>
    /// Copies the drum inventory's state after the step, its evaporation, phase-change and blowdown
    /// figures, and its residuals. The available drum withdrawal flow is read from the steam path
    /// result, not from the inventory. The drum metal node comes from the drum metal result's
    /// CreateDrumMetalNodeOut and is paired with the drum metal storage rate.
    /// </summary>
    private static SteamWaterSystemSnapshot MapSteamWater(ZonalPlantStepResult value)
    {
        var inventory = value.SteamWater.Inventory;
        var snapshot = new SteamWaterSystemSnapshot
        {
            Evaporator1PowerKw = inventory.Evaporator1PowerKw,
            Evaporator2PowerKw = inventory.Evaporator2PowerKw,
            TotalEvaporationPowerKw = inventory.RequestedEvaporationPowerKw,
            RequestedEvaporationPowerKw = inventory.RequestedEvaporationPowerKw,
            AppliedEvaporationPowerKw = inventory.AppliedEvaporationPowerKw,
            RejectedEvaporationPowerKw = inventory.RejectedEvaporationPowerKw,
            EvaporationApplicationResidual = inventory.EvaporationApplicationResidual,
            InternalEvaporationMassFlowKgPerSecond = inventory.InternalEvaporationMassFlowKgPerSecond,
            InternalRecondensationMassFlowKgPerSecond = inventory.InternalRecondensationMassFlowKgPerSecond,
            NetPhaseChangeMassFlowKgPerSecond = inventory.NetPhaseChangeMassFlowKgPerSecond,
            AvailableDrumWithdrawalMassFlowKgPerSecond = value.SteamPath.AvailableDrumWithdrawalMassFlowKgPerSecond,
            AppliedBlowdownMassFlowKgPerSecond = inventory.AppliedBlowdownMassFlowKgPerSecond,
            BlowdownNetHeatLossPowerKw = inventory.BlowdownNetHeatLossPowerKw,
            TotalInventoryMassKg = inventory.StateAfter.TotalMassKg,
            LiquidInventoryMassKg = inventory.StateAfter.LiquidMassKg,
            PressureKpaAbsolute = inventory.StateAfter.PressureKpaAbsolute,
            TemperatureKelvin = inventory.StateAfter.TemperatureKelvin,
            VaporQualityFraction = inventory.StateAfter.VaporQualityFraction,
            StoredEnergyKj = inventory.StateAfter.StoredInternalEnergyKj,
            EnergyAccumulationRateKw = inventory.EnergyAccumulationRateKw,
            DrumMetalNode = MapNode(inventory.DrumMetal.CreateDrumMetalNodeOut(),
                inventory.DrumMetal.DrumMetalStorageRateKw),
            InventoryToDrumMetalPowerKw = inventory.DrumMetal.InventoryToDrumMetalPowerKw,
            DrumMetalToEnvironmentPowerKw = inventory.DrumMetal.DrumMetalToEnvironmentPowerKw,
            DrumMetalEnvironmentLossPowerKw = inventory.DrumMetal.DrumMetalEnvironmentLossPowerKw,
            DrumMetalEnvironmentHeatGainPowerKw = inventory.DrumMetal.DrumMetalEnvironmentHeatGainPowerKw,
            DrumMetalEnvironmentNetPowerKw = inventory.DrumMetal.DrumMetalToEnvironmentPowerKw,
            DrumMetalStorageRateKw = inventory.DrumMetal.DrumMetalStorageRateKw,
            DrumWallCoolingPowerKw = inventory.DrumMetal.DrumWallCoolingPowerKw,
            DrumMetalReturnPowerKw = inventory.DrumMetal.DrumMetalReturnPowerKw,
            DrumWallCondensationEquivalentMassFlowKgPerSecond =
                inventory.DrumMetal.DrumWallCondensationEquivalentMassFlowKgPerSecond,
            DrumMetalBalanceResidual = inventory.DrumMetal.DrumMetalBalanceResidual,
            MassResidualKgPerSecond = inventory.MassResidualKgPerSecond,
            EnergyResidual = inventory.EnergyResidual,
            CombinedEnergyResidual = inventory.CombinedEnergyResidual
        };
        return snapshot;
    }

    /// <summary>
    /// Assembles the steam path view in order: separator, superheater train, drum and superheater
    /// safety devices, process header with factory line, drum level and flue gas measurement. The
    /// separator inlet vapor quality is read through .Value, so the wet steam input must carry a
    /// quality. Both safety snapshots set IsRuntimeConnected to true and read latch and override
    /// flags from the device state after the step.
    /// </summary>
    private static IntegratedSteamPathSnapshot MapSteamPath(ZonalPlantStepResult value)
    {
        var path = value.SteamPath;
        var separation = path.Separation;
        // The process section pairs the outlet's valve and factory flows with the header state
        // after the step. The factory boundary pressure comes from the outlet input's factory sink
        // pressure, and FactoryWaterMassFlowKgPerSecond reads the outlet's factory steam flow.
        var outlet = path.SteamOutlet;
        // In the flue gas section, MaterialFlowAvailable is not read from the measurement. It is
        // derived here as a wet gas mass flow above zero, so a zero or negative flow reports no
        // material.
        var flueGas = path.FlueGasMeasurement;
        return new IntegratedSteamPathSnapshot
        {
            Separation = new SteamSeparationSnapshot
            {
                InletMassFlowKgPerSecond = separation.Input.WetSteamIn.MassFlowKgPerSecond,
                InletVaporQualityFraction = separation.Input.WetSteamIn.VaporQualityFraction.Value,
                SoudersBrownCapacityKgPerSecond = separation.SoudersBrownVaporCapacityKgPerSecond,
                VelocityRatio = separation.VelocityRatio,
                CarryoverLiquidMassFlowKgPerSecond = separation.CarryoverLiquidMassFlowKgPerSecond,
                SeparatedLiquidReturnMassFlowKgPerSecond = separation.SeparatedLiquidReturnMassFlowKgPerSecond,
                ProcessMassFlowKgPerSecond = separation.ProcessMassFlowKgPerSecond,
                PostDemisterVaporQualityFraction = separation.PostDemisterVaporQualityFraction
            },
            SuperheaterTrain = MapSuperheaterTrain(path.SuperheaterTrain),
            Safety = new SteamSafetySnapshot
            {
                IsRuntimeConnected = true,
                PressureLatchOpen = path.Safety.StateAfter.PressureLatchOpen,
                ManualOverrideActive = path.Safety.StateAfter.ManualOverrideActive,
                EffectiveOpening = path.Safety.EffectiveOpening,
                CapacityMassFlowKgPerSecond = path.Safety.SafetyCapacityMassFlowKgPerSecond,
                DeliveredMassFlowKgPerSecond = path.Safety.DeliveredSafetyMassFlowKgPerSecond,
                EnergyFlowKw = path.Safety.SafetyEnergyFlowKw
            },
            SuperheaterSafety = new SteamSafetySnapshot
            {
                IsRuntimeConnected = true,
                PressureLatchOpen = path.SuperheaterSafety.StateAfter.PressureLatchOpen,
                ManualOverrideActive = path.SuperheaterSafety.StateAfter.ManualOverrideActive,
                EffectiveOpening = path.SuperheaterSafety.EffectiveOpening,
                CapacityMassFlowKgPerSecond = path.SuperheaterSafety.SafetyCapacityMassFlowKgPerSecond,
                DeliveredMassFlowKgPerSecond = path.SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond,
                EnergyFlowKw = path.SuperheaterSafety.SafetyEnergyFlowKw
            },
            Process = new ProcessHeaderFactorySnapshot
            {
                RequestedValveOpening = outlet.RequestedProcessValveOpening,
                EffectiveValveOpening = outlet.EffectiveProcessValveOpening,
                ValveCapacityMassFlowKgPerSecond = outlet.ProcessValveCapacityMassFlowKgPerSecond,
                HeaderInletMassFlowKgPerSecond = outlet.HeaderInletMassFlowKgPerSecond,
                HeaderPressureKpaAbsolute = outlet.StateAfter.Header.PressureKpaAbsolute,
                HeaderTemperatureKelvin = outlet.StateAfter.Header.TemperatureKelvin,
                HeaderGasMixtureTemperatureKelvin = outlet.StateAfter.Header.GasMixtureTemperatureKelvin,
                HeaderVaporQualityFraction = outlet.StateAfter.Header.VaporQualityFraction,
                FactoryBoundaryPressureKpaAbsolute = outlet.Input.FactorySinkPressureKpaAbsolute,
                FactoryLinePressureDropKpa = outlet.HeaderLinePressureDropKpa,
                HeaderMassKg = outlet.StateAfter.Header.MassKg,
                HeaderStoredInternalEnergyKj = outlet.StateAfter.Header.StoredInternalEnergyKj,
                HeaderDryAirMassKg = outlet.StateAfter.Header.DryAirMassKg,
                HeaderDryAirStoredInternalEnergyKj = outlet.StateAfter.Header.DryAirStoredInternalEnergyKj,
                HeaderWaterVaporMassKg = outlet.StateAfter.Header.WaterVaporMassKg,
                HeaderCondensedWaterMassKg = outlet.StateAfter.Header.CondensedWaterMassKg,
                HeaderWaterPartialPressureKpaAbsolute =
                    outlet.StateAfter.Header.WaterPartialPressureKpaAbsolute,
                HeaderMassBalanceResidualKgPerSecond = outlet.HeaderMassBalanceResidualKgPerSecond,
                HeaderEnergyBalanceResidualKw = outlet.HeaderEnergyBalanceResidualKw,
                HeaderDryAirMassBalanceResidualKgPerSecond =
                    outlet.HeaderDryAirMassBalanceResidualKgPerSecond,
                HeaderTotalEnergyBalanceResidualKw = outlet.HeaderTotalEnergyBalanceResidualKw,
                FactoryLineLawResidualKpa = outlet.FactoryLineLawResidualKpa,
                FactoryMassFlowKgPerSecond = outlet.FactoryMixtureFlowKgPerSecond,
                FactoryWaterMassFlowKgPerSecond = outlet.FactorySteamFlowKgPerSecond,
                FactoryDryAirMassFlowKgPerSecond = outlet.FactoryDryAirFlowKgPerSecond,
                FactoryWaterSpecificEnthalpyKjPerKg = outlet.FactoryWaterSpecificEnthalpyKjPerKg,
                FactoryDryAirSpecificEnthalpyKjPerKg = outlet.FactoryDryAirSpecificEnthalpyKjPerKg
            },
            DrumLevel = new DrumLevelDynamicsSnapshot
            {
                TrueLevelMetres = path.DrumLevel.TrueLevelMetres,
                FalseLevelMetres = path.DrumLevel.FalseLevelMetres,
                IndicatedLevelMetres = path.DrumLevel.IndicatedLevelMetres,
                FlashingDeviationHigh = path.DrumLevel.FlashingDeviationHigh
            },
            FlueGasMeasurement = new FlueGasMeasurementSnapshot
            {
                RawOxygenDryMoleFraction = flueGas.RawOxygenDryMoleFraction,
                RawCarbonDioxideDryMoleFraction = flueGas.RawCarbonDioxideDryMoleFraction,
                MeasuredOxygenDryMoleFraction = flueGas.MeasuredOxygenDryMoleFraction,
                OxygenSetpointFraction = flueGas.OxygenSetpointFraction,
                OxygenTrimOutput = flueGas.OxygenTrimOutput,
                OxygenTrimEnabled = flueGas.OxygenTrimEnabled,
                CoupledAirTrimAuthority = flueGas.CoupledAirTrimAuthority,
                WetGasMassFlowKgPerSecond = flueGas.Flows.WetGasMassFlowKgPerSecond,
                DryGasMassFlowKgPerSecond = flueGas.Flows.DryGasMassFlowKgPerSecond,
                ActualWetVolumeFlowCubicMetresPerSecond =
                    flueGas.Flows.ActualWetVolumeFlowCubicMetresPerSecond,
                NormalWetVolumeFlowCubicMetresPerSecond =
                    flueGas.Flows.NormalWetVolumeFlowCubicMetresPerSecond,
                ActualPressureKpaAbsolute = flueGas.Flows.ActualPressureKpaAbsolute,
                MaterialTemperatureKelvin = flueGas.Flows.MaterialTemperatureKelvin,
                MaterialFlowAvailable = flueGas.Flows.WetGasMassFlowKgPerSecond > 0,
                NormalDryVolumeFlowCubicMetresPerSecond =
                    flueGas.Flows.NormalDryVolumeFlowCubicMetresPerSecond
            },
            WithdrawalMassResidualKgPerSecond = path.WithdrawalMassResidualKgPerSecond
        };
    }

    /// <summary>
    /// Both stages are mapped once and then listed in gas-flow order. EconomizerThenAirPreheater
    /// lists the economizer first; any other series order lists the air preheater first. Stage
    /// snapshots report heat pending application, while the feedback section takes the applied
    /// amounts and stored energy from the step result.
    /// </summary>
    private static HeatRecoveryTrainSnapshot MapRecovery(
        HeatRecoveryTrainResult value,
        ZonalPlantStepResult stepResult)
    {
        var economizerSnapshot = MapEconomizer(value.Economizer);
        var airPreheaterSnapshot = MapAirPreheater(value.AirPreheater);
        var ordered = value.SeriesOrder == HeatRecoverySeriesOrder.EconomizerThenAirPreheater
            ? ImmutableArray.Create(economizerSnapshot, airPreheaterSnapshot)
            : ImmutableArray.Create(airPreheaterSnapshot, economizerSnapshot);
        // The feedback residual sets the recovered total against applied feedwater heat plus
        // applied air heat plus the feedback storage rate. For example, 600 kW recovered against
        // 350 kW, 200 kW and 50 kW stored leaves no gap. Its reference is the train balance
        // residual's own reference power. The train balance reports zero environment loss and the
        // line storage rate.
        return new HeatRecoveryTrainSnapshot
        {
            SeriesOrder = value.SeriesOrder,
            GasIn = MapGas(value.GasIn),
            GasOut = MapGas(value.GasOut),
            OrderedStages = ordered,
            TotalRecoveredToColdSidePowerKw = value.TotalRecoveredToColdSidePowerKw,
            Feedback = new RecoveryFeedbackSnapshot
            {
                RecoveredToFeedwaterPowerKw = value.Economizer.HeatToFeedwaterPendingApplicationPowerKw,
                RecoveredToCombustionAirPowerKw = value.AirPreheater.HeatToCombustionAirPendingApplicationPowerKw,
                AppliedToFeedwaterPowerKw = stepResult.FeedwaterPreheatAppliedPowerKw,
                AppliedToCombustionAirPowerKw = stepResult.CombustionAirPreheatAppliedPowerKw,
                FeedwaterStoredEnergyKj = stepResult.RecoveryFeedbackStateAfter.FeedwaterEnergyKj,
                CombustionAirStoredEnergyKj = stepResult.RecoveryFeedbackStateAfter.CombustionAirEnergyKj,
                StorageRateKw = stepResult.RecoveryFeedbackStorageRateKw,
                BalanceResidual = ThermalResidual.FromPowerTerms(
                    value.TotalRecoveredToColdSidePowerKw,
                    stepResult.FeedwaterPreheatAppliedPowerKw + stepResult.CombustionAirPreheatAppliedPowerKw +
                    stepResult.RecoveryFeedbackStorageRateKw,
                    value.BalanceResidual.ReferencePowerKw)
            },
            Balance = new ThermalStagePowerBalanceSnapshot
            {
                InputPowerKw = value.GasIn.EnthalpyFlowKw,
                UsefulTransferredPowerKw = value.TotalRecoveredToColdSidePowerKw,
                EnvironmentLossKw = 0,
                StorageRateKw = value.TotalLineStorageRateKw,
                DownstreamPowerKw = value.GasOut.EnthalpyFlowKw,
                Residual = value.BalanceResidual
            },
            Clamps = value.Clamps
        };
    }

    /// <summary>
    /// Builds a mass and energy audit along the water-steam path, from raw feedwater to the
    /// factory, safety valves and blowdown. Each stream is first mapped at a named point, and
    /// header accumulation rates are then derived. Next, CreateBalance builds one balance per
    /// component, followed by a global balance over the whole boundary. Every stream carries the
    /// same enthalpy reference id, so enthalpy flows are added and subtracted directly.
    /// </summary>
    private static SteamWaterLongitudinalEnergySnapshot
        MapSteamWaterLongitudinalEnergy(ZonalPlantStepResult result)
    {
        var inventory = result.SteamWater.Inventory;
        var steamPath = result.SteamPath;
        var separation = steamPath.Separation;
        var steamOutlet = steamPath.SteamOutlet;
        // The one reference id tags every stream and the snapshot. The reference record written
        // below gives zero as its reference specific enthalpy.
        const SteamEnergyReferenceId referenceId = SteamEnergyReferenceId.IapwsIf97NativeV1;

        // Raw and applied feedwater share the inventory's feedwater mass flow and the drum
        // pressure before the step, and both leave vapor quality null. Raw temperature and
        // enthalpy come from the step result; applied ones come from the inventory boundary and
        // inventory feedwater enthalpy.
        var rawFeedwater = MapEnergyStream(SteamEnergyStreamId.RawFeedwater, inventory.FeedwaterMassFlowKgPerSecond,
            inventory.StateBefore.PressureKpaAbsolute, result.RawFeedwaterTemperatureKelvin,
            result.RawFeedwaterSpecificEnthalpyKjPerKg, null, referenceId);
        var appliedFeedwater = MapEnergyStream(SteamEnergyStreamId.AppliedFeedwater,
            inventory.FeedwaterMassFlowKgPerSecond, inventory.StateBefore.PressureKpaAbsolute,
            inventory.Boundary.FeedwaterTemperatureKelvin, inventory.FeedwaterSpecificEnthalpyKjPerKg,
            null, referenceId);
        // Streams passed as SteamStream objects keep their own enthalpy flow, while streams built
        // from scalars get mass flow times specific enthalpy.
        var wetWithdrawal = MapEnergyStream(SteamEnergyStreamId.WetSteamWithdrawal, separation.Input.WetSteamIn,
            referenceId);
        var separatorOut = MapEnergyStream(SteamEnergyStreamId.SeparatorSteamOut, steamPath.SuperheaterTrain.SteamIn,
            referenceId);
        // The separated liquid return uses the wet steam inlet pressure and temperature, the
        // separator's saturated liquid enthalpy, and a quality of 0.
        var separatedReturn = MapEnergyStream(SteamEnergyStreamId.SeparatedLiquidReturn,
            separation.SeparatedLiquidReturnMassFlowKgPerSecond, separation.Input.WetSteamIn.PressureKpaAbsolute,
            separation.Input.WetSteamIn.TemperatureKelvin, separation.SaturatedLiquidSpecificEnthalpyKjPerKg,
            0, referenceId);
        var primaryIn = MapEnergyStream(SteamEnergyStreamId.PrimarySuperheaterIn,
            steamPath.SuperheaterTrain.Primary.SteamIn, referenceId);
        var primaryOut = MapEnergyStream(SteamEnergyStreamId.PrimarySuperheaterOut,
            steamPath.SuperheaterTrain.Primary.SteamOut, referenceId);
        var attemperatorOut = MapEnergyStream(SteamEnergyStreamId.AttemperatorOut,
            steamPath.SuperheaterTrain.Attemperator.SteamOut, referenceId);
        var attemperator = steamPath.SuperheaterTrain.Attemperator;
        var sprayNozzle = attemperator.Supply;
        // When no spray water is admitted, the spray stream comes from CreateSaturatedMixture with
        // zero arguments and the attemperator inlet pressure, so no nozzle data is read. Otherwise
        // the nozzle inlet pressure, spray nozzle temperature and supply enthalpy are each read
        // with .Value. Each of them must therefore hold a value whenever flow is admitted.
        var sprayStream = attemperator.AdmittedWaterMassFlowKgPerSecond == 0
            ? MapEnergyStream(SteamEnergyStreamId.SprayWater,
                Streams.SteamStream.CreateSaturatedMixture(0,
                    attemperator.SteamIn.PressureKpaAbsolute, 0), referenceId)
            : MapEnergyStream(SteamEnergyStreamId.SprayWater,
                attemperator.AdmittedWaterMassFlowKgPerSecond,
                sprayNozzle.NozzleInletPressureKpaAbsolute!.Value,
                steamPath.SuperheaterTrain.WaterSupply.SprayNozzleTemperatureKelvin!.Value,
                attemperator.Supply.SpecificEnthalpyKjPerKg!.Value, 0, referenceId);
        // finalIn holds the final superheater outlet stream; the post-final split balance below
        // uses it as its inlet.
        var finalIn = MapEnergyStream(SteamEnergyStreamId.FinalSuperheaterOut,
            steamPath.SuperheaterTrain.Final.SteamOut, referenceId);
        // The header inlet flow comes from the outlet result. Pressure, temperature, enthalpy and
        // quality come from the upstream steam feeding the outlet.
        var headerIn = MapEnergyStream(SteamEnergyStreamId.HeaderIn, steamOutlet.HeaderInletMassFlowKgPerSecond,
            steamOutlet.Input.UpstreamSteam.PressureKpaAbsolute, steamOutlet.Input.UpstreamSteam.TemperatureKelvin,
            steamOutlet.Input.UpstreamSteam.SpecificEnthalpyKjPerKg,
            steamOutlet.Input.UpstreamSteam.VaporQualityFraction, referenceId);
        // The factory stream combines the factory steam flow and factory water enthalpy with the
        // header pressure, temperature and quality after the step.
        var factoryOut = MapEnergyStream(SteamEnergyStreamId.FactoryOut, steamOutlet.FactorySteamFlowKgPerSecond,
            steamOutlet.StateAfter.Header.PressureKpaAbsolute, steamOutlet.StateAfter.Header.TemperatureKelvin,
            steamOutlet.FactoryWaterSpecificEnthalpyKjPerKg, steamOutlet.StateAfter.Header.VaporQualityFraction,
            referenceId);
        // The drum safety outflow is given quality 1. The superheater safety outflow below takes
        // the final superheater outlet quality. Each uses its own device's upstream pressure,
        // temperature and enthalpy.
        var drumSafetyOut = MapEnergyStream(SteamEnergyStreamId.DrumSafetyOut,
            steamPath.Safety.DeliveredSafetyMassFlowKgPerSecond, steamPath.Safety.Input.UpstreamPressureKpaAbsolute,
            steamPath.Safety.Input.UpstreamTemperatureKelvin,
            steamPath.Safety.Input.UpstreamSpecificEnthalpyKjPerKg, 1, referenceId);
        var superheaterSafetyOut = MapEnergyStream(SteamEnergyStreamId.SuperheaterSafetyOut,
            steamPath.SuperheaterSafety.DeliveredSafetyMassFlowKgPerSecond,
            steamPath.SuperheaterSafety.Input.UpstreamPressureKpaAbsolute,
            steamPath.SuperheaterSafety.Input.UpstreamTemperatureKelvin,
            steamPath.SuperheaterSafety.Input.UpstreamSpecificEnthalpyKjPerKg,
            steamPath.SuperheaterTrain.Final.SteamOut.VaporQualityFraction, referenceId);
        // Blowdown leaves at the drum pressure and temperature before the step, with the
        // inventory's blowdown enthalpy and a quality of 0.
        var blowdownOut = MapEnergyStream(SteamEnergyStreamId.BlowdownOut,
            inventory.AppliedBlowdownMassFlowKgPerSecond, inventory.StateBefore.PressureKpaAbsolute,
            inventory.StateBefore.TemperatureKelvin, inventory.BlowdownSpecificEnthalpyKjPerKg, 0,
            referenceId);

        // Header accumulation is the change over the step divided by the macro-step length from
        // the outlet input. A header going from 118 kg to 120 kg over 0.5 s accumulates 4 kg/s.
        // The energy rate below is formed the same way from stored internal energy.
        var headerMassRateKgPerSecond = (steamOutlet.StateAfter.Header.MassKg - steamOutlet.StateBefore.Header.MassKg)
                                         / steamOutlet.Input.MacroStepSeconds;
        var headerEnergyRateKw = (steamOutlet.StateAfter.Header.StoredInternalEnergyKj -
                                   steamOutlet.StateBefore.Header.StoredInternalEnergyKj) /
                                  steamOutlet.Input.MacroStepSeconds;
        // Every component and global balance uses the step result's minimum balance reference
        // power as its floor.
        var referenceKw = result.MinimumBalanceReferencePowerKw;
        var waterSupply = steamPath.SuperheaterTrain.WaterSupply;
        // The condenser heat and the drum dry-steam extraction flow and enthalpy are read once
        // here. They then appear in the economizer, inventory and snapshot fields.
        var extractionHeatKw = waterSupply.CondenserHeatToFeedwaterKw;
        var extractionMassFlowKgPerSecond = inventory.DrySteamExtractionMassFlowKgPerSecond;
        var extractionPowerKw = inventory.DrySteamExtractionEnthalpyFlowKw;
        // When spray water comes from the drum steam condenser, its flow and enthalpy count as
        // zero among the global inputs. Only the attemperator balance still counts the spray
        // stream itself. The extraction feeding the condenser already appears as an inventory
        // outflow.
        var suppliedByCondenser = waterSupply.Source == AttemperatorWaterSupplySource.DrumSteamCondenser;
        var spraySourceFlowKgPerSecond = suppliedByCondenser
            ? 0
            : sprayStream.State.MassFlowKgPerSecond;
        var spraySourceEnthalpyKw = suppliedByCondenser ? 0 : sprayStream.EnthalpyFlowKw;
        // Auxiliary electrical power of the water supply counts as a global energy input.
        var auxiliaryElectricalPowerKw = waterSupply.AuxiliaryElectricalPowerKw;
        // The external pump loss is the pressurization's motor loss plus elevation power, or zero
        // when the condensate or its pressurization is absent. For example, 1.2 kW motor loss and
        // 0.3 kW elevation give 1.5 kW, which the global balance counts as an outflow.
        var externalPumpLossKw = waterSupply.Condensate?.Pressurization is
        {
            MotorLossPowerKw: var motorLoss, ElevationPowerKw: var elevation
        }
            ? motorLoss + elevation
            : 0;

        // The economizer balance has raw feedwater mass in, applied feedwater mass out, and no
        // storage. Energy in is raw enthalpy flow plus applied preheat; energy out is applied
        // enthalpy flow less condenser heat. For example, 4000 kW plus 500 kW against 4800 kW less
        // 300 kW gives 4500 kW on each side.
        var economizer = CreateBalance(rawFeedwater.State.MassFlowKgPerSecond,
            appliedFeedwater.State.MassFlowKgPerSecond, 0,
            rawFeedwater.EnthalpyFlowKw + result.FeedwaterPreheatAppliedPowerKw,
            appliedFeedwater.EnthalpyFlowKw - extractionHeatKw,
            0, referenceKw);
        // Inventory mass enters with applied feedwater and separator return. It leaves through wet
        // withdrawal, drum safety, blowdown and dry-steam extraction, against the inventory mass
        // accumulation. Energy in adds both evaporator powers. Energy out also counts the
        // extraction enthalpy and heat passed to drum metal, against the inventory energy
        // accumulation.
        var inventoryBalance = CreateBalance(
            appliedFeedwater.State.MassFlowKgPerSecond + separatedReturn.State.MassFlowKgPerSecond,
            wetWithdrawal.State.MassFlowKgPerSecond + drumSafetyOut.State.MassFlowKgPerSecond +
            blowdownOut.State.MassFlowKgPerSecond + extractionMassFlowKgPerSecond,
            inventory.MassAccumulationRateKgPerSecond,
            appliedFeedwater.EnthalpyFlowKw + inventory.Evaporator1PowerKw + inventory.Evaporator2PowerKw +
            separatedReturn.EnthalpyFlowKw,
            wetWithdrawal.EnthalpyFlowKw + drumSafetyOut.EnthalpyFlowKw + blowdownOut.EnthalpyFlowKw +
            extractionPowerKw + inventory.DrumMetal.InventoryToDrumMetalPowerKw,
            inventory.EnergyAccumulationRateKw, referenceKw);
        // The separator splits wet withdrawal into separator steam out and separated liquid
        // return, with no storage term.
        var separator = CreateBalance(wetWithdrawal.State.MassFlowKgPerSecond,
            separatorOut.State.MassFlowKgPerSecond + separatedReturn.State.MassFlowKgPerSecond, 0,
            wetWithdrawal.EnthalpyFlowKw, separatorOut.EnthalpyFlowKw + separatedReturn.EnthalpyFlowKw, 0,
            referenceKw);
        // Primary superheater: steam in plus metal-to-steam power should equal steam out, with no
        // storage term.
        var primarySuperheater = CreateBalance(primaryIn.State.MassFlowKgPerSecond,
            primaryOut.State.MassFlowKgPerSecond, 0,
            primaryIn.EnthalpyFlowKw + steamPath.SuperheaterTrain.Primary.MetalToSteamPowerKw,
            primaryOut.EnthalpyFlowKw, 0, referenceKw);
        // Attemperator mixing: primary outlet plus spray stream should equal attemperator outlet
        // in both mass and energy. Here the spray stream counts whatever its source.
        var attemperatorBalance = CreateBalance(
            primaryOut.State.MassFlowKgPerSecond + sprayStream.State.MassFlowKgPerSecond,
            attemperatorOut.State.MassFlowKgPerSecond, 0,
            primaryOut.EnthalpyFlowKw + sprayStream.EnthalpyFlowKw, attemperatorOut.EnthalpyFlowKw, 0, referenceKw);
        // Final superheater: attemperator outlet plus final metal-to-steam power should equal the
        // final outlet, with no storage term.
        var finalSuperheater = CreateBalance(attemperatorOut.State.MassFlowKgPerSecond,
            finalIn.State.MassFlowKgPerSecond,
            0, attemperatorOut.EnthalpyFlowKw + steamPath.SuperheaterTrain.Final.MetalToSteamPowerKw,
            finalIn.EnthalpyFlowKw,
            0, referenceKw);
        // The post-final split divides the final outlet between the header inlet and the
        // superheater safety outflow.
        var postFinalSplit = CreateBalance(finalIn.State.MassFlowKgPerSecond,
            headerIn.State.MassFlowKgPerSecond + superheaterSafetyOut.State.MassFlowKgPerSecond, 0,
            finalIn.EnthalpyFlowKw, headerIn.EnthalpyFlowKw + superheaterSafetyOut.EnthalpyFlowKw, 0,
            referenceKw);
        // The header balance uses the accumulation rates computed above, so filling the header
        // shows as accumulation instead of residual.
        var headerBalance = CreateBalance(headerIn.State.MassFlowKgPerSecond, factoryOut.State.MassFlowKgPerSecond,
            headerMassRateKgPerSecond, headerIn.EnthalpyFlowKw,
            factoryOut.EnthalpyFlowKw, headerEnergyRateKw, referenceKw);
        // The global balance adds the spray source (zero when condenser-supplied), auxiliary
        // electrical power, economizer preheat, evaporator and superheater metal powers. Outputs
        // are factory, both safety valves, blowdown, drum metal to environment and external pump
        // losses. Accumulation is inventory, drum metal and header. Internal streams such as
        // separator return and wet withdrawal cancel and do not appear.
        var globalBalance = CreateBalance(rawFeedwater.State.MassFlowKgPerSecond + spraySourceFlowKgPerSecond,
            factoryOut.State.MassFlowKgPerSecond + drumSafetyOut.State.MassFlowKgPerSecond +
            superheaterSafetyOut.State.MassFlowKgPerSecond + blowdownOut.State.MassFlowKgPerSecond,
            inventory.MassAccumulationRateKgPerSecond + headerMassRateKgPerSecond,
            rawFeedwater.EnthalpyFlowKw + spraySourceEnthalpyKw + auxiliaryElectricalPowerKw +
            result.FeedwaterPreheatAppliedPowerKw +
            inventory.Evaporator1PowerKw + inventory.Evaporator2PowerKw +
            steamPath.SuperheaterTrain.TotalMetalToSteamPowerKw,
            factoryOut.EnthalpyFlowKw + drumSafetyOut.EnthalpyFlowKw + superheaterSafetyOut.EnthalpyFlowKw +
            blowdownOut.EnthalpyFlowKw + inventory.DrumMetal.DrumMetalToEnvironmentPowerKw + externalPumpLossKw,
            inventory.EnergyAccumulationRateKw + inventory.DrumMetal.DrumMetalStorageRateKw +
            headerEnergyRateKw, referenceKw);
        // Post-economizer feedwater enthalpy comes from the condenser input when a condensate
        // supply exists, and otherwise falls back to the inventory feedwater enthalpy.
        // SourceToFactoryEnergyResidualKw is set to null; the boundary residual is carried by
        // GlobalBalance.
        var snapshot = new SteamWaterLongitudinalEnergySnapshot
        {
            WaterSupplySource = waterSupply.Source,
            PostEconomizerFeedwaterSpecificEnthalpyKjPerKg =
                waterSupply.Condensate?.Condenser.Input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg
                ?? inventory.FeedwaterSpecificEnthalpyKjPerKg,
            CondenserHeatToFeedwaterKw = extractionHeatKw,
            CondenserSteamExtractionMassFlowKgPerSecond = extractionMassFlowKgPerSecond,
            CondenserSteamExtractionEnthalpyFlowKw = extractionPowerKw,
            CondensatePressurizationElectricalPowerKw = auxiliaryElectricalPowerKw,
            CondensatePressurizationExternalLossPowerKw = externalPumpLossKw,
            SourceToFactoryEnergyResidualKw = null,
            BoundaryId = SteamWaterEnergyBoundaryId.RawFeedwaterAndAppliedHeatToFactoryAndExternalSinks,
            Reference = new SteamEnergyReferenceSnapshot
            {
                Id = referenceId,
                Version = "1",
                Description = "Native IAPWS-IF97 specific enthalpy datum used by Sollania.",
                ReferenceSpecificEnthalpyKjPerKg = 0,
                PropertyModel = "IAPWS-IF97"
            },
            ReferenceId = referenceId,
            RawFeedwater = rawFeedwater,
            SprayWater = sprayStream,
            AppliedFeedwater = appliedFeedwater,
            WetSteamWithdrawal = wetWithdrawal,
            SeparatorSteamOut = separatorOut,
            SeparatedLiquidReturn = separatedReturn,
            PrimarySuperheaterIn = primaryIn,
            PrimarySuperheaterOut = primaryOut,
            AttemperatorOut = attemperatorOut,
            FinalSuperheaterOut = finalIn,
            HeaderIn = headerIn,
            FactoryOut = factoryOut,
            DrumSafetyOut = drumSafetyOut,
            SuperheaterSafetyOut = superheaterSafetyOut,
            BlowdownOut = blowdownOut,
            EconomizerAppliedHeatPowerKw = result.FeedwaterPreheatAppliedPowerKw,
            Evaporator1AppliedHeatPowerKw = inventory.Evaporator1PowerKw,
            Evaporator2AppliedHeatPowerKw = inventory.Evaporator2PowerKw,
            PrimarySuperheaterMetalToSteamPowerKw = steamPath.SuperheaterTrain.Primary.MetalToSteamPowerKw,
            FinalSuperheaterMetalToSteamPowerKw = steamPath.SuperheaterTrain.Final.MetalToSteamPowerKw,
            SuperheaterTrainMetalToSteamPowerKw = steamPath.SuperheaterTrain.TotalMetalToSteamPowerKw,
            InventoryToDrumMetalPowerKw = inventory.DrumMetal.InventoryToDrumMetalPowerKw,
            DrumMetalStorageRateKw = inventory.DrumMetal.DrumMetalStorageRateKw,
            DrumMetalEnvironmentLossPowerKw = inventory.DrumMetal.DrumMetalEnvironmentLossPowerKw,
            DrumMetalEnvironmentHeatGainPowerKw = inventory.DrumMetal.DrumMetalEnvironmentHeatGainPowerKw,
            DrumMetalEnvironmentNetPowerKw = inventory.DrumMetal.DrumMetalToEnvironmentPowerKw,
            DrumMetalBalanceResidual = inventory.DrumMetal.DrumMetalBalanceResidual,
            InventoryAndDrumMetalEnergyResidual = inventory.CombinedEnergyResidual,
            InventoryEnergyAccumulationRateKw = inventory.EnergyAccumulationRateKw,
            HeaderEnergyAccumulationRateKw = headerEnergyRateKw,
            InventoryMassAccumulationRateKgPerSecond = inventory.MassAccumulationRateKgPerSecond,
            HeaderMassAccumulationRateKgPerSecond = headerMassRateKgPerSecond,
            EconomizerBalance = economizer,
            InventoryBalance = inventoryBalance,
            SeparatorBalance = separator,
            PrimarySuperheaterBalance = primarySuperheater,
            AttemperatorBalance = attemperatorBalance,
            FinalSuperheaterBalance = finalSuperheater,
            PostFinalSuperheaterSplitBalance = postFinalSplit,
            HeaderBalance = headerBalance,
            GlobalBalance = globalBalance
        };
        return snapshot;
    }

    /// <summary>
    /// The mass residual is input minus output minus accumulation: 10 kg/s in, 9.5 kg/s out and 0.3
    /// kg/s accumulating leave 0.2 kg/s. The energy residual compares input power with output plus
    /// accumulation, normalized against the given floor by ThermalResidual.FromPowerTerms.
    /// </summary>
    private static SteamWaterLongitudinalBalanceSnapshot CreateBalance(
        double inputMassFlowKgPerSecond,
        double outputMassFlowKgPerSecond,
        double massAccumulationRateKgPerSecond,
        double inputPowerKw,
        double outputPowerKw,
        double energyAccumulationRateKw,
        double minimumReferencePowerKw) => new()
    {
        InputMassFlowKgPerSecond = inputMassFlowKgPerSecond,
        OutputMassFlowKgPerSecond = outputMassFlowKgPerSecond,
        MassAccumulationRateKgPerSecond = massAccumulationRateKgPerSecond,
        MassResidualKgPerSecond = inputMassFlowKgPerSecond - outputMassFlowKgPerSecond -
                                   massAccumulationRateKgPerSecond,
        InputPowerKw = inputPowerKw,
        OutputPowerKw = outputPowerKw,
        EnergyAccumulationRateKw = energyAccumulationRateKw,
        EnergyResidual = ThermalResidual.FromPowerTerms(inputPowerKw,
            outputPowerKw + energyAccumulationRateKw, minimumReferencePowerKw)
    };

    /// <summary>
    /// Uses the stream's own enthalpy flow, not a product recomputed here.
    /// </summary>
    private static SteamEnergyStreamSnapshot MapEnergyStream(
        SteamEnergyStreamId streamId,
        SteamStream value,
        SteamEnergyReferenceId referenceId) => new()
    {
        StreamId = streamId,
        State = MapSteam(value),
        EnthalpyFlowKw = value.EnthalpyFlowKw,
        ReferenceId = referenceId
    };

    /// <summary>
    /// The enthalpy flow is mass flow times specific enthalpy: 2 kg/s at 2800 kJ/kg gives 5600 kW.
    /// Zero flow gives zero whatever the enthalpy.
    /// </summary>
    private static SteamEnergyStreamSnapshot MapEnergyStream(
        SteamEnergyStreamId streamId,
        double massFlowKgPerSecond,
        double pressureKpaAbsolute,
        double temperatureKelvin,
        double specificEnthalpyKjPerKg,
        double? vaporQualityFraction,
        SteamEnergyReferenceId referenceId) => new()
    {
        StreamId = streamId,
        State = CreateSteamSnapshot(massFlowKgPerSecond, pressureKpaAbsolute, temperatureKelvin,
            specificEnthalpyKjPerKg, vaporQualityFraction),
        EnthalpyFlowKw = massFlowKgPerSecond * specificEnthalpyKjPerKg,
        ReferenceId = referenceId
    };

    /// <summary>
    /// The economizer's cold side is feedwater. Its recovered power is the heat pending
    /// application; MapRecovery reports the amount actually applied, from the step result.
    /// </summary>
    private static HeatRecoveryStageSnapshot MapEconomizer(EconomizerRecoveryResult value) => new()
    {
        IsEnabled = value.IsEnabled,
        Thermal = MapRecoveryStage(value.StageId, value.GasIn, value.GasOut, value.HeatToFeedwaterPendingApplicationPowerKw,
            value.LineStorageRateKw, value.BoundaryBalanceResidual, value.Clamps),
        EffectivenessFraction = value.Effectiveness,
        ColdSideMassFlowKgPerSecond = value.FeedwaterIn.MassFlowKgPerSecond,
        ColdSideInletTemperatureKelvin = value.FeedwaterIn.TemperatureKelvin,
        ColdSideOutletTemperatureKelvin = value.FeedwaterOut.TemperatureKelvin,
        RecoveredToColdSidePowerKw = value.HeatToFeedwaterPendingApplicationPowerKw,
        LineNode = MapNode(value.LineNodeOut, value.LineStorageRateKw)
    };

    /// <summary>
    /// Same shape as the economizer, with combustion air as the cold side and air heat pending
    /// application as the recovered power.
    /// </summary>
    private static HeatRecoveryStageSnapshot MapAirPreheater(AirPreheaterRecoveryResult value) => new()
    {
        IsEnabled = value.IsEnabled,
        Thermal = MapRecoveryStage(value.StageId, value.GasIn, value.GasOut, value.HeatToCombustionAirPendingApplicationPowerKw,
            value.LineStorageRateKw, value.BoundaryBalanceResidual, value.Clamps),
        EffectivenessFraction = value.Effectiveness,
        ColdSideMassFlowKgPerSecond = value.AirIn.MassFlowKgPerSecond,
        ColdSideInletTemperatureKelvin = value.AirIn.TemperatureKelvin,
        ColdSideOutletTemperatureKelvin = value.AirOut.TemperatureKelvin,
        RecoveredToColdSidePowerKw = value.HeatToCombustionAirPendingApplicationPowerKw,
        LineNode = MapNode(value.LineNodeOut, value.LineStorageRateKw)
    };

    /// <summary>
    /// The shell stage keeps every inactive clamp plus active clamps that belong to the shell
    /// stage. Active clamps of other stages are left out of the shell list. The stack's internal
    /// iteration count becomes the shell stage iteration count.
    /// </summary>
    private static StackSystemSnapshot MapStack(StackExhaustResult value) => new()
    {
        ShellStage = MapStage(value.ShellStageId, value.GasIn, value.GasOut, value.Balance,
            value.Clamps.Where(clamp => !clamp.IsActive || clamp.StageId == value.ShellStageId).ToImmutableArray(),
            value.InternalIterationCount),
        ExhaustStageId = value.ExhaustStageId,
        ShellNode = MapNode(value.ShellNodeOut, value.ShellStorageRateKw),
        ShellEnvironmentLossKw = value.ShellEnvironmentLossPowerKw,
        ShellStorageRateKw = value.ShellStorageRateKw,
        ExhaustEnthalpyFlowKw = value.ExhaustEnthalpyFlowKw,
        BalanceResidual = value.OverallBalanceResidual
    };

    /// <summary>
    /// Rebuilds the balance with the mapped gas-in and gas-out enthalpy flows as its input and
    /// downstream terms. Useful heat, environment loss and gain, storage and floor are kept from
    /// the engine balance. The zone balance and comparable fractions thus match the gas snapshots
    /// reported alongside them.
    /// </summary>
    private static ThermalZoneSnapshot MapZone(
        ThermalZoneId id,
        HotGasStream gasIn,
        HotGasStream gasOut,
        ThermalPowerBalance balance,
        ImmutableArray<ThermalClamp> clamps,
        int substeps,
        int iterations)
    {
        var gasInSnapshot = MapGas(gasIn);
        var gasOutSnapshot = MapGas(gasOut);
        var contractBalance = new ThermalPowerBalance(gasInSnapshot.EnthalpyFlowKw,
            balance.UsefulHeatToSteamKw, balance.EnvironmentLossKw, balance.EnvironmentHeatGainKw,
            balance.StorageRateKw, gasOutSnapshot.EnthalpyFlowKw, balance.MinimumReferencePowerKw);
        return new ThermalZoneSnapshot
        {
            ZoneId = id,
            GasIn = gasInSnapshot,
            GasOut = gasOutSnapshot,
            Balance = contractBalance,
            ComparableFractions = ThermalComparableFractionsSnapshot.FromBalance(contractBalance),
            Clamps = clamps,
            InternalSubstepCount = substeps,
            InternalIterationCount = iterations
        };
    }

    /// <summary>
    /// Generic stage mapper. Its substep count is fixed at one and the balance goes through
    /// MapBalance.
    /// </summary>
    private static ThermalStageSnapshot MapStage(
        ThermalStageId id,
        HotGasStream gasIn,
        HotGasStream gasOut,
        ThermalPowerBalance balance,
        ImmutableArray<ThermalClamp> clamps,
        int internalIterationCount) => new()
    {
        StageId = id,
        GasIn = MapGas(gasIn),
        GasOut = MapGas(gasOut),
        Balance = MapBalance(balance),
        Clamps = clamps,
        InternalSubstepCount = 1,
        InternalIterationCount = internalIterationCount
    };

    /// <summary>
    /// Maps the authoritative final-superheater spray decision.
    /// </summary>
    public static AttemperatorSnapshot MapAttemperator(
        ZonalPlantStepResult result,
        bool operational,
        CondensatePressurizationSnapshot totals = default)
    {
        // The caller supplies whether the attemperator is operational and the accumulated
        // pressurization totals. When totals are omitted they take the type's default value.
        // Control is left null, and restrictions are reported as their enum text.
        var attemperator = result.SteamPath.SuperheaterTrain.Attemperator;

        return new AttemperatorSnapshot
        {
            WaterSupply = MapWaterSupply(result.SteamPath.SuperheaterTrain.WaterSupply, totals),
            Control = null,
            EnabledCommand = attemperator.RequestedInput.Enabled,
            IsOperational = operational,
            RequestedOpeningFraction = attemperator.RequestedOpening,
            EffectiveOpeningFraction = attemperator.EffectiveOpening,
            AttemptedWaterMassFlowKgPerSecond = attemperator.AttemptedWaterMassFlowKgPerSecond,
            AdmittedWaterMassFlowKgPerSecond = attemperator.AdmittedWaterMassFlowKgPerSecond,
            WaterSpecificEnthalpyKjPerKg = attemperator.Supply.SpecificEnthalpyKjPerKg,
            WaterEnthalpyFlowKw = attemperator.WaterEnthalpyFlowKw,
            SteamIn = MapSteam(attemperator.SteamIn),
            SteamOut = MapSteam(attemperator.SteamOut),
            FinalSteamTemperatureKelvin =
                result.SteamPath.SuperheaterTrain.Final.SteamOut.TemperatureKelvin,
            MinimumOutletTemperatureKelvin = attemperator.Capacity.MinimumOutletTemperatureKelvin,
            MaximumThermalWaterMassFlowKgPerSecond = attemperator.Capacity.MaximumWaterMassFlowKgPerSecond,
            NozzlePressureSufficient = attemperator.Supply.NozzlePressureSufficient,
            Restrictions = attemperator.Restrictions.ToString(),
            AdmissionEvaluationCount = attemperator.AdmissionEvaluations,
            TotalHydraulicEvaluationCount = attemperator.TotalHydraulicEvaluations,
            MassResidualKgPerSecond = attemperator.MassResidualKgPerSecond,
            EnergyResidualKw = attemperator.EnergyResidualKw,
            PressureResidualKpa = attemperator.PressureResidualKpa
        };
    }

    /// <summary>
    /// Shared by the convective zone and the steam path, so both report the train in one form.
    /// Metal node snapshots pair each bank's node with that bank's storage rate.
    /// </summary>
    private static SuperheaterTrainSnapshot MapSuperheaterTrain(SuperheaterTrainResult value) => new()
    {
        PrimarySuperheater = MapSuperheaterBank(value.Primary),
        AttemperatorWaterMassFlowKgPerSecond = value.Attemperator.AdmittedWaterMassFlowKgPerSecond,
        AttemperatorWaterEnthalpyFlowKw = value.Attemperator.WaterEnthalpyFlowKw,
        FinalSuperheater = MapSuperheaterBank(value.Final),
        GasIn = MapGas(value.GasIn),
        GasBetweenBanks = MapGas(value.GasBetweenBanks),
        GasOut = MapGas(value.GasOut),
        SteamIn = MapSteam(value.SteamIn),
        SteamBetweenBanks = MapSteam(value.SteamBetweenBanks),
        SteamOut = MapSteam(value.SteamOut),
        TotalGasToMetalPowerKw = value.TotalGasToMetalPowerKw,
        TotalMetalToSteamPowerKw = value.TotalMetalToSteamPowerKw,
        TotalMetalStorageRateKw = value.TotalMetalStorageRateKw,
        SteamEnthalpyRisePowerKw = value.SteamEnthalpyRisePowerKw,
        GasEnthalpyDropPowerKw = value.GasEnthalpyDropPowerKw,
        PrimaryMetalNode = MapNode(value.PrimaryMetalNodeOut, value.Primary.MetalStorageRateKw),
        FinalMetalNode = MapNode(value.FinalMetalNodeOut, value.Final.MetalStorageRateKw),
        SolverIterationCount = value.SolverEvaluations,
        Converged = value.Converged,
        Clamps = value.Clamps,
        CouplingResidual = value.CouplingResidual,
        GasContinuityResidual = value.GasContinuityResidual,
        SteamContinuityResidual = value.SteamContinuityResidual,
        GasExtractionResidual = value.GasExtractionResidual,
        SteamHeatingResidual = value.SteamHeatingResidual,
        Balance = MapBalance(value.Balance),
        OverallBalanceResidual = value.OverallBalanceResidual
    };

    /// <summary>
    /// Maps one superheater bank: a stage through MapStage with the bank's iteration count, plus
    /// requested versus applied powers and the bank's residuals.
    /// </summary>
    private static SuperheaterBankSnapshot MapSuperheaterBank(SuperheaterStageResult value) => new()
    {
        Thermal = MapStage(value.StageId, value.GasIn, value.GasOut, value.Balance, value.Clamps, value.IterationCount),
        SteamIn = MapSteam(value.SteamIn),
        SteamOut = MapSteam(value.SteamOut),
        ConductanceFraction = value.ConductanceFraction,
        EffectiveMetalToSteamConductanceKwPerKelvin = value.EffectiveMetalToSteamConductanceKwPerKelvin,
        RequestedGasToMetalPowerKw = value.RequestedGasToMetalPowerKw,
        GasToMetalPowerKw = value.GasToMetalPowerKw,
        RequestedMetalToSteamPowerKw = value.RequestedMetalToSteamPowerKw,
        MetalToSteamPowerKw = value.MetalToSteamPowerKw,
        MetalStorageRateKw = value.MetalStorageRateKw,
        LatentHeatingPowerKw = value.LatentHeatingPowerKw,
        SensibleSuperheatingPowerKw = value.SensibleSuperheatingPowerKw,
        SteamEnthalpyRisePowerKw = value.SteamEnthalpyRisePowerKw,
        UsedAnalyticSolution = value.UsedAnalyticSolution,
        MetalMaximumTemperatureLimited = value.MetalMaximumTemperatureLimited,
        GasBalanceResidual = value.GasBalanceResidual,
        SteamBalanceResidual = value.SteamBalanceResidual,
        MetalBalanceResidual = value.MetalBalanceResidual,
        OverallBalanceResidual = value.OverallBalanceResidual
    };

    /// <summary>
    /// A recovery stage reports zero environment loss, one substep and zero iterations. Its balance
    /// uses the given useful power, storage rate and residual with the gas enthalpy flows.
    /// </summary>
    private static ThermalStageSnapshot MapRecoveryStage(ThermalStageId id, HotGasStream gasIn, HotGasStream gasOut,
        double usefulPowerKw, double storageRateKw, ThermalResidual residual, ImmutableArray<ThermalClamp> clamps) => new()
    {
        StageId = id,
        GasIn = MapGas(gasIn),
        GasOut = MapGas(gasOut),
        Balance = new ThermalStagePowerBalanceSnapshot
        {
            InputPowerKw = gasIn.EnthalpyFlowKw,
            UsefulTransferredPowerKw = usefulPowerKw,
            EnvironmentLossKw = 0,
            StorageRateKw = storageRateKw,
            DownstreamPowerKw = gasOut.EnthalpyFlowKw,
            Residual = residual
        },
        Clamps = clamps,
        InternalSubstepCount = 1,
        InternalIterationCount = 0
    };

    /// <summary>
    /// Useful heat to steam becomes the stage's useful transferred power. The environment heat gain
    /// of the engine balance is not carried into this stage form.
    /// </summary>
    private static ThermalStagePowerBalanceSnapshot MapBalance(ThermalPowerBalance value) => new()
    {
        InputPowerKw = value.InputPowerKw,
        UsefulTransferredPowerKw = value.UsefulHeatToSteamKw,
        EnvironmentLossKw = value.EnvironmentLossKw,
        StorageRateKw = value.StorageRateKw,
        DownstreamPowerKw = value.DownstreamPowerKw,
        Residual = value.Residual
    };

    /// <summary>
    /// The envelope residual compares absorbed power with environment net power plus storage plus
    /// re-emitted power. For example, 120 kW absorbed against 20 kW, 30 kW and 70 kW leaves no gap.
    /// </summary>
    private static ThermalEnvelopeSnapshot MapConvectiveEnvelope(ConvectivePassEnvelopeResult value) => new()
    {
        Node = MapNode(value.EnvelopeNodeAfter, value.StorageRateKw),
        InputPowerKw = value.AbsorbedFromGasPowerKw,
        EnvironmentLossKw = value.EnvironmentLossPowerKw,
        EnvironmentHeatGainKw = value.EnvironmentHeatGainPowerKw,
        EnvironmentNetPowerKw = value.EnvironmentNetPowerKw,
        StorageRateKw = value.StorageRateKw,
        ReemittedDownstreamPowerKw = value.ReemittedDownstreamPowerKw,
        Residual = ThermalResidual.FromPowerTerms(value.AbsorbedFromGasPowerKw,
            value.EnvironmentNetPowerKw + value.StorageRateKw + value.ReemittedDownstreamPowerKw,
            value.Balance.MinimumReferencePowerKw)
    };

    /// <summary>
    /// Node snapshots take id, temperature and stored energy from the state and the storage rate
    /// from the caller.
    /// </summary>
    private static ThermalNodeSnapshot MapNode(ThermalNodeState value, double storageRateKw) => new()
    {
        NodeId = value.NodeId,
        TemperatureKelvin = value.TemperatureKelvin,
        StoredEnergyKj = value.StoredEnergyKj,
        StorageRateKw = storageRateKw
    };

    /// <summary>
    /// Copies the gas stream and its six mass fractions.
    /// </summary>
    private static HotGasStreamSnapshot MapGas(HotGasStream value) => new()
    {
        MassFlowKgPerSecond = value.MassFlowKgPerSecond,
        TemperatureKelvin = value.TemperatureKelvin,
        SpecificEnthalpyKjPerKg = value.SpecificEnthalpyKjPerKg,
        EnthalpyFlowKw = value.EnthalpyFlowKw,
        HeatCapacityRateKwPerKelvin = value.HeatCapacityRateKwPerKelvin,
        Composition = new GasCompositionSnapshot
        {
            CarbonDioxideMassFraction = value.Composition.CarbonDioxideMassFraction,
            WaterVaporMassFraction = value.Composition.WaterVaporMassFraction,
            NitrogenMassFraction = value.Composition.NitrogenMassFraction,
            OxygenMassFraction = value.Composition.OxygenMassFraction,
            SulfurDioxideMassFraction = value.Composition.SulfurDioxideMassFraction,
            EntrainedAshMassFraction = value.Composition.EntrainedAshMassFraction
        }
    };

    /// <summary>
    /// Delegates to CreateSteamSnapshot so object and scalar streams share the same observability
    /// rules.
    /// </summary>
    private static SteamStreamSnapshot MapSteam(SteamStream value) => CreateSteamSnapshot(
        value.MassFlowKgPerSecond, value.PressureKpaAbsolute, value.TemperatureKelvin,
        value.SpecificEnthalpyKjPerKg, value.VaporQualityFraction);

    /// <summary>
    /// Whether flow is observable, and the projected temperature, are both decided from mass flow
    /// by SteamStreamSnapshot's helpers. The raw temperature is kept next to the projected one.
    /// </summary>
    private static SteamStreamSnapshot CreateSteamSnapshot(
        double massFlowKgPerSecond,
        double pressureKpaAbsolute,
        double temperatureKelvin,
        double specificEnthalpyKjPerKg,
        double? vaporQualityFraction)
    {
        var hasMaterialFlow = SteamStreamSnapshot.IsMaterialFlowObservable(massFlowKgPerSecond);
        return new SteamStreamSnapshot
        {
            MassFlowKgPerSecond = massFlowKgPerSecond,
            HasMaterialFlow = hasMaterialFlow,
            PressureKpaAbsolute = pressureKpaAbsolute,
            TemperatureKelvin = temperatureKelvin,
            ObservableTemperatureKelvin = SteamStreamSnapshot.ProjectObservableTemperatureKelvin(
                massFlowKgPerSecond, temperatureKelvin),
            SpecificEnthalpyKjPerKg = specificEnthalpyKjPerKg,
            VaporQualityFraction = vaporQualityFraction
        };
    }

    /// <summary>
    /// Maps the supported management semantics to the raw engine-owned hydraulic operating point while
    /// leaving HMI presentation and event lifecycle policy outside the engine.
    /// </summary>
    public static FeedwaterPumpingSnapshot MapFeedwater(
        ZonalPlantStepResult result,
        ZonalPlantConfiguration configuration,
        bool enabledCommand,
        bool operational)
    {
        // Reads the feedwater pumping result through the water supply. Its hydraulics, branch,
        // thermodynamics and attempted hydraulics are used below.
        var supply = result.SteamPath.SuperheaterTrain.WaterSupply;
        // Source solids are reported in ppm as mass fraction times one million, so 0.00002 gives
        // 20. Available NPSH is suction minus vapor pressure, in pascals, over density times
        // standard gravity. For example, (150 − 10) kPa × 1000 / (1000 × 9.80665) gives about 14.3
        // m.
        var feedwater = supply.Feedwater;
        // Required NPSH is the intercept times speed squared plus the quadratic coefficient times
        // total flow squared. At speed 0.5 and 10 kg/s, 2 × 0.25 + 0.01 × 100 gives 1.5 m.
        var hydraulics = feedwater.Hydraulics;
        // The suction temperature comes from the suction pressure and the source enthalpy raised
        // by g·h/1000, the potential energy in kJ/kg. A 5 m source height adds about 0.049 kJ/kg.
        // Source elevation power is total flow times that term, so 10 kg/s gives about 0.49 kW.
        var branch = hydraulics.Feedwater;
        // The pump energy residual is shaft power minus dissipation plus elevation power minus
        // total flow times the enthalpy rise from source to common discharge. It is null without
        // flow. With flow, both enthalpies are read with .Value and must hold values.
        var thermodynamics = feedwater.Thermodynamics;
        // The attempted hydraulics supply the attempted flow, suction pressure and pump
        // differential, reported next to the resolved ones.
        var attempt = feedwater.AttemptedHydraulics;
        // stopped is the pumping state after the step. It holds speed, pressure sufficiency and
        // the accumulated masses and energies.
        var stopped = feedwater.StateAfter;
        // A null source enthalpy means no thermodynamic evaluation. It then suppresses the
        // pressures, pressure margin, held differential and suction temperature below.
        var sourceEnthalpy = thermodynamics.SourceSpecificEnthalpyKjPerKg;
        // The held boundary differential is the branch pressure margin, reported only when branch
        // flow is zero and thermodynamics are available.
        var thermodynamicsAvailable = sourceEnthalpy.HasValue;
        // The domain is supported only when no common limit falls outside the mask formed from the
        // integer constant. Discharge, suction and differential pressures and suction temperature
        // also require this. IsWithinDomain additionally requires no InvalidLiquid branch limit.
        var supportedDomain = (feedwater.CommonLimits & ~(Feedwater.FeedwaterManifoldLimit)225) == 0;
        // The regime is chosen in order. Positive branch flow gives Flowing, and zero speed gives
        // PumpIsolated. Any common limit or InvalidLiquid gives SupplyInterlockClosed. Otherwise
        // zero effective opening gives ValveClosed and anything else CheckValveClosed. For
        // example, no flow, speed 0.6, no limits and opening 0.4 give CheckValveClosed.
        var regime = branch.MassFlowKgPerSecond > 0
            ? "Flowing"
            : stopped.NormalizedSpeed == 0
                ? "PumpIsolated"
                : feedwater.CommonLimits != Feedwater.FeedwaterManifoldLimit.None ||
                  (feedwater.FeedwaterLimits & Feedwater.FeedwaterBranchLimit.InvalidLiquid) != 0
                    ? "SupplyInterlockClosed"
                    : branch.EffectiveOpening == 0
                        ? "ValveClosed"
                        : "CheckValveClosed";
        // The operating state is Off at zero speed. A turning pump that is not enabled is
        // Stopping, speed exactly 1 is Running, and anything else is Starting. Pressure
        // sufficiency also needs the caller's operational flag. For condenser-supplied spray, the
        // requested and attempted spray values are reported as zero.
        return new FeedwaterPumpingSnapshot
        {
            EnabledCommand = enabledCommand,
            IsOperational = operational,
            PressureSufficient = operational && stopped.FeedwaterPressureSufficient,
            OperatingState = stopped.NormalizedSpeed == 0
                ? "Off"
                : !feedwater.Input.PumpEnabled
                    ? "Stopping"
                    : stopped.NormalizedSpeed == 1
                        ? "Running"
                        : "Starting",
            NormalizedSpeedFraction = stopped.NormalizedSpeed,
            ValveOpeningUsedFraction = feedwater.Input.FeedwaterOpening,
            SourceTemperatureUsedKelvin = feedwater.Input.SourceTemperatureKelvin,
            DrumPressureAfterKpaAbsolute = result.SteamWater.Inventory.StateAfter.PressureKpaAbsolute,
            Provenance = "AssumedEngineeringDesign; common pump and two branches; not manufacturer-qualified",
            EnergyReference =
                "IAPWS-IF97; water work enters both branches once; pump dissipation and motor loss leave to an ideal external heat sink; driven rundown; no rotor storage",
            PowerModel =
                "Algebraic speed/load losses; positive consumption at zero flow while turning; driven rundown; no rotor storage, startup current or pump/motor temperature model; ideal heat sink cannot predict overheating",
            DeliveredMassKg = stopped.FeedwaterMassKg,
            PumpedMassKg = stopped.PumpedMassKg,
            SprayedMassKg = stopped.SprayMassKg,
            HydraulicEnergyKj = stopped.HydraulicEnergyKj,
            WaterEnergyKj = stopped.WaterEnergyKj,
            PumpDissipationEnergyKj = stopped.PumpDissipationEnergyKj,
            ShaftEnergyKj = stopped.ShaftEnergyKj,
            ElectricalEnergyKj = stopped.ElectricalEnergyKj,
            MotorLossEnergyKj = stopped.MotorLossEnergyKj,
            Hydraulics = new FeedwaterHydraulicSnapshot
            {
                CommonLimits = feedwater.CommonLimits.ToString(),
                FeedwaterLimits = feedwater.FeedwaterLimits.ToString(),
                TotalMassFlowKgPerSecond = hydraulics.TotalMassFlowKgPerSecond,
                CollectorPressureKpaAbsolute = hydraulics.CollectorPressureKpaAbsolute,
                SolverEvaluationCount = feedwater.SolverEvaluations,
                HydraulicSolveCount = feedwater.HydraulicSolves,
                Regime = regime,
                SourcePressureKpaAbsolute = feedwater.Input.Source.PressureKpaAbsolute,
                SourceDensityKgPerCubicMetre = feedwater.Input.Source.DensityKgPerCubicMetre,
                SourceHeightAbovePumpMetres = feedwater.Input.Source.HeightAbovePumpMetres,
                SourceAvailableMassKg = feedwater.Input.Source.AvailableMassKg,
                SourceSolidsPpm = feedwater.Input.Source.SolidsMassFraction * 1_000_000,
                NpshAvailableMetres =
                    (hydraulics.SuctionPressureKpaAbsolute - feedwater.Input.Source.VaporPressureKpaAbsolute) *
                    1000 / (feedwater.Input.Source.DensityKgPerCubicMetre * 9.80665),
                NpshRequiredMetres = feedwater.Input.Source.NpshrInterceptMetres *
                                     stopped.NormalizedSpeed * stopped.NormalizedSpeed +
                                     feedwater.Input.Source.NpshrQuadratic *
                                     hydraulics.TotalMassFlowKgPerSecond *
                                     hydraulics.TotalMassFlowKgPerSecond,
                NpshMarginMetres = feedwater.Input.Source.NpshMarginMetres,
                DrumPressureUsedKpaAbsolute = feedwater.Input.DrumPressureKpaAbsolute,
                AttemptedMassFlowKgPerSecond = attempt.Feedwater.MassFlowKgPerSecond,
                AttemptedSuctionPressureKpaAbsolute = attempt.SuctionPressureKpaAbsolute,
                AttemptedPumpDifferentialPressureKpa = attempt.PumpDifferentialPressureKpa,
                MassFlowKgPerSecond = branch.MassFlowKgPerSecond,
                SuctionPressureKpaAbsolute =
                    thermodynamicsAvailable && supportedDomain
                        ? hydraulics.SuctionPressureKpaAbsolute
                        : null,
                DischargePressureKpaAbsolute =
                    thermodynamicsAvailable && supportedDomain
                        ? hydraulics.PumpDischargePressureKpaAbsolute
                        : null,
                PumpDifferentialPressureKpa =
                    thermodynamicsAvailable && supportedDomain
                        ? hydraulics.PumpDifferentialPressureKpa
                        : null,
                PressureMarginKpa = thermodynamicsAvailable ? branch.PressureMarginKpa : null,
                HydraulicResidualKpa = branch.HydraulicResidualKpa,
                HeldBoundaryDifferentialKpa = branch.MassFlowKgPerSecond == 0 && thermodynamicsAvailable
                    ? branch.PressureMarginKpa
                    : null,
                Losses = new FeedwaterPressureLossSnapshot
                {
                    SuctionKpa = hydraulics.SuctionLossKpa,
                    DischargeLineKpa = hydraulics.CommonDischargeLossKpa,
                    EconomizerKpa = branch.LineLossKpa,
                    ControlValveKpa = branch.RegulationLossKpa,
                    CheckValveKpa = branch.CheckValveLossKpa,
                    StaticElevationKpa = branch.StaticElevationKpa
                },
                SourceSpecificEnthalpyKjPerKg = thermodynamics.SourceSpecificEnthalpyKjPerKg,
                SuctionTemperatureKelvin =
                    thermodynamicsAvailable && supportedDomain
                        ? Thermodynamics.SeuIf97PrimitiveAdapter.
                              EvaluateTemperatureFromPressureEnthalpy(
                                  hydraulics.SuctionPressureKpaAbsolute,
                                  sourceEnthalpy!.Value +
                                  9.80665 * feedwater.Input.Source.HeightAbovePumpMetres / 1000)
                        : null,
                DischargeSpecificEnthalpyKjPerKg =
                    thermodynamics.CommonSpecificEnthalpyKjPerKg,
                DeliverySpecificEnthalpyKjPerKg =
                    thermodynamics.FeedwaterSpecificEnthalpyKjPerKg,
                HydraulicPowerKw = thermodynamics.HydraulicPowerKw,
                ShaftPowerKw = thermodynamics.ShaftPowerKw,
                SourceElevationPowerKw = hydraulics.TotalMassFlowKgPerSecond * 9.80665 *
                    feedwater.Input.Source.HeightAbovePumpMetres / 1000,
                WaterPowerKw = thermodynamics.WaterPowerKw,
                PumpDissipationPowerKw = thermodynamics.PumpDissipationPowerKw,
                ElectricalPowerKw = thermodynamics.ElectricalPowerKw,
                MotorLossPowerKw = thermodynamics.MotorLossPowerKw,
                ElevationPowerKw = thermodynamics.ElevationPowerKw,
                PumpEnergyResidualKw = hydraulics.TotalMassFlowKgPerSecond > 0
                    ? thermodynamics.ShaftPowerKw - thermodynamics.PumpDissipationPowerKw +
                      hydraulics.TotalMassFlowKgPerSecond * 9.80665 *
                      feedwater.Input.Source.HeightAbovePumpMetres / 1000 -
                      hydraulics.TotalMassFlowKgPerSecond *
                      (thermodynamics.CommonSpecificEnthalpyKjPerKg!.Value -
                       thermodynamics.SourceSpecificEnthalpyKjPerKg!.Value)
                    : null,
                CircuitEnergyResidualKw = thermodynamics.CircuitEnergyResidualKw,
                IsWithinDomain = supportedDomain &&
                    (feedwater.FeedwaterLimits & Feedwater.FeedwaterBranchLimit.InvalidLiquid) == 0,
                HasMaterialFlow = branch.MassFlowKgPerSecond > 0,
                ElectricalEnergyResidualKw = thermodynamics.ElectricalEnergyResidualKw,
                ShaftEnergyResidualKw = thermodynamics.ShaftEnergyResidualKw,
                MassResidualKgPerSecond = hydraulics.MassResidualKgPerSecond,
                Spray = new SprayHydraulicSnapshot
                {
                    RequestedOpeningFraction = supply.Source == AttemperatorWaterSupplySource.DrumSteamCondenser
                        ? 0
                        : result.SteamPath.SuperheaterTrain.Attemperator.RequestedOpening,
                    EffectiveOpeningFraction = hydraulics.Spray.EffectiveOpening,
                    AttemptedMassFlowKgPerSecond = supply.Source == AttemperatorWaterSupplySource.DrumSteamCondenser
                        ? 0
                        : result.SteamPath.SuperheaterTrain.Attemperator.AttemptedWaterMassFlowKgPerSecond,
                    MassFlowKgPerSecond = hydraulics.Spray.MassFlowKgPerSecond,
                    BackPressureKpaAbsolute = hydraulics.Spray.BackPressureKpaAbsolute,
                    LineLossKpa = hydraulics.Spray.LineLossKpa,
                    RegulationLossKpa = hydraulics.Spray.RegulationLossKpa,
                    NozzleLossKpa = hydraulics.Spray.NozzleLossKpa,
                    CheckValveLossKpa = hydraulics.Spray.CheckValveLossKpa,
                    StaticElevationKpa = hydraulics.Spray.StaticElevationKpa,
                    NozzleInletPressureKpaAbsolute = hydraulics.Spray.NozzleInletPressureKpaAbsolute,
                    NozzleInletTemperatureKelvin = thermodynamics.SprayNozzleInletTemperatureKelvin,
                    SpecificEnthalpyKjPerKg = thermodynamics.SpraySpecificEnthalpyKjPerKg,
                    HydraulicResidualKpa = hydraulics.Spray.HydraulicResidualKpa,
                    NozzlePressureSufficient = feedwater.NozzlePressureSufficient,
                    Limits = feedwater.SprayLimits.ToString()
                }
            }
        };
    }

    /// <summary>
    /// Merges the supply restrictions into one attemperator flag set. The condenser-sourced and
    /// direct paths are handled separately.
    /// </summary>
    private static AttemperatorWaterSupplyRestriction SupplyRestrictions(
        Attemperation.AttemperatorWaterSupplyResult supply)
    {
        var condensate = supply.Condensate;
        if (condensate is null)
        {
            // Without condensate, only nozzle pressure can restrict. Insufficient pressure counts
            // only while some opening is requested; a requested opening of 0 reports None.
            return supply.Attemperator.Supply.NozzlePressureSufficient ||
                   supply.Attemperator.RequestedOpening == 0
                ? AttemperatorWaterSupplyRestriction.None
                : AttemperatorWaterSupplyRestriction.NozzlePressure;
        }
        // The condensate flags are cast through int after clearing the bit of the constant 1024.
        // The cast keeps bit positions, so the remaining flags appear under the attemperator
        // enum's values with the same bits.
        var restrictions = (AttemperatorWaterSupplyRestriction)((int)condensate.Restrictions & ~1024);
        // Either an inlet or a nozzle inlet that is not liquid is reported as the single
        // CondensateNotLiquid flag.
        if ((condensate.Restrictions & (Attemperation.CondensateWaterSupplyRestriction.InletNotLiquid |
                                        Attemperation.CondensateWaterSupplyRestriction.NozzleInletNotLiquid)) != 0)
            restrictions |= AttemperatorWaterSupplyRestriction.CondensateNotLiquid;
        // A condenser without cooling approach adds NoCoolingApproach to the merged set.
        if ((condensate.Condenser.Restrictions &
             Attemperation.SweetwaterCondenserRestriction.NoCoolingApproach) != 0)
            restrictions |= AttemperatorWaterSupplyRestriction.NoCoolingApproach;

        return restrictions;
    }

    /// <summary>
    /// Builds the supply view. Direct supply fields come from the attemperator; condensate
    /// pressurization fields come from the optional condensate result, and accumulated energies and
    /// mass come from the caller's totals.
    /// </summary>
    private static AttemperatorWaterSupplySnapshot MapWaterSupply(
        Attemperation.AttemperatorWaterSupplyResult supply,
        CondensatePressurizationSnapshot totals)
    {
        var attemperator = supply.Attemperator;
        var condensate = supply.Condensate;
        // When pressurization is absent, flows and powers report zero while pressures,
        // temperatures, losses and residuals report null. IsAvailable shows which case applies.
        var pressurization = condensate?.Pressurization;
        // The pressurization is marked active, and carries the merged restrictions, only when the
        // spray is condenser-sourced; otherwise its restrictions are None.
        var suppliedByCondenser = supply.Source == AttemperatorWaterSupplySource.DrumSteamCondenser;
        return new AttemperatorWaterSupplySnapshot
        {
            Source = supply.Source,
            AdmittedMassFlowKgPerSecond = attemperator.AdmittedWaterMassFlowKgPerSecond,
            NozzleInletPressureKpaAbsolute = attemperator.Supply.NozzleInletPressureKpaAbsolute,
            NozzleInletTemperatureKelvin = supply.SprayNozzleTemperatureKelvin,
            SpecificEnthalpyKjPerKg = attemperator.Supply.SpecificEnthalpyKjPerKg,
            NozzlePressureSufficient = attemperator.Supply.NozzlePressureSufficient,
            Restrictions = SupplyRestrictions(supply),
            PurityBasis = supply.PurityBasis,
            ChemicalQualification = supply.ChemicalQualification,
            PressurizationBasis = supply.PressurizationBasis,
            Pressurization = new CondensatePressurizationSnapshot
            {
                IsActive = suppliedByCondenser,
                IsAvailable = pressurization.HasValue,
                MassFlowKgPerSecond = pressurization?.FlowKgPerSecond ?? 0,
                SuctionPressureKpaAbsolute = pressurization?.SuctionPressureKpaAbsolute,
                DischargePressureKpaAbsolute = pressurization?.DischargePressureKpaAbsolute,
                DifferentialPressureKpa = pressurization?.DifferentialPressureKpa,
                SuctionTemperatureKelvin = pressurization?.SuctionTemperatureKelvin,
                NozzleInletPressureKpaAbsolute = pressurization?.NozzleInletPressureKpaAbsolute,
                NozzleInletTemperatureKelvin = pressurization?.NozzleInletTemperatureKelvin,
                SpraySpecificEnthalpyKjPerKg = pressurization?.SpraySpecificEnthalpyKjPerKg,
                InletLossKpa = pressurization?.InletLossKpa,
                LineLossKpa = pressurization?.LineLossKpa,
                RegulationLossKpa = pressurization?.RegulationLossKpa,
                NozzleLossKpa = pressurization?.NozzleLossKpa,
                CheckValveLossKpa = pressurization?.CheckValveLossKpa,
                ElevationPressureKpa = pressurization?.ElevationPressureKpa,
                HydraulicResidualKpa = pressurization?.HydraulicResidualKpa,
                WaterEnergyResidualKw = pressurization?.WaterEnergyResidualKw,
                ElectricalResidualKw = pressurization?.ElectricalResidualKw,
                HydraulicPowerKw = pressurization?.HydraulicPowerKw ?? 0,
                WaterPowerKw = pressurization?.WaterPowerKw ?? 0,
                ElectricalPowerKw = pressurization?.ElectricalPowerKw ?? 0,
                MotorLossPowerKw = pressurization?.MotorLossPowerKw ?? 0,
                ElevationPowerKw = pressurization?.ElevationPowerKw ?? 0,
                SuppliedMassKg = totals.SuppliedMassKg,
                HydraulicEnergyKj = totals.HydraulicEnergyKj,
                WaterEnergyKj = totals.WaterEnergyKj,
                ElectricalEnergyKj = totals.ElectricalEnergyKj,
                MotorLossEnergyKj = totals.MotorLossEnergyKj,
                ElevationEnergyKj = totals.ElevationEnergyKj,
                Restrictions = suppliedByCondenser
                    ? SupplyRestrictions(supply)
                    : AttemperatorWaterSupplyRestriction.None
            }
        };
    }

    /// <summary>
    /// Reports the sweetwater condenser only when a condensate supply exists. Restrictions come
    /// from SupplyRestrictions, so they match the water supply view.
    /// </summary>
    public static SweetwaterCondenserSnapshot MapSweetwaterCondenser(ZonalPlantStepResult result)
    {
        var supply = result.SteamPath.SuperheaterTrain.WaterSupply;
        var condensate = supply.Condensate;
        // Without condensate the snapshot is the type's default value.
        if (condensate is null)
            return default;
        var condenser = condensate.Condenser;
        // The hot side is optional. When it is missing, its temperatures, enthalpies, pressure and
        // approach report null, and required conductance is null too.
        var hotSide = condenser.HotSide;
        // Extraction, condensate, heat and residual figures come from the condenser result.
        // Feedwater flow and post-economizer enthalpy come from the condenser input.
        return new SweetwaterCondenserSnapshot
        {
            IsActive = true, Restrictions = SupplyRestrictions(supply),
            DrumPressureKpaAbsolute = condenser.Input.DrumPressureKpaAbsolute,
            CondenserPressureKpaAbsolute = hotSide?.CondenserPressureKpaAbsolute,
            AvailableDrumSteamMassFlowKgPerSecond = condenser.Input.AvailableDrumSteamMassFlowKgPerSecond,
            ExtractedSteamMassFlowKgPerSecond = condenser.ExtractedSteamMassFlowKgPerSecond,
            CondensateMassFlowKgPerSecond = condenser.CondensateMassFlowKgPerSecond,
            ExtractedSteamSpecificEnthalpyKjPerKg = hotSide?.ExtractedSteamSpecificEnthalpyKjPerKg,
            HotInletTemperatureKelvin = hotSide?.HotInletTemperatureKelvin,
            HotInletVaporQuality = hotSide?.HotInletVaporQuality,
            CondensateSpecificEnthalpyKjPerKg = hotSide?.CondensateSpecificEnthalpyKjPerKg,
            CondensateTemperatureKelvin = hotSide?.CondensateTemperatureKelvin,
            FeedwaterInletTemperatureKelvin = hotSide?.FeedwaterInletTemperatureKelvin,
            FeedwaterOutletTemperatureKelvin = hotSide?.FeedwaterOutletTemperatureKelvin,
            MinimumApproachKelvin = hotSide?.MinimumApproachKelvin,
            FeedwaterMassFlowKgPerSecond = condenser.Input.FeedwaterMassFlowKgPerSecond,
            PostEconomizerFeedwaterSpecificEnthalpyKjPerKg =
                condenser.Input.PostEconomizerFeedwaterSpecificEnthalpyKjPerKg,
            PostCondenserFeedwaterSpecificEnthalpyKjPerKg =
                condenser.PostCondenserFeedwaterSpecificEnthalpyKjPerKg,
            HeatToFeedwaterKw = condenser.HeatTransferKw,
            AvailableConductanceKwPerKelvin = condenser.AvailableConductanceKwPerKelvin,
            RequiredConductanceKwPerKelvin = hotSide is null
                ? null
                : condenser.EffectiveConductanceKwPerKelvin,
            ColdSidePressureLossKpa = condenser.ColdSidePressureLossKpa,
            MassResidualKgPerSecond = condenser.MassResidualKgPerSecond,
            ColdSideEnergyResidualKw = condenser.ColdSideEnergyResidualKw,
            HotSideEnergyResidualKw = condenser.HotSideEnergyResidualKw,
            ExtractionEnergyResidualKw = condenser.ExtractionEnergyResidualKw
        };
    }
}
