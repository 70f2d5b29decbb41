/*
 * Checks an engine snapshot and its air/gas network for internal consistency and collects every
 * failure as an error value instead of throwing. ValidateEngineSnapshot starts from the zonal
 * plant's errors, adds checks on counters, revisions and subsystems, and then calls
 * ValidateAirGasIdentity to tie the network to the engine publication. ValidateAirGas checks the
 * network in stages: collection shape, fixed counts and unique ids come first and return early, so
 * that the later dictionary lookups by id cannot fail. After that it checks nodes, ports and
 * components, then plant-wide mass balances. All errors go into one shared builder, in the order
 * the checks run.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Lifecycle;
using Sollania.Contracts.Snapshots;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;

namespace Sollania.Engine.Validation;

public static partial class ZonalSnapshotValidator
{
    /// <summary>
    /// Used by RequireNear when the station pressure, converted to kPa, is compared with the flue
    /// gas measurement.
    /// </summary>
    private const double AbsoluteTolerance = 1e-9;
    /// <summary>
    /// Consistent scales this by max(1, |actual|, |expected|); near 101325 Pa the allowed gap is
    /// about 1.01e-3 Pa, while values below 1 get a flat 1e-8.
    /// </summary>
    private const double GasEndpointMappingTolerance = 1e-8;
    private const double FractionTolerance = 1e-12;

    /// <summary>
    /// Every message goes under AirGasNetwork with code ValueInconsistent through the local Add.
    /// Only structural failures stop the method early; value mismatches keep going, so one bad
    /// snapshot can produce many errors.
    /// </summary>
    private static void ValidateAirGas(
        AirGasNetworkSnapshot n,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        // A default ImmutableArray throws on Length or enumeration, so this guard must come before
        // any other use of the three collections.
        if (n.Nodes.IsDefault || n.Ports.IsDefault || n.Components.IsDefault)
        {
            Add("Uninitialized network collections.");
            return;
        }
        // Returning here avoids a flood of missing-port and unknown-node messages when the array
        // sizes are already wrong.
        if (n.Nodes.Length != AirGasNetworkTopology.NodeCount ||
            n.Components.Length != AirGasNetworkTopology.ComponentCount ||
            n.Ports.Length != 61)
        {
            Add("Incomplete fixed topology.");
            return;
        }
        // ToDictionary below throws on a repeated key, so duplicates must be rejected first; a
        // Distinct count below Length means at least one id repeats.
        if (n.Nodes.Select(x => x.Id).Distinct().Count() != n.Nodes.Length ||
            n.Ports.Select(x => x.Id).Distinct().Count() != n.Ports.Length ||
            n.Components.Select(x => x.Id).Distinct().Count() != n.Components.Length)
        {
            Add("Duplicate network identity.");
            return;
        }
        // This check does not return, so the value checks still run on a network that did not
        // converge.
        if (!n.Converged || n.NetworkIterations < 0 || n.CouplingIterations < 1 ||
            n.DataStatus != "AssumedUncalibrated" ||
            string.IsNullOrWhiteSpace(n.Provenance))
        {
            Add("Invalid convergence or provenance.");
        }

        RequireNonNegative(n.MaximumPressureResidualPa, "AirGasNetwork.MaximumPressureResidualPa", errors);
        // Residual limits for an accepted solution; the pressure bound sits just above 1e-5 Pa.
        if (n.MaximumPressureResidualPa > 1.01e-5d || n.TemperatureResidualKelvin > 1e-3 ||
            n.RelativeFlowResidual > 1e-6d)
        {
            Add("Accepted network exceeds solver tolerance.");
        }
        var nodes = n.Nodes.ToDictionary(x => x.Id);
        var ports = n.Ports.ToDictionary(x => x.Id);
        foreach (var node in n.Nodes)
        {
            RequirePositive(node.StaticPressurePaAbsolute, "AirGasNetwork." + node.Id, errors);
            RequirePositive(node.AtmosphericPressurePaAbsolute, "AirGasNetwork.Atmosphere", errors);
            // Gauge must equal absolute minus atmosphere; for example, 101000 absolute and 101325
            // atmospheric give -325 gauge.
            Consistent(node.StaticPressurePaGauge, node.StaticPressurePaAbsolute - node.AtmosphericPressurePaAbsolute, node.Id + ".Gauge");
        }
        foreach (var port in n.Ports)
        {
            if (!port.PressureAvailable) Add(port.Id + ": accepted pressure must be available.");
            // A port copies its node's pressures and elevation. ATM-SALIDA is the only port
            // allowed to name a node that is not in the list.
            if (nodes.TryGetValue(port.NodeId, out var node))
            {
                Consistent(port.StaticPressurePaAbsolute, node.StaticPressurePaAbsolute, port.Id + ".Absolute");
                Consistent(port.StaticPressurePaGauge, node.StaticPressurePaGauge, port.Id + ".Gauge");
                Consistent(port.ElevationMetres, node.ElevationMetres, port.Id + ".Elevation");
            }
            else if (port.Id != "ATM-SALIDA") Add(port.Id + ": unknown node.");
            RequirePositive(port.DensityKgPerCubicMetre, "AirGasNetwork.Density", errors);
            RequirePositive(port.DensityTemperatureKelvin, "AirGasNetwork.DensityTemperature", errors);
            // Total pressure must equal static plus dynamic, in both absolute and gauge form. Only
            // a StaticReference port may lack the total/dynamic pair.
            if (port.TotalPressurePaAbsolute is { } total &&
                port.DynamicPressurePa is { } dynamic)
            {
                RequireNonNegative(dynamic, "AirGasNetwork.Dynamic", errors);
                Consistent(total, port.StaticPressurePaAbsolute + dynamic, port.Id + ".TotalAbsolute");
                if (port.TotalPressurePaGauge is { } gaugeTotal)
                    Consistent(gaugeTotal, port.StaticPressurePaGauge + dynamic, port.Id + ".TotalGauge");
                else Add(port.Id + ": missing total gauge pressure.");
            }
            else if (port.Orientation != "StaticReference")
                Add(port.Id + ": missing total/dynamic pressure.");

            // Flow checks run only when both area and mass flow are present; mass flow must equal
            // volume flow times density.
            if (port.AreaSquareMetres is { } area && port.MassFlowKgPerSecond is { } mass)
            {
                RequirePositive(area, "AirGasNetwork.Area", errors);
                if (port.VolumeFlowCubicMetresPerSecond is { } volume)
                    Consistent(mass, volume * port.DensityKgPerCubicMetre, port.Id + ".MassVolume");
                else Add(port.Id + ": missing volume flow.");
                // q = m²/(2ρA²) is ½ρv² with v = m/(ρA); for example, m = 2, ρ = 1 and A = 1 give
                // q = 2 Pa. Ports on the Ambient node must show zero dynamic pressure.
                var q = port.NodeId == "Ambient" ? 0 :
                    mass * mass / (2 * port.DensityKgPerCubicMetre * area * area);
                // A missing dynamic pressure becomes -1, which cannot match q while density is
                // positive.
                Consistent(port.DynamicPressurePa ?? -1, q, port.Id + ".DynamicFromVelocity");
                // Temperature must be present exactly when mass flow is positive; zero and
                // negative flows both require it to be absent.
                if (mass > 0 != port.TemperatureKelvin.HasValue)
                    Add(port.Id + ": no-flow temperature must be unavailable.");
                if (port.TemperatureStatus != (mass > 0
                        ? "FlowingMaterial"
                        : "NoFlowDensityEstimate"))
                    Add(port.Id + ": temperature quality mismatch.");
            }
            // The alias is copied with the target's Id and AliasOfPortId. Record equality then
            // compares every other member, so an alias must repeat all of its target's values.
            if (port.AliasOfPortId is { } alias)
            {
                if (!ports.TryGetValue(alias, out var target)) Add(port.Id + ": missing alias target.");
                else
                {
                    var compared = port with { Id = target.Id, AliasOfPortId = target.AliasOfPortId };
                    if (compared != target) Add(port.Id + ": alias differs from its component face.");
                }
            }
        }
        // The expected topology depends on the heat recovery order, and every port it declares
        // must be present in the snapshot.
        var topology = new AirGasNetworkTopology(n.RecoveryOrder is HeatRecoverySeriesOrder.EconomizerThenAirPreheater);
        foreach (var p in topology.Ports) if (!ports.ContainsKey(p.Id)) Add("Missing declared port: " + p.Id);
        if (!ports.ContainsKey("ATM-SALIDA")) Add("Missing exterior atmosphere reference.");
        foreach (var c in n.Components)
        {
            var connection = topology.Connections.SingleOrDefault(x => x.Id.ToString() == c.Id);
            // A component is matched to its declared connection by the id's text. An unmatched id,
            // or an inlet or outlet port that does not exist, skips the rest of that component's
            // checks.
            if (connection.Id.ToString() != c.Id ||
                !ports.TryGetValue(c.InletPortId, out var inlet) ||
                !ports.TryGetValue(c.OutletPortId, out var outlet))
            {
                Add(c.Id + ": unknown component/port.");
                continue;
            }
            // The nodes of the inlet and outlet ports must be the nodes that the connection
            // declares.
            if (inlet.NodeId != connection.Inlet.ToString() ||
                outlet.NodeId != connection.Outlet.ToString())
                Add(c.Id + ": disconnected endpoint.");
            // Only these two ids are fans. Fans report outlet minus inlet and every other
            // component reports inlet minus outlet; for example, a fan with inlet 101000 and
            // outlet 102500 gives +1500.
            var fan = c.Id is "ForcedDraftFan" or "InducedDraftFan";
            if (c.IsFan != fan ||
                c.DifferentialConvention != (fan ? "OutletMinusInlet" : "InletMinusOutlet"))
                Add(c.Id + ": invalid sign convention.");
            var sign = fan ? -1.0 : 1.0;
            Consistent(c.StaticDifferentialPa, sign * (inlet.StaticPressurePaAbsolute - outlet.StaticPressurePaAbsolute), c.Id + ".StaticDifferential");
            // A missing total pressure becomes NaN, which Consistent always reports.
            Consistent(c.TotalDifferentialPa, sign * (inlet.TotalPressurePaAbsolute ?? double.NaN) - sign * (outlet.TotalPressurePaAbsolute ?? double.NaN), c.Id + ".TotalDifferential");
            // The component's flow must match the mass flow at both its inlet port and its outlet
            // port; a missing port flow becomes -1.
            Consistent(c.MassFlowKgPerSecond, inlet.MassFlowKgPerSecond ?? -1, c.Id + ".InletMass");
            Consistent(c.MassFlowKgPerSecond, outlet.MassFlowKgPerSecond ?? -1, c.Id + ".OutletMass");
            // A closed component needs zero flow and no residual; an open one must carry a
            // residual.
            if (c.IsClosed && (c.MassFlowKgPerSecond != 0 || c.PressureResidualPa is not null))
                Add(c.Id + ": a closed face has zero flow and no open-flow equation.");
            if (!c.IsClosed && c.PressureResidualPa is null)
                Add(c.Id + ": missing pressure residual.");
            // Electrical power must equal shaft power plus motor loss for every component,
            // including non-fans.
            Consistent(c.FanElectricalPowerKw, c.FanShaftPowerKw + c.FanMotorLossPowerKw, c.Id + ".FanEnergy");
        }
        // The intake splits into the two dampers, and each damper's flow passes unchanged to its
        // downstream component; for example, intake 10 = bagasse 7 + gas 3.
        Consistent(m("Intake"), m("BagasseDamper") + m("GasDamper"), "CollectorContinuity");
        Consistent(m("GrateAndBed"), m("BagasseDamper"), "BagasseContinuity");
        Consistent(m("GasBurnerHead"), m("GasDamper"), "GasContinuity");
        // The furnace residual must match Stack - Intake - transfer and must itself be near zero;
        // for example, Stack 12, Intake 10 and transfer 2 give 0.
        Consistent(n.ContinuityResidualKgPerSecond,
            m("Stack") - m("Intake") - n.FurnaceGasMassTransferKgPerSecond,
            "FurnaceContinuity");
        Consistent(n.ContinuityResidualKgPerSecond, 0, "ContinuityResidual");
        // Both heat exchangers must carry the full stack flow.
        foreach (var c in n.Components.Where(x => x.Id is "SuperheaterHeatExchanger" or "PreheaterHeatExchanger"))
            Consistent(c.MassFlowKgPerSecond, m("Stack"), c.Id + ".GasContinuity");
        if (!ports.ContainsKey(n.MeasurementPortId) || n.MeasurementPortId != "ST-TOP")
            Add("Measurement must identify ST-TOP.");

        void Add(string message) =>
            ZonalSnapshotValidator.Add(errors, ZonalSnapshotErrorCode.ValueInconsistent, "AirGasNetwork", message);
        // The negated comparison fails on NaN, so an endpoint mapped to NaN is reported, not
        // skipped. The tolerance is relative above a magnitude of 1.
        void Consistent(double actual, double expected, string name)
        {
            if (!(Math.Abs(actual - expected) <= GasEndpointMappingTolerance *
                    Math.Max(1.0, Math.Max(Math.Abs(actual), Math.Abs(expected)))))
                Add($"{name} is inconsistent: expected {expected:R}, actual {actual:R}.");
        }
        // Mass flow of the named component; a missing component gives NaN.
        double m(string id) => n.Components.FirstOrDefault(c => c.Id == id)?.MassFlowKgPerSecond ?? double.NaN;
    }

    /// <summary>
    /// The network must carry the engine's sequence, step, revisions and time. It is initial
    /// exactly at step 0 and retained for steps above 0 unless the engine is faulted. Its
    /// diagnostic is the fault detail, otherwise the flameout diagnostic while recovery is paused,
    /// otherwise empty.
    /// </summary>
    private static void ValidateAirGasIdentity(
        EngineSnapshot s,
        ImmutableArray<ZonalSnapshotValidationError>.Builder errors)
    {
        var network = s.ZonalPlant?.AirGasNetwork;
        if (network is null) { AddRequired(errors, "AirGasNetwork"); return; }
        if (network.SnapshotSequence != s.SnapshotSequence ||
            network.StepIndex != s.StepIndex ||
            network.ConfigurationRevision != s.ConfigurationRevision ||
            network.ActuatorRevision != s.ActuatorRevision ||
            network.SimulationTimeSeconds != s.SimulationTimeSeconds ||
            network.IsInitialState != (s.StepIndex == 0) ||
            network.IsRetained != (s.StepIndex > 0 &&
                s.Lifecycle != EngineLifecycleState.Faulted) ||
            network.LastAttemptDiagnostic !=
                (s.Fault?.Detail ??
                 (s.AlarmsAndInterlocks.AirGasRecoveryPaused
                     ? s.AlarmsAndInterlocks.FlameoutDiagnostic : "")))
            Add(errors, ZonalSnapshotErrorCode.IdentityInvalid, "AirGasNetwork",
                "Network and engine must identify the same accepted publication.");
        // An identity error does not stop the method, so default arrays still need this guard.
        if (network.Ports.IsDefault || network.Components.IsDefault) return;
        if (network.Ports.FirstOrDefault(p => p.Id == "ST-TOP") is { } station)
        {
            var measurement = s.ZonalPlant!.SteamPath.FlueGasMeasurement;
            // The station pressure is converted from Pa to kPa before the comparison; for example,
            // 101325 Pa becomes 101.325 kPa.
            RequireNear(station.StaticPressurePaAbsolute / 1000,
                measurement.ActualPressureKpaAbsolute,
                "FlueGasMeasurement.ActualPressureKpaAbsolute", errors, AbsoluteTolerance);
            // Material flow is available exactly when the wet gas flow is positive, and exactly
            // when a material temperature is present.
            if (measurement.MeasurementPortId != "ST-TOP" ||
                measurement.MaterialFlowAvailable !=
                measurement.WetGasMassFlowKgPerSecond > 0 ||
                measurement.MaterialFlowAvailable !=
                measurement.MaterialTemperatureKelvin.HasValue)
                Add(errors, ZonalSnapshotErrorCode.ValueInconsistent,
                    "FlueGasMeasurement",
                    "Measurement location or material availability mismatch.");
        }
        // The actuator saturation flag must be true exactly when at least one component reports
        // saturation.
        if (network.Components.Any(c => c.Saturated) !=
            s.Actuators.AirGasControlSaturated)
            Add(errors, ZonalSnapshotErrorCode.ValueInconsistent,
                "AirGasNetwork.Saturated", "Control saturation projection mismatch.");
    }

    /// <summary>
    /// Only a null snapshot throws; every other problem is returned in the error array.
    /// </summary>
    public static ImmutableArray<ZonalSnapshotValidationError>
        ValidateEngineSnapshot(EngineSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // Starts from the zonal plant's own errors, so the later FieldRequired gates can also see
        // errors raised there.
        var errors = Validate(snapshot.ZonalPlant).ToBuilder();
        RequireNonNegative(snapshot.SnapshotSequence, "SnapshotSequence", errors);
        RequireNonNegative(snapshot.StepIndex, "StepIndex", errors);
        if (!double.IsFinite(snapshot.SimulationTimeSeconds))
            Add(errors, ZonalSnapshotErrorCode.ValueNonFinite, "SimulationTimeSeconds",
                "Simulation time must be finite.");
        RequireNonNegative(snapshot.SimulationTimeSeconds, "SimulationTimeSeconds", errors);
        RequireNonNegative(snapshot.ConfigurationRevision, "ConfigurationRevision", errors);
        RequireNonNegative(snapshot.ActuatorRevision, "ActuatorRevision", errors);
        var tank = snapshot.FeedwaterTank;
        if (tank is not null)
            ValidateFeedwaterTank(tank, errors);
        ValidateFeedwaterSource(snapshot, errors);
        var pump = snapshot.FeedwaterPumping;
        // Pumping is validated only when a zonal plant exists to check it against.
        if (pump is not null && snapshot.ZonalPlant is { } plantWithPump)
        {
            ValidateFiniteTree(pump, "FeedwaterPumping", errors, 0);
            ValidateRequiredTree(pump, "FeedwaterPumping", errors, 0);
            // This gate scans the whole builder, so a FieldRequired error from any earlier section
            // also skips the detailed pumping checks.
            if (!errors.Any(error => error.Code == ZonalSnapshotErrorCode.FieldRequired))
                ValidateFeedwaterPumping(pump, plantWithPump, errors);
        }
        var attemperator = snapshot.Attemperator;
        if (attemperator is not null && snapshot.ZonalPlant is { } plant)
        {
            ValidateFiniteTree(attemperator, "Attemperator", errors, 0);
            ValidateRequiredTree(attemperator, "Attemperator", errors, 0);
            if (!errors.Any(error => error.Code == ZonalSnapshotErrorCode.FieldRequired))
                ValidateAttemperator(attemperator, snapshot.FeedwaterPumping, plant, errors);
        }
        // The cross-checks between the network, the attemperator control and the water supply run
        // last, after each section's own checks.
        ValidateAirGasIdentity(snapshot, errors);
        ValidateAttemperatorControl(snapshot, errors);
        ValidateWaterSupply(snapshot, errors);
        return errors.ToImmutable();
    }
}
