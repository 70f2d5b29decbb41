/*
 * Turns an accepted zonal air-gas result into an AirGasNetworkSnapshot, using the engine snapshot,
 * network parameters and control state. Map first projects every solved node. For each component
 * it then builds an inlet port and an outlet port and a component record with actuator, automatic,
 * saturation and fan-power fields. Next it appends alias ports, a static reference port and an
 * atmospheric boundary port, all copied from ports already built. Last, it copies run metadata and
 * residuals into the result.
 */
namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

using System.Collections.Immutable;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;

/// <summary>Side-effect-free accepted-result projection. It never recomputes losses.</summary>
internal static class AirGasSnapshotMapper
{
    /// <summary>
    /// Parameter arrays are indexed by the integer value of the node or component enum, so they
    /// must cover every id the result holds; the later Single lookups throw on a missing or
    /// duplicated id.
    /// </summary>
    internal static AirGasNetworkSnapshot Map(EngineSnapshot source, ZonalAirGasResult accepted, AirGasNetworkParameters parameters, AirGasControlState controls)
    {
        AirGasNetworkResult n = accepted.Network;
        EngineActuatorSnapshot act = source.Actuators;
        // Atmospheric pressure is stored as absolute minus gauge; for example, 101000 Pa absolute
        // and -325 Pa gauge give 101325 Pa.
        ImmutableArray<AirGasNodeSnapshot> nodes = n.Nodes.Select(node =>
            new AirGasNodeSnapshot(node.Id.ToString(), parameters.ElevationsMetres[(int)node.Id],
                node.AbsolutePressurePa, node.AbsolutePressurePa - node.GaugePressurePa, node.GaugePressurePa))
            .ToImmutableArray();
        var ports = new List<AirGasPortSnapshot>();
        var components = new List<AirGasComponentSnapshot>();

        // Builds one port from the captured node list, so it can only run after nodes is filled;
        // total pressure is the node's static pressure plus the dynamic pressure worked out here.
        AirGasPortSnapshot Port(bool inlet, AirGasComponentResult c, AirGasResistance resistance)
        {
            AirGasNodeSnapshot node = nodes.Single(x => x.Id == (inlet ? c.Inlet : c.Outlet).ToString());
            double rho = inlet ? c.InletDensityKgPerCubicMetre : c.OutletDensityKgPerCubicMetre;
            double area = inlet ? resistance.InletAreaSquareMetres : resistance.OutletAreaSquareMetres;
            double T = inlet ? c.InletTemperatureKelvin : c.OutletTemperatureKelvin;
            // Dynamic pressure is m²/(2ρA²); for example, 2 kg/s, 1.2 kg/m³ and 0.5 m² give 4/0.6
            // ≈ 6.67 Pa. A reservoir inlet is treated as stagnant and gets 0.
            double dyn = inlet && resistance.InletIsReservoir ? 0:
                c.MassFlowKgPerSecond * c.MassFlowKgPerSecond / (2.0 * rho * area * area);
            // Only strictly positive flow reports a temperature; zero or reverse flow gives a null
            // TemperatureKelvin and marks the density as an estimate, but still keeps the density
            // temperature.
            bool flow = c.MassFlowKgPerSecond > 0;
            return new AirGasPortSnapshot
            {
                Id = $"{c.Id}{(inlet ? ":IN" : ":OUT")}", NodeId = node.Id, ComponentId = c.Id.ToString(),
                AliasOfPortId = null, Orientation = inlet ? "Inlet" : "Outlet", PressureAvailable = true,
                ElevationMetres = node.ElevationMetres, AreaSquareMetres = area,
                StaticPressurePaAbsolute = node.StaticPressurePaAbsolute, StaticPressurePaGauge = node.StaticPressurePaGauge,
                DynamicPressurePa = dyn, TotalPressurePaAbsolute = node.StaticPressurePaAbsolute + dyn,
                TotalPressurePaGauge = node.StaticPressurePaGauge + dyn,
                MassFlowKgPerSecond = c.MassFlowKgPerSecond,
                VolumeFlowCubicMetresPerSecond = c.MassFlowKgPerSecond / rho,
                TemperatureKelvin = flow ? T : (double?)null, TemperatureStatus = flow ? "FlowingMaterial" : "NoFlowDensityEstimate",
                DensityTemperatureKelvin = T, DensityKgPerCubicMetre = rho
            };
        }
        foreach (var c in n.Components)
        {
            // Resistance data is looked up by the component's enum integer value, just as
            // elevations are looked up for nodes.
            AirGasResistance resistance = parameters.Resistances[(int)c.Id];
            AirGasPortSnapshot inP = Port(true, c, resistance), outP = Port(false, c, resistance);
            ports.Add(inP); ports.Add(outP);
            bool fan = c.Id is AirGasComponent.ForcedDraftFan or AirGasComponent.InducedDraftFan;
            // Fans follow the fan-speed automatic mode and every other component follows the
            // air-gas automatic mode.
            bool auto = fan ? source.ControlModes.FanSpeedAutomaticEnabled : source.ControlModes.AirGasAutomaticEnabled;
            // Components that are not fans get a default power record, so their fan power fields
            // hold default values.
            AirGasFanPower power = c.Id == AirGasComponent.ForcedDraftFan ? accepted.ForcedFan:
                c.Id == AirGasComponent.InducedDraftFan ? accepted.InducedFan : new AirGasFanPower();
            // The residual is signed so that a positive value asks the actuator to rise, which is
            // how the saturation test reads it. The threshold is a deadband: 1 Pa for the fans and
            // 0.01 for the dampers. Other components get null command and position, which makes
            // Automatic and Saturated false and ActuatorUnit null.
            var (cmd, eff, residual, maxPosition, threshold) = c.Id switch
            {
                AirGasComponent.ForcedDraftFan => ((double?)act.ForcedDraftSpeedCommand, (double?)act.ForcedDraftSpeedEffective,
                    act.CollectorPressureTargetPaGauge - act.CollectorPressurePaGauge, source.OperatingLimits.MaximumForcedDraftSpeedRatio, 1d),
                AirGasComponent.InducedDraftFan => ((double?)act.InducedDraftSpeedCommand, (double?)act.InducedDraftSpeedEffective,
                    act.FurnacePressurePaGauge - act.FurnacePressureTargetPaGauge, source.OperatingLimits.MaximumInducedDraftSpeedRatio, 1d),
                AirGasComponent.BagasseDamper => ((double?)act.BagasseAirDamperCommand, (double?)act.BagasseAirDamperEffective,
                    act.BaseAirFlowDemandKgPerSecond - act.BaseAirFlowEffective, 1d, .01),
                AirGasComponent.GasDamper => ((double?)act.GasAirDamperCommand, (double?)act.GasAirDamperEffective,
                    act.AssistAirFlowDemandKgPerSecond - act.AssistAirFlowEffective, 1d, .01),
                _ => ((double?)null, (double?)null, 0d, 0d, 0d)
            };
            // Only the two fans can have an active curve floor; for any other component this is
            // false.
            bool floorActive = c.Id == AirGasComponent.ForcedDraftFan
                ? controls.Forced.CurveFloorActive
                : c.Id == AirGasComponent.InducedDraftFan && controls.Induced.CurveFloorActive;
            // A standby floor counts as saturation only while the residual asks to go lower by
            // more than the threshold; a pressure ceiling or an admission limit counts on its own.
            bool saturated = c.Id switch
            {
                AirGasComponent.ForcedDraftFan => controls.Forced.PressureCeilingActive ||
                    (controls.Forced.StandbyFloorActive && residual < -threshold),
                AirGasComponent.InducedDraftFan => controls.Induced.PressureCeilingActive ||
                    (controls.Induced.StandbyFloorActive && residual < -threshold),
                AirGasComponent.BagasseDamper => controls.Bagasse.AdmissionLimited,
                AirGasComponent.GasDamper => controls.Gas.AdmissionLimited,
                _ => false
            };
            // Saturated also catches an actuator pinned at either end that is still being pushed
            // past it. For example, a damper at 1.0 with a maximum of 1 and a residual of 0.05 is
            // saturated, but with a residual of 0.005 it is not.
            components.Add(new AirGasComponentSnapshot
            {
                Id = c.Id.ToString(), InletPortId = inP.Id, OutletPortId = outP.Id,
                IsFan = fan, IsClosed = c.IsClosed, DifferentialConvention = fan ? "OutletMinusInlet" : "InletMinusOutlet",
                StaticDifferentialPa = (fan ? -1:1) * c.StaticPressureDifferencePa,
                TotalDifferentialPa = (fan ? -1:1) * (inP.TotalPressurePaAbsolute!.Value - outP.TotalPressurePaAbsolute!.Value),
                SignedDissipativeLossPa = c.SignedLossPa, FanTotalRisePa = c.FanTotalRisePa,
                PressureResidualPa = c.IsClosed ? null : c.PressureResidualPa,
                MassFlowKgPerSecond = c.MassFlowKgPerSecond, Command = cmd, EffectivePosition = eff,
                ActuatorUnit = eff.HasValue ? (fan ? "N/Nref" : "fraction") : null,
                Automatic = eff.HasValue && auto,
                Saturated = eff.HasValue && auto && (floorActive || saturated || (eff <= 0 && residual < -threshold) ||
                    (eff >= maxPosition && residual > threshold)),
                FanShaftPowerKw = power.ShaftPowerKw, FanElectricalPowerKw = power.ElectricalPowerKw,
                FanMotorLossPowerKw = power.MotorLossPowerKw
            });
        }
        // Maps external port names onto component port ids; several names may point to the same
        // port, as APH-A-OUT and AC-03 do.
        var aliases = new Dictionary<string, string>
        {
            ["ATM-REF"] = "Intake:IN", ["AC-01"] = $"{AirGasComponent.ForcedDraftFan}:IN",
            ["AC-02"] = $"{AirGasComponent.ForcedDraftFan}:OUT", ["APH-A-IN"] = $"{AirGasComponent.AirPreheaterAir}:IN",
            ["APH-A-OUT"] = $"{AirGasComponent.AirPreheaterAir}:OUT", ["AC-03"] = $"{AirGasComponent.AirPreheaterAir}:OUT",
            ["AB-01"] = $"{AirGasComponent.GrateAndBed}:IN", ["AG-01"] = $"{AirGasComponent.GasBurnerHead}:IN", ["H-B"] = $"{AirGasComponent.GrateAndBed}:OUT",
            ["H-G"] = $"{AirGasComponent.GasBurnerHead}:OUT", ["H-OUT"] = $"{AirGasComponent.FinalSuperheater}:IN",
            ["ID-IN"] = $"{AirGasComponent.InducedDraftFan}:IN", ["ID-OUT"] = $"{AirGasComponent.InducedDraftFan}:OUT",
            ["ST-BASE"] = $"{AirGasComponent.Stack}:IN", ["ST-TOP"] = $"{AirGasComponent.Stack}:OUT"
        };
        // Gas-side heat-exchanger names expand into -IN and -OUT aliases of the matching component
        // ports.
        foreach (var (gas, air) in new[] { ("SH-F", "FinalSuperheater"), ("SH-P", "PrimarySuperheater"),
            ("EV2", "Evaporator"), ("ECO-G", "Economizer"), ("APH-G", "AirPreheaterGas") })
        { aliases[$"{gas}-IN"] = $"{air}:IN"; aliases[$"{gas}-OUT"] = $"{air}:OUT"; }
        // Each alias copies its target port under the new id and records the target in
        // AliasOfPortId. Targets are real ports, so the order in which aliases are added does not
        // matter.
        foreach (var pair in aliases)
            ports.Add(ports.Single(p => p.Id == pair.Value) with { Id = pair.Key, AliasOfPortId = pair.Value });
        // The static reference keeps the final superheater inlet's node pressures but clears every
        // flow, area and total-pressure field.
        AirGasPortSnapshot hRef = ports.Single(p => p.Id == "FinalSuperheater:IN") with
        { Id = "H-REF", ComponentId = null, AliasOfPortId = null, Orientation = "StaticReference",
          AreaSquareMetres = null, DynamicPressurePa = null, TotalPressurePaAbsolute = null,
          TotalPressurePaGauge = null, MassFlowKgPerSecond = null, VolumeFlowCubicMetresPerSecond = null };
        ports.Add(hRef);
        // The stack-top atmospheric pressure comes from the node projection above.
        double patm = nodes.Single(n => n.Id == "StackTop").AtmosphericPressurePaAbsolute;
        AirGasThermalState ambient = accepted.ThermalBoundary.Ambient;
        // The boundary port starts from the ATM-REF alias, so it must come after the alias loop.
        // It overrides pressures with ambient values and its elevation with slot 16 of the
        // parameter array. Density follows the ideal-gas law p/(RT); for example,
        // 101325/(287·293.15) ≈ 1.204 kg/m³.
        ports.Add(ports.Single(p => p.Id == "ATM-REF") with
        {
            Id = "ATM-SALIDA", NodeId = "AtmosphereAtStackTop", ComponentId = null, AliasOfPortId = null,
            Orientation = "AtmosphericBoundary", ElevationMetres = parameters.ElevationsMetres[16],
            StaticPressurePaAbsolute = patm, StaticPressurePaGauge = 0, AreaSquareMetres = null,
            DynamicPressurePa = 0, TotalPressurePaAbsolute = patm, TotalPressurePaGauge = 0,
            MassFlowKgPerSecond = null, VolumeFlowCubicMetresPerSecond = null,
            TemperatureKelvin = ambient.TemperatureKelvin, TemperatureStatus = "AmbientBoundary",
            DensityTemperatureKelvin = ambient.TemperatureKelvin,
            DensityKgPerCubicMetre = patm / (ambient.GasConstantJPerKgKelvin * ambient.TemperatureKelvin)
        });
        // Fuel converted to gas is counted as inflow in the continuity residual below, which is
        // zero when exhaust flow equals bagasse air, gas air and this transfer combined.
        double caseGas = accepted.AirFedCombustion.NetFuelToGasMassFlowKgPerSecond;
        // A snapshot is retained only past step 0 and outside the Faulted state. The diagnostic
        // prefers the fault detail, then the flameout text while recovery is paused, and otherwise
        // an empty string.
        return new AirGasNetworkSnapshot
        {
            SnapshotSequence = source.SnapshotSequence, StepIndex = source.StepIndex,
            ConfigurationRevision = source.ConfigurationRevision, ActuatorRevision = source.ActuatorRevision,
            SimulationTimeSeconds = source.SimulationTimeSeconds,
            IsRetained = source.StepIndex > 0 && source.Lifecycle != Sollania.Contracts.Lifecycle.EngineLifecycleState.Faulted,
            IsInitialState = source.StepIndex == 0,
            LastAttemptDiagnostic = source.Fault?.Detail ?? (source.AlarmsAndInterlocks.AirGasRecoveryPaused
                ? source.AlarmsAndInterlocks.FlameoutDiagnostic : ""),
            Provenance = n.Provenance, DataStatus = "AssumedUncalibrated", Converged = n.IsUsable,
            NetworkIterations = n.Iterations, CouplingIterations = accepted.OuterIterations,
            MaximumPressureResidualPa = n.MaximumPressureResidualPa,
            TemperatureResidualKelvin = accepted.TemperatureResidualKelvin, RelativeFlowResidual = accepted.RelativeFlowResidual,
            PreheaterEnergyResidualKw = accepted.PreheaterEnergyResidualKw,
            FurnaceGasMassTransferKgPerSecond = caseGas,
            ContinuityResidualKgPerSecond = n.ExhaustMassFlowKgPerSecond - n.Flow.BagasseKgPerSecond - n.Flow.GasKgPerSecond - caseGas,
            MeasurementPortId = "ST-TOP",
            RecoveryOrder = parameters.Topology.EconomizerFirst ? HeatRecoverySeriesOrder.EconomizerThenAirPreheater
                : HeatRecoverySeriesOrder.AirPreheaterThenEconomizer,
            Nodes = nodes, Ports = ports.ToImmutableArray(), Components = components.ToImmutableArray()
        };
    }
}
