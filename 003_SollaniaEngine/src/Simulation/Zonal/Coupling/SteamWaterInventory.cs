/*
 * Advances one drum's saturated water/steam inventory by one fixed macro-step, keeping mass,
 * internal energy and drum volume consistent. Advance runs Evaluate and then Commit. Evaluate
 * checks the boundary and predictor flows against the mass the drum can release, integrates mass
 * and enthalpy fluxes, and then searches saturation pressure for the state whose volume fits the
 * drum and whose internal energy matches the target after drum-metal heat exchange. The search
 * first tries a local bracket around the previous pressure and otherwise bisects over the whole
 * admissible pressure range. Nothing changes until Commit checks that the result was computed from
 * the current state and drum-metal node.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Separation;
using Sollania.Engine.Simulation.Zonal.State;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>
/// Evolves the saturated liquid-vapor inventory of a drum-boiler steam/water
/// balance across an approved fixed global timestep.
/// </summary>
/// <remarks>
/// <para>
/// The configured drum contains both saturated liquid and saturated vapor over
/// the whole modelled pressure range. Water mass and drum volume therefore
/// determine the saturated pressure through the mixture specific volume.
/// A configured positive pressure startup floor, never below atmospheric
/// pressure, bounds the observable drum pressure from below, while the IF97
/// minimum equilibrium pressure remains the lower end of the saturation search.
/// A supplied mass is accepted at a pressure only if its quality lies between
/// zero and one within the quality tolerance.
/// </para>
/// <para>
/// Plant feedwater must be liquid at the observable drum pressure; feedwater
/// above saturation at that pressure is rejected. The step adds feedwater and
/// separated liquid return, removes blowdown and released steam, conserves the
/// total single-fluid internal energy
/// snapshot <c>m * u = (1-x) * m * uf + x * m * ug</c>, and resolves the
/// implicit pressure from the algebraic identity <c>V = m * v = m *
/// ((1-x) * vf + x * vg)</c>. The configured
/// liquid floor remains a hard lower bound required before an
/// accepted step is
/// committed.
/// </para>
/// <para>
/// If the integrated energy of those IF97 states lies between the adjacent valid
/// pressure solutions, the pressure/energy root is solved explicitly.  Otherwise
/// the root is searched over the admissible liquid-plus-vapor pressure interval.
/// </para>
/// <para>
/// Candidates are accepted only within <c>1e-9</c> of quality and when the
/// internal energy closes within one part per <c>1e8</c>, with a 10 J absolute
/// floor. Outside the admissible envelope the step fails without committing.
/// </para>
/// </remarks>
public sealed class SteamWaterInventory
{
    // Physical absolute-pressure floor for the adopted IF97 saturation inverse.
    private const double MinimumEquilibriumPressureKpaAbsolute = 0.611657;

    // Upper pressure bound of the saturation search.
    private const double MaximumSaturationModelPressureKpaAbsolute = 22000.0;

    /// <summary>
    /// Fixed macro-step length; every flow in kg/s or kW is multiplied by it to give the kg and kJ
    /// moved in one step.
    /// </summary>
    private readonly double _stepSeconds;
    /// <summary>
    /// Rigid drum volume; with total mass it fixes the mixture specific volume and so the vapor
    /// quality at any trial pressure.
    /// </summary>
    private readonly double _drumVolumeCubicMetres;
    /// <summary>
    /// Larger of the configured initial pressure and atmospheric pressure; observable pressure is
    /// never reported below it, and header steam is only delivered once the saturation pressure
    /// reaches it.
    /// </summary>
    private readonly double _startupPressureFloorKpaAbsolute;
    /// <summary>
    /// Configured maximum pressure, exposed as a property; the saturation search uses its own fixed
    /// upper bound rather than this value.
    /// </summary>
    private readonly double _referenceMaximumPressureKpaAbsolute;
    /// <summary>
    /// Liquid mass that must stay in the drum; it caps outflows and rejects resolved states with
    /// less liquid than this.
    /// </summary>
    private readonly double _minimumWaterInventoryKg;
    private readonly double _minimumBalanceReferencePowerKw;
    private readonly double _ambientTemperatureKelvin;
    private readonly DrumMetalCouplingKernel _drumMetalKernel;

    /// <summary>
    /// Last committed inventory; Evaluate reads it and Commit replaces it, and its identity is what
    /// marks a result as current.
    /// </summary>
    private SteamWaterInventoryState _state;
    /// <summary>
    /// Last committed drum-metal node; each coupled candidate evaluates the metal kernel from this
    /// node, and commit checks it by identity.
    /// </summary>
    private ThermalNodeState _drumMetalNode;

    /// <summary>
    /// Validates the configuration, derives the startup pressure floor, then builds the initial
    /// inventory and drum-metal node at ambient temperature.
    /// </summary>
    public SteamWaterInventory(ZonalPlantConfiguration configuration)
    {
        // The nested configuration sections are dereferenced below, so null sections fail here
        // with their own argument errors.
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(configuration.SteamWaterSystem);
        ArgumentNullException.ThrowIfNull(configuration.Numerics);
        ArgumentNullException.ThrowIfNull(configuration.Environment);

        // Fail fast on invalid or out-of-range inputs.

        var water = configuration.SteamWaterSystem;
        // Each check throws ArgumentOutOfRangeException naming the offending configuration
        // property, before any field is assigned.
        RequirePositiveFinite(
            water.InitialWaterMassKg,
            nameof(ZonalSteamWaterSystemConfiguration.InitialWaterMassKg));
        RequirePositiveFinite(
            water.InitialPressureKpaAbsolute,
            nameof(ZonalSteamWaterSystemConfiguration.InitialPressureKpaAbsolute));
        RequirePositiveFinite(
            water.DrumVolumeCubicMetres,
            nameof(ZonalSteamWaterSystemConfiguration.DrumVolumeCubicMetres));
        RequirePositiveFinite(
            water.MaximumPressureKpaAbsolute,
            nameof(ZonalSteamWaterSystemConfiguration.MaximumPressureKpaAbsolute));
        // Zero minimum water inventory is allowed; every other numeric input must be strictly
        // positive.
        RequireNonNegativeFinite(
            water.MinimumWaterInventoryKg,
            nameof(ZonalSteamWaterSystemConfiguration.MinimumWaterInventoryKg));
        RequirePositiveFinite(
            configuration.Numerics.MacroStepSeconds,
            nameof(ZonalNumericsConfiguration.MacroStepSeconds));
        RequirePositiveFinite(
            configuration.Numerics.MinimumBalanceReferencePowerKw,
            nameof(ZonalNumericsConfiguration.MinimumBalanceReferencePowerKw));
        RequirePositiveFinite(
            configuration.Environment.AmbientTemperatureKelvin,
            nameof(ZonalEnvironmentConfiguration.AmbientTemperatureKelvin));
        RequirePositiveFinite(
            configuration.Environment.AtmosphericPressureKpaAbsolute,
            nameof(ZonalEnvironmentConfiguration.AtmosphericPressureKpaAbsolute));
        // Example: initial 150 kPa and atmospheric 101.325 kPa give a 150 kPa floor; initial 80
        // kPa gives a 101.325 kPa floor.
        double startupPressureFloor =
            Math.Max(
                water.InitialPressureKpaAbsolute,
                configuration.Environment.AtmosphericPressureKpaAbsolute);

        // Requires a pressure range strictly above the floor; equal values are rejected.
        if (water.MaximumPressureKpaAbsolute <= startupPressureFloor)
        {
            throw new ArgumentException(
                "Maximum pressure must be above the startup pressure floor.",
                nameof(configuration));
        }

        // Requires the initial mass to exceed the liquid floor, so the starting inventory has mass
        // above that floor.
        if (water.MinimumWaterInventoryKg >= water.InitialWaterMassKg)
        {
            throw new ArgumentException(
                "Minimum water inventory must be below initial liquid mass.",
                nameof(configuration));
        }

        _stepSeconds = configuration.Numerics.MacroStepSeconds;
        _drumVolumeCubicMetres = water.DrumVolumeCubicMetres;
        _startupPressureFloorKpaAbsolute = startupPressureFloor;
        _referenceMaximumPressureKpaAbsolute = water.MaximumPressureKpaAbsolute;
        _minimumWaterInventoryKg = water.MinimumWaterInventoryKg;
        _minimumBalanceReferencePowerKw = configuration.Numerics.MinimumBalanceReferencePowerKw;
        _ambientTemperatureKelvin = configuration.Environment.AmbientTemperatureKelvin;
        // The metal kernel gets the steam/water section and the balance tolerances; it is
        // evaluated once per trial candidate during the equilibrium search.
        _drumMetalKernel = new DrumMetalCouplingKernel(
            water,
            configuration.Numerics.UnitBalanceAbsoluteToleranceKw,
            configuration.Numerics.MinimumBalanceReferencePowerKw);
        // Builds the starting inventory from saturation at ambient temperature; throws if the mass
        // and volume cannot form a liquid-vapor mixture there.
        _state = CreateInitialState(
            water.InitialWaterMassKg,
            configuration.Environment.AmbientTemperatureKelvin);
        // The metal starts at ambient temperature, the same temperature used for the initial
        // water.
        _drumMetalNode = _drumMetalKernel.CreateInitialState(
            configuration.Environment.AmbientTemperatureKelvin);
    }

    /// <summary>
    /// State and DrumMetalNode always return the last committed values, never an evaluated but
    /// uncommitted candidate.
    /// </summary>
    public SteamWaterInventoryState State => _state;
    public ThermalNodeState DrumMetalNode => _drumMetalNode;
    public double StepSeconds => _stepSeconds;
    public double MinimumWaterInventoryKg => _minimumWaterInventoryKg;
    public double MaximumPressureKpaAbsolute => _referenceMaximumPressureKpaAbsolute;
    public double StartupPressureFloorKpaAbsolute => _startupPressureFloorKpaAbsolute;

    /// <summary>
    /// Gets the maximum total returned-header flow that keeps the minimum
    /// liquid inventory and the saturated vapor filling the remaining drum
    /// space over one configured fixed macro-step.
    /// </summary>
    /// <remarks>
    /// The requested blowdown is deducted from that flow. The
    /// remainder is the maximum steam-valve/header demand. This helper does not
    /// advance the state.
    /// </remarks>
    public double GetMaximumHeaderSteamFlowKgPerSecond(SteamWaterInventoryBoundary boundary)
    {
        // The method reads the committed state only and mutates nothing, so it can be called
        // repeatedly while flows are negotiated.
        ArgumentNullException.ThrowIfNull(boundary);

        // Below the startup floor (minus a small pressure tolerance) the drum reports zero header
        // capacity, whatever the flows.
        if (!CanDeliverHeaderSteam(_state))
        {
            return 0.0;
        }

        // Saturation is taken at the water vapor pressure, not at the observable pressure, which
        // the floor may lift above it.
        var drumSaturation =
            SaturatedWaterProperties.AtPressure(_state.WaterVaporPressureKpaAbsolute);
        // Volume that the required minimum liquid occupies at the current saturated liquid
        // specific volume.
        double retainedLiquidVolumeCubicMetres =
            _minimumWaterInventoryKg * drumSaturation.LiquidSpecificVolumeCubicMetresPerKg;

        // Zero or negative usable gas capacity means the supplied minimum
        // liquid inventory cannot fit in the configured drum volume.
        if (retainedLiquidVolumeCubicMetres >= _drumVolumeCubicMetres)
        {
            throw new SteamWaterInventoryIntegrationException(
                "Minimum liquid inventory does not leave a vapor space in the configured drum.",
                _state);
        }

        // The remaining volume is what vapor fills at the end of a step.
        double gasCapacityCubicMetres =
            _drumVolumeCubicMetres - retainedLiquidVolumeCubicMetres;
        // Vapor mass that fills that space at current saturation; it must stay in the drum along
        // with the liquid floor.
        double vaporMassAtStartupFloorKg =
            gasCapacityCubicMetres / drumSaturation.VaporSpecificVolumeCubicMetresPerKg;
        // Mass above the retained liquid and vapor, spread over one step, plus feedwater arriving
        // in the step. Example: 1000 kg total, 200 kg floor, 50 kg vapor, 10 s step and 2 kg/s
        // feedwater give (1000-200-50)/10 + 2 = 77 kg/s. Negative results become zero.
        double maximumHeaderSteamFlowKgPerSecond = Math.Max(
            0.0,
            (_state.TotalMassKg
                        - _minimumWaterInventoryKg
                        - vaporMassAtStartupFloorKg)
                    / _stepSeconds
                + boundary.FeedwaterMassFlowKgPerSecond);
        // Blowdown is taken first, up to the whole capacity; with 5 kg/s requested and 77 kg/s
        // capacity, 72 kg/s remains for the header.
        double requestedNonHeaderRemovalFlowKgPerSecond = Math.Min(
            boundary.RequestedBlowdownMassFlowKgPerSecond,
            maximumHeaderSteamFlowKgPerSecond);
        double maximumAdmittedHeaderSteamFlowKgPerSecond = Math.Max(
            0.0,
            maximumHeaderSteamFlowKgPerSecond
                - requestedNonHeaderRemovalFlowKgPerSecond);

        return maximumAdmittedHeaderSteamFlowKgPerSecond;
    }

    /// <summary>
    /// Advances the inventory using explicit macro-step feedwater and safety
    /// boundary flows, plus the predictor-corrector result returned to it.
    /// </summary>
    public SteamWaterInventoryResult Advance(
        SteamWaterPredictorCorrectorResult coupling,
        SteamWaterInventoryBoundary boundary)
    {
        // Evaluate and Commit run back to back against the same state, so the result can never be
        // stale here.
        var result = Evaluate(coupling, boundary);
        Commit(result);
        return result;
    }

    /// <summary>
    /// Resolves the candidate inventory without committing its state.
    /// </summary>
    /// <remarks>
    /// This path performs no state mutation: a rejected attempt can
    /// return a result to plant-level orchestration without modifying this
    /// instance.
    /// </remarks>
    public SteamWaterInventoryResult Evaluate(
        SteamWaterPredictorCorrectorResult coupling,
        SteamWaterInventoryBoundary boundary)
    {
        // Evaluate only reads _state and _drumMetalNode; all outputs go into the returned result.
        ArgumentNullException.ThrowIfNull(coupling);
        ArgumentNullException.ThrowIfNull(boundary);

        // Fail fast on inconsistent inputs; no assumptions are injected.

        if (coupling.RequestedHeaderSteamFlowKgPerSecond
            > boundary.RequestedHeaderSteamFlowKgPerSecond
                + FlowTolerance(boundary.RequestedHeaderSteamFlowKgPerSecond))
        {
            throw new ArgumentException(
                "Predictor header demand cannot exceed the inventory boundary demand.",
                nameof(coupling));
        }

        // Captured once so the whole evaluation and its error reports refer to the same starting
        // state.
        var stateBefore = _state;
        // Includes the requested blowdown deduction, so the capacity check below compares steam
        // against what is left after blowdown.
        double maximumHeaderSteamFlowKgPerSecond =
            GetMaximumHeaderSteamFlowKgPerSecond(boundary);
        SteamSeparationResult separation = coupling.Separation;
        double wetSteamFlowKgPerSecond = separation.Input.WetSteamIn.MassFlowKgPerSecond;
        double separatedLiquidReturnFlowKgPerSecond =
            separation.SeparatedLiquidReturnMassFlowKgPerSecond;
        double returnedLiquidEnthalpyFlowKw =
            separation.ReturnedLiquidEnthalpyFlowKw;
        // Require the solved header demand including safety and dry branches to fit
        // the inventory capacity.
        double inventoryDeliveredSteamFlowKgPerSecond =
            wetSteamFlowKgPerSecond
                    - separatedLiquidReturnFlowKgPerSecond
                + boundary.SafetySteamMassFlowKgPerSecond
                + boundary.DrySteamExtractionMassFlowKgPerSecond;
        // The steam leaving the inventory (wet steam in minus returned liquid, plus safety and dry
        // branches) must fit the capacity within a flow tolerance, or the step fails without any
        // change.
        if (inventoryDeliveredSteamFlowKgPerSecond
            > maximumHeaderSteamFlowKgPerSecond
                + FlowTolerance(maximumHeaderSteamFlowKgPerSecond))
        {
            throw new SteamWaterInventoryIntegrationException(
                "The converged steam flow exceeds the inventory delivery capacity; the predictor must be rerun with the inventory limit.",
                stateBefore);
        }

        // Drum liquid properties come from water saturation, then get lifted to compressed liquid
        // if the observable pressure sits above that saturation.
        var stateBeforeSaturation =
            SaturatedWaterProperties.AtPressure(stateBefore.WaterVaporPressureKpaAbsolute);
        // When the observable pressure is above the saturation pressure of the drum
        // water, use compressed liquid properties at that observable pressure and at
        // the drum's saturation temperature.
        var drumLiquid =
            GetLiquidProperties(stateBeforeSaturation, stateBefore.PressureKpaAbsolute);
        // Feedwater above observable drum saturation would require phase-separate modelling.
        if (boundary.FeedwaterMassFlowKgPerSecond > 0.0
            && boundary.FeedwaterTemperatureKelvin
                > SaturatedWaterProperties
                    .AtPressure(stateBefore.PressureKpaAbsolute)
                    .TemperatureKelvin
                + QualityTolerance)
        {
            throw new ArgumentOutOfRangeException(
                nameof(boundary),
                "Feedwater temperature cannot exceed saturation at the observable drum pressure.");
        }

        // Feedwater enthalpy may not exceed saturated liquid enthalpy at the observable pressure
        // plus a small allowance; with zero feedwater flow both feedwater checks are skipped.
        double feedwaterEnthalpyKjPerKg = boundary.FeedwaterSpecificEnthalpyKjPerKg;
        if (boundary.FeedwaterMassFlowKgPerSecond > 0.0
            && feedwaterEnthalpyKjPerKg
                > SaturatedWaterProperties
                        .AtPressure(stateBefore.PressureKpaAbsolute)
                        .LiquidSpecificEnthalpyKjPerKg
                    + EnergyRelativeTolerance)
        {
            throw new ArgumentOutOfRangeException(
                nameof(boundary),
                "Feedwater enthalpy must remain liquid at drum pressure.");
        }

        // Repeats the capacity derivation from GetMaximumHeaderSteamFlowKgPerSecond, here without
        // deducting blowdown, to get the room left for blowdown.
        var drumSaturation =
            SaturatedWaterProperties.AtPressure(stateBefore.WaterVaporPressureKpaAbsolute);
        double retainedLiquidVolumeCubicMetres =
            _minimumWaterInventoryKg * drumSaturation.LiquidSpecificVolumeCubicMetresPerKg;
        double gasCapacityCubicMetres =
            _drumVolumeCubicMetres - retainedLiquidVolumeCubicMetres;
        double vaporMassAtStartupFloorKg =
            gasCapacityCubicMetres / drumSaturation.VaporSpecificVolumeCubicMetresPerKg;
        // Mass-limited removal capacity for the step before any blowdown, using the same formula
        // as the header limit.
        double massLimitedHeaderSteamFlowKgPerSecond = Math.Max(
            0.0,
            (stateBefore.TotalMassKg
                        - _minimumWaterInventoryKg
                        - vaporMassAtStartupFloorKg)
                    / _stepSeconds
                + boundary.FeedwaterMassFlowKgPerSecond);
        // Blowdown may only use what remains after the delivered steam; for example 77 kg/s
        // capacity and 70 kg/s steam leave 7 kg/s.
        double maximumInventoryRemovalFlowKgPerSecond = Math.Max(
            0.0,
            massLimitedHeaderSteamFlowKgPerSecond - inventoryDeliveredSteamFlowKgPerSecond);
        // The actual blowdown is the request capped by that room; a 10 kg/s request with 7 kg/s
        // room gives 7 kg/s.
        double actualBlowdownFlowKgPerSecond = Math.Min(
            boundary.RequestedBlowdownMassFlowKgPerSecond,
            maximumInventoryRemovalFlowKgPerSecond);
        // Collects clamp records that are added to the result alongside the predictor's own
        // outcome.
        var inventoryAdditionalClamps =
            ImmutableArray.CreateBuilder<ThermalClamp>();
        // A clamp is only recorded when the cut is larger than the flow tolerance, so
        // rounding-level differences are not reported.
        if (actualBlowdownFlowKgPerSecond
            < boundary.RequestedBlowdownMassFlowKgPerSecond
                - FlowTolerance(boundary.RequestedBlowdownMassFlowKgPerSecond))
        {
            inventoryAdditionalClamps.Add(new ThermalClamp(
                ThermalStageId.SteamWaterInventory,
                ThermalClampReason.SteamFlowAvailability,
                ThermalQuantityUnit.KilogramsPerSecond,
                boundary.RequestedBlowdownMassFlowKgPerSecond,
                actualBlowdownFlowKgPerSecond,
                maximumInventoryRemovalFlowKgPerSecond));
        }

        // Released steam counts the full wet-steam draw; the separated liquid comes back as a
        // separate inflow in the mass balance below.
        double releasedSteamFlowKgPerSecond =
            wetSteamFlowKgPerSecond
                + boundary.SafetySteamMassFlowKgPerSecond
                + boundary.DrySteamExtractionMassFlowKgPerSecond;
        // Explicit mass balance over one step. Example: 1000 kg, feedwater 2, return 0.5, blowdown
        // 0.1 and release 2.2 kg/s over 10 s give 1000 + 0.2*10 = 1002 kg.
        double totalMassAfterKg =
            stateBefore.TotalMassKg
                + (boundary.FeedwaterMassFlowKgPerSecond
                        + separatedLiquidReturnFlowKgPerSecond
                        - actualBlowdownFlowKgPerSecond
                        - releasedSteamFlowKgPerSecond)
                    * _stepSeconds;
        // A non-finite or non-positive mass cannot form a mixture, so the step fails before the
        // pressure search.
        if (!double.IsFinite(totalMassAfterKg) || totalMassAfterKg <= 0.0)
        {
            throw new SteamWaterInventoryIntegrationException(
                "Mass flows leave no valid common inventory.",
                stateBefore);
        }

        // Energy rates in kW from mass flow times specific enthalpy; the separated return and the
        // wet steam use the enthalpy flows already computed by separation.
        double feedwaterHeat = boundary.FeedwaterMassFlowKgPerSecond * feedwaterEnthalpyKjPerKg;
        double separatedLiquidReturnHeat = returnedLiquidEnthalpyFlowKw;
        // Blowdown leaves at the drum liquid enthalpy, which may be the compressed-liquid value
        // chosen above.
        double blowdownHeat = actualBlowdownFlowKgPerSecond * drumLiquid.SpecificEnthalpyKjPerKg;
        double wetSteamReleaseHeat = separation.Input.WetSteamIn.EnthalpyFlowKw;
        // Safety and dry extraction leave as saturated vapor at the water vapor pressure of the
        // starting state.
        double safetyReleaseHeat = boundary.SafetySteamMassFlowKgPerSecond * drumSaturation.VaporSpecificEnthalpyKjPerKg;
        double dryReleaseHeat = boundary.DrySteamExtractionMassFlowKgPerSecond * drumSaturation.VaporSpecificEnthalpyKjPerKg;
        double totalVaporReleaseHeat = wetSteamReleaseHeat + safetyReleaseHeat + dryReleaseHeat;
        // Internal energy after the enthalpy fluxes, before the evaporation power and the
        // drum-metal exchange are applied.
        double enthalpyEnergyBeforeDrumMetalKj =
            stateBefore.StoredInternalEnergyKj
                + (feedwaterHeat + separatedLiquidReturnHeat - blowdownHeat - totalVaporReleaseHeat)
                * _stepSeconds;
        // The predictor-corrector's pending evaporation power is applied in full as an
        // internal-energy source for this step.
        double netRustBubbleEvaporationPowerKw =
            coupling.TotalEvaporationPendingApplicationPowerKw;
        double inventoryInternalEnergyUpdateKw =
            netRustBubbleEvaporationPowerKw;
        // Energy target before the metal term; each trial pressure later subtracts its own metal
        // heat uptake from this.
        double energyBeforeDrumMetalKj =
            enthalpyEnergyBeforeDrumMetalKj
                + inventoryInternalEnergyUpdateKw
                    * _stepSeconds;
        // The cumulative applied evaporation energy grows by this step's applied power times the
        // step length and is stored in the new state.
        var equilibriumResult =
            ResolveEquilibrium(
                totalMassAfterKg,
                energyBeforeDrumMetalKj,
                stateBefore.CumulativeAppliedEvaporationEnergyKj
                        + inventoryInternalEnergyUpdateKw * _stepSeconds,
                stateBefore);
        // The solver matches energy and volume but not the liquid floor, so that floor is checked
        // afterwards, with a mass tolerance.
        var stateAfter = equilibriumResult.InventoryState;
        if (stateAfter.LiquidMassKg
            < _minimumWaterInventoryKg - MassTolerance(_minimumWaterInventoryKg))
        {
            throw new SteamWaterInventoryIntegrationException(
                "The resolved state violates the minimum liquid inventory.",
                stateBefore);
        }

        // Positive part of the difference between the pending evaporation power and the power
        // applied to the inventory, reported in the result.
        double separatedVaporCondensationCorrectionPowerKw =
            Math.Max(0.0, netRustBubbleEvaporationPowerKw - inventoryInternalEnergyUpdateKw);

        // The result carries both states and the metal result; Commit later uses StateBefore and
        // the metal input node to detect stale results.
        return new SteamWaterInventoryResult(
            stateBefore,
            stateAfter,
            coupling,
            boundary,
            _stepSeconds,
            netRustBubbleEvaporationPowerKw,
            separatedVaporCondensationCorrectionPowerKw,
            feedwaterEnthalpyKjPerKg,
            actualBlowdownFlowKgPerSecond,
            equilibriumResult.DrumMetal,
            drumLiquid.SpecificEnthalpyKjPerKg,
            drumSaturation.VaporSpecificEnthalpyKjPerKg,
            inventoryAdditionalClamps.ToImmutable(),
            _minimumBalanceReferencePowerKw);
    }

    /// <summary>
    /// Commits one non-stale result evaluated by this same instance.
    /// </summary>
    internal void Commit(SteamWaterInventoryResult result)
    {
        // Validation comes before any assignment, so a stale result leaves both state and metal
        // node untouched.
        ValidateCommit(result);

        // The outgoing metal node is built before assignment, so an exception there leaves the
        // inventory unchanged.
        var drumMetalNodeOut = result.DrumMetal.CreateDrumMetalNodeOut();
        _state = result.StateAfter;
        _drumMetalNode = drumMetalNodeOut;
    }

    internal void ValidateCommit(SteamWaterInventoryResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        // Compares by reference: a result is accepted only if it was evaluated from the exact
        // state and metal node objects now held; any commit in between makes it stale.
        if (!ReferenceEquals(result.StateBefore, _state)
            || !ReferenceEquals(result.DrumMetal.Input.MetalNodeIn, _drumMetalNode))
        {
            throw new InvalidOperationException(
                "The inventory/drum-metal result was evaluated against stale state.");
        }
    }

    /// <summary>
    /// Builds the first state at saturation of the given temperature, with zero cumulative
    /// evaporation energy and the candidate's own mixture energy as the stored energy.
    /// </summary>
    private SteamWaterInventoryState CreateInitialState(
        double initialTotalWaterMassKg,
        double initialTemperatureKelvin)
    {
        // Treat the configured vessel as containing both liquid and vapor
        // at the saturation state of the initial temperature. The supplied total
        // mass and drum volume must form a valid mixture there.
        var initialSaturation =
            SaturatedWaterProperties.AtTemperature(initialTemperatureKelvin);
        // Fails when the mass-to-volume ratio gives a quality outside zero to one at that
        // temperature's saturation.
        var initialCandidate =
            TryCreateCandidate(initialTotalWaterMassKg, initialSaturation);
        if (initialCandidate is null)
        {
            throw new ArgumentException(
                "Initial water mass and ambient temperature do not form a valid rigid-volume liquid-vapor inventory in the configured drum.");
        }

        return CreateState(
            initialCandidate.Value,
            initialTotalWaterMassKg,
            initialCandidate.Value.StoredInternalEnergyKj,
            0.0);
    }

    /// <summary>
    /// One trial saturated state at a water vapor pressure: observable pressure, temperature,
    /// clamped quality, phase volumes and mixture internal energy for the trial mass.
    /// </summary>
    private readonly record struct EquilibriumCandidate(
        double PressureKpaAbsolute,
        double WaterVaporPressureKpaAbsolute,
        double TemperatureKelvin,
        double VaporQualityFraction,
        double LiquidSpecificVolumeCubicMetresPerKg,
        double VaporSpecificVolumeCubicMetresPerKg,
        double StoredInternalEnergyKj);

    /// <summary>
    /// A trial state plus the metal result at its temperature, the energy target after metal
    /// exchange, and trial energy minus target.
    /// </summary>
    private readonly record struct CoupledEquilibriumCandidate(
        EquilibriumCandidate Candidate,
        DrumMetalCouplingResult DrumMetal,
        double TargetInternalEnergyKj,
        double EnergyResidualKj);

    /// <summary>
    /// The solved inventory state paired with the metal result that belongs to it, so both can be
    /// committed together.
    /// </summary>
    private readonly record struct InventoryDrumMetalEquilibrium(
        SteamWaterInventoryState InventoryState,
        DrumMetalCouplingResult DrumMetal);

    /// <summary>
    /// Tries the cheaper local search around the previous pressure first and falls back to the full
    /// pressure range when it returns null.
    /// </summary>
    private InventoryDrumMetalEquilibrium ResolveEquilibrium(
        double totalMassKg,
        double energyBeforeDrumMetalKj,
        double cumulativeAppliedEvaporationEnergyKj,
        SteamWaterInventoryState stateBefore)
    {
        // Only bracket the target with valid neighbouring pressures. If the target energy
        // lies outside that local saturation segment, solve over the
        // admissible liquid-plus-vapor pressure domain directly.
        var local = TryResolveLocalBracket(
            totalMassKg,
            energyBeforeDrumMetalKj,
            cumulativeAppliedEvaporationEnergyKj,
            stateBefore);
        if (local is not null)
        {
            return local.Value;
        }

        return ResolveFromAdmissibleDomain(
            totalMassKg,
            energyBeforeDrumMetalKj,
            cumulativeAppliedEvaporationEnergyKj,
            stateBefore);
    }

    /// <summary>
    /// Returns null when no bracket is found within the expansion limit, or when an invalid
    /// pressure is met while stepping down; the caller then searches the whole range.
    /// </summary>
    private InventoryDrumMetalEquilibrium? TryResolveLocalBracket(
        double totalMassKg,
        double energyBeforeDrumMetalKj,
        double cumulativeAppliedEvaporationEnergyKj,
        SteamWaterInventoryState stateBefore)
    {
        // The first trial keeps the previous water vapor pressure with the new mass; if that
        // mixture is invalid, the local search gives up immediately.
        var currentCandidate = TryCreateCandidate(totalMassKg, stateBefore.WaterVaporPressureKpaAbsolute);
        if (currentCandidate is null)
        {
            return null;
        }

        var coupledCurrent =
            EvaluateCoupledCandidate(currentCandidate.Value, totalMassKg, energyBeforeDrumMetalKj);
        double currentResidualKj = coupledCurrent.EnergyResidualKj;
        // The previous pressure is often already the answer; closing here avoids any search.
        if (IsEnergyResidualClosed(coupledCurrent))
        {
            return CreateEquilibrium(
                coupledCurrent,
                totalMassKg,
                cumulativeAppliedEvaporationEnergyKj);
        }

        // A negative residual (trial energy below target) sets this flag, and the flag makes each
        // step raise the pressure; a positive residual steps the pressure down.
        bool searchLowerPressures = currentResidualKj < 0.0;
        double currentPressure = currentCandidate.Value.WaterVaporPressureKpaAbsolute;
        for (int expansion = 0;
             expansion < LocalBracketExpansions;
             expansion++)
        {
            // Geometric steps of 5 percent, clamped to the model's pressure range. Example: 1000
            // kPa becomes 1050 kPa upward or about 952 kPa downward; 32 steps span a factor of
            // about 4.8.
            double nextPressure = searchLowerPressures
                ? Math.Min(
                    MaximumSaturationModelPressureKpaAbsolute,
                    currentPressure * LocalBracketExpansionFactor)
                : Math.Max(
                    MinimumEquilibriumPressureKpaAbsolute,
                    currentPressure / LocalBracketExpansionFactor);
            // Once the clamp pins the pressure at a range end, further steps would repeat the same
            // point, so the loop stops and null is returned.
            if (nextPressure == currentPressure)
            {
                break;
            }

            // An invalid candidate means the mass-to-volume ratio left the two-phase band at this
            // pressure.
            var nextCandidate = TryCreateCandidate(totalMassKg, nextPressure);
            if (nextCandidate is null)
            {
                // When stepping down, an invalid pressure ends the local search and the full-range
                // solver takes over.
                if (!searchLowerPressures)
                {
                    return null;
                }

                // When stepping up, the quality edge between the last valid and the first invalid
                // pressure is located and tested as a bracket end.
                var boundary =
                    ResolveUpperDomainBoundary(
                        totalMassKg,
                        currentPressure,
                        nextPressure,
                        stateBefore);
                var coupledBoundary =
                    EvaluateCoupledCandidate(boundary, totalMassKg, energyBeforeDrumMetalKj);
                double boundaryResidualKj = coupledBoundary.EnergyResidualKj;
                if (IsEnergyResidualClosed(coupledBoundary))
                {
                    return CreateEquilibrium(
                        coupledBoundary,
                        totalMassKg,
                        cumulativeAppliedEvaporationEnergyKj);
                }

                // The edge only serves as a bracket end if its residual has the opposite sign to
                // the previous pressure's residual; otherwise null hands over to the full-range
                // search.
                return Math.Sign(boundaryResidualKj) == Math.Sign(currentResidualKj)
                    ? null
                    : SolveBracket(
                        totalMassKg,
                        energyBeforeDrumMetalKj,
                        cumulativeAppliedEvaporationEnergyKj,
                        coupledCurrent,
                        coupledBoundary,
                        stateBefore);
            }

            // The previous point stays in coupledCurrent while the new pressure is adopted.
            currentPressure = nextPressure;
            var coupledNext =
                EvaluateCoupledCandidate(nextCandidate.Value, totalMassKg, energyBeforeDrumMetalKj);
            double nextResidualKj = coupledNext.EnergyResidualKj;
            if (IsEnergyResidualClosed(coupledNext))
            {
                return CreateEquilibrium(
                    coupledNext,
                    totalMassKg,
                    cumulativeAppliedEvaporationEnergyKj);
            }

            // A sign change brackets the root; the lower-pressure and upper-pressure ends are
            // ordered by the direction of travel before bisection.
            if (Math.Sign(nextResidualKj) != Math.Sign(currentResidualKj))
            {
                var lower = searchLowerPressures ? coupledCurrent : coupledNext;
                var upper = searchLowerPressures ? coupledNext : coupledCurrent;
                return SolveBracket(
                    totalMassKg,
                    energyBeforeDrumMetalKj,
                    cumulativeAppliedEvaporationEnergyKj,
                    lower,
                    upper,
                    stateBefore);
            }
        }

        return null;
    }

    /// <summary>
    /// Bisects pressure between two coupled candidates whose residuals differ in sign; either end
    /// that already closes is returned at once.
    /// </summary>
    private InventoryDrumMetalEquilibrium SolveBracket(
        double totalMassKg,
        double energyBeforeDrumMetalKj,
        double cumulativeAppliedEvaporationEnergyKj,
        CoupledEquilibriumCandidate lower,
        CoupledEquilibriumCandidate upper,
        SteamWaterInventoryState stateBefore)
    {
        double lowerResidualKj = lower.EnergyResidualKj;
        double upperResidualKj = upper.EnergyResidualKj;
        if (IsEnergyResidualClosed(lower))
        {
            return CreateEquilibrium(lower, totalMassKg, cumulativeAppliedEvaporationEnergyKj);
        }

        if (IsEnergyResidualClosed(upper))
        {
            return CreateEquilibrium(upper, totalMassKg, cumulativeAppliedEvaporationEnergyKj);
        }

        // Same-sign residuals prove no root lies between the ends, so the step fails and the
        // residuals are reported.
        if (Math.Sign(lowerResidualKj) == Math.Sign(upperResidualKj))
        {
            throw new SteamWaterInventoryIntegrationException(
                $"Saturated candidates do not bracket the coupled inventory/drum-metal energy root: " +
                $"lower residual {lowerResidualKj:R} kJ, upper residual {upperResidualKj:R} kJ.",
                stateBefore);
        }

        // At most 80 halvings; each shrinks the pressure interval by half.
        for (int iteration = 0; iteration < RootIterations; iteration++)
        {
            double midpointPressure =
                0.5 * (lower.Candidate.WaterVaporPressureKpaAbsolute
                    + upper.Candidate.WaterVaporPressureKpaAbsolute);
            // When the midpoint equals an end in double precision, the interval cannot shrink, so
            // the step fails instead of looping.
            if (midpointPressure == lower.Candidate.WaterVaporPressureKpaAbsolute
                || midpointPressure == upper.Candidate.WaterVaporPressureKpaAbsolute)
            {
                throw new SteamWaterInventoryIntegrationException(
                    $"Saturated inventory equilibrium stagnated before satisfying the " +
                    $"coupled energy tolerance; bracket " +
                    $"[{lower.Candidate.WaterVaporPressureKpaAbsolute:R}, " +
                    $"{upper.Candidate.WaterVaporPressureKpaAbsolute:R}] kPa absolute.",
                    stateBefore);
            }

            // Every point inside a bracket whose ends are valid is expected to form a mixture; if
            // one does not, the step fails.
            var midpointCandidate = RequireCandidate(
                totalMassKg,
                midpointPressure,
                stateBefore);
            var coupledMidpoint =
                EvaluateCoupledCandidate(
                    midpointCandidate,
                    totalMassKg,
                    energyBeforeDrumMetalKj);
            double midpointResidualKj = coupledMidpoint.EnergyResidualKj;

            if (IsEnergyResidualClosed(coupledMidpoint))
            {
                return CreateEquilibrium(
                    coupledMidpoint,
                    totalMassKg,
                    cumulativeAppliedEvaporationEnergyKj);
            }

            // The midpoint replaces the end whose residual has the same sign, keeping the sign
            // change inside the interval.
            if (Math.Sign(midpointResidualKj) == Math.Sign(lowerResidualKj))
            {
                lower = coupledMidpoint;
                lowerResidualKj = midpointResidualKj;
            }
            else
            {
                upper = coupledMidpoint;
            }
        }

        // Reached only when 80 halvings end without meeting the energy tolerance.
        throw new SteamWaterInventoryIntegrationException(
            "Saturated inventory equilibrium exceeded the root iteration limit.",
            stateBefore);
    }

    /// <summary>
    /// Full-range solve: the lowest equilibrium pressure is the lower end, and the upper end is the
    /// model's maximum pressure or, if invalid there, the quality edge below it.
    /// </summary>
    private InventoryDrumMetalEquilibrium ResolveFromAdmissibleDomain(
        double totalMassKg,
        double energyBeforeDrumMetalKj,
        double cumulativeAppliedEvaporationEnergyKj,
        SteamWaterInventoryState stateBefore)
    {
        // The mass must form a mixture at the minimum equilibrium pressure, or the step fails.
        var lower = RequireCandidate(
            totalMassKg,
            MinimumEquilibriumPressureKpaAbsolute,
            stateBefore);
        // At the maximum pressure the mixture may be invalid; the quality edge between the two
        // range ends is then used instead.
        var upper = TryCreateCandidate(
                totalMassKg,
                MaximumSaturationModelPressureKpaAbsolute)
            ?? ResolveUpperDomainBoundary(
                totalMassKg,
                MinimumEquilibriumPressureKpaAbsolute,
                MaximumSaturationModelPressureKpaAbsolute,
                stateBefore);
        // Mixture energy must not fall from the lower to the upper end; the step fails when it
        // does and reports both energies.
        if (upper.StoredInternalEnergyKj < lower.StoredInternalEnergyKj)
        {
            throw new SteamWaterInventoryIntegrationException(
                $"Saturated domain energy is not monotonic for mass {totalMassKg:R} kg " +
                $"and volume {_drumVolumeCubicMetres:R} m^3: " +
                $"Umin={lower.StoredInternalEnergyKj:R} kJ, " +
                $"Umax={upper.StoredInternalEnergyKj:R} kJ.",
                stateBefore);
        }

        var coupledLower =
            EvaluateCoupledCandidate(lower, totalMassKg, energyBeforeDrumMetalKj);
        var coupledUpper =
            EvaluateCoupledCandidate(upper, totalMassKg, energyBeforeDrumMetalKj);
        double lowerResidualKj = coupledLower.EnergyResidualKj;
        double upperResidualKj = coupledUpper.EnergyResidualKj;
        // Fails when neither end closes and both residuals share a sign, meaning the target energy
        // lies outside what this mass can reach in the drum.
        if (!IsEnergyResidualClosed(coupledLower)
            && !IsEnergyResidualClosed(coupledUpper)
            && Math.Sign(lowerResidualKj) == Math.Sign(upperResidualKj))
        {
            throw new SteamWaterInventoryIntegrationException(
                $"Requested saturated two-phase equilibrium is outside the admissible " +
                $"domain: mass={totalMassKg:R} kg, volume={_drumVolumeCubicMetres:R} m^3, " +
                $"pressureDomain=[{lower.WaterVaporPressureKpaAbsolute:R}, " +
                $"{upper.WaterVaporPressureKpaAbsolute:R}] kPa absolute, " +
                $"energyDomain=[{lower.StoredInternalEnergyKj:R}, " +
                $"{upper.StoredInternalEnergyKj:R}] kJ, " +
                $"upperQuality={upper.VaporQualityFraction:R}, " +
                $"coupledResidualDomain=[{coupledLower.EnergyResidualKj:R}, " +
                $"{coupledUpper.EnergyResidualKj:R}] kJ.",
                stateBefore);
        }

        return SolveBracket(
            totalMassKg,
            energyBeforeDrumMetalKj,
            cumulativeAppliedEvaporationEnergyKj,
            coupledLower,
            coupledUpper,
            stateBefore);
    }

    /// <summary>
    /// Couples a trial state to the drum metal: runs the metal kernel at the trial temperature from
    /// the committed metal node, then subtracts the metal's heat uptake over the step from the
    /// energy target.
    /// </summary>
    private CoupledEquilibriumCandidate EvaluateCoupledCandidate(
        EquilibriumCandidate candidate,
        double totalMassKg,
        double energyBeforeDrumMetalKj)
    {
        var candidateSaturation =
            SaturatedWaterProperties.AtPressure(candidate.WaterVaporPressureKpaAbsolute);
        // The metal kernel is told there is a latent boundary only when quality and vapor mass
        // both exceed their tolerances; a fully liquid trial state does not count.
        bool actualDrumMetalHasLatentWaterBoundary =
            candidate.VaporQualityFraction > QualityTolerance
            && totalMassKg * candidate.VaporQualityFraction > MassTolerance(totalMassKg);
        // The kernel is evaluated anew for each trial, always from the committed node, so metal
        // exchange follows the trial temperature.
        var drumMetal = _drumMetalKernel.Evaluate(
            new DrumMetalCouplingInput(
                _stepSeconds,
                candidate.TemperatureKelvin,
                _ambientTemperatureKelvin,
                _drumMetalNode,
                actualDrumMetalHasLatentWaterBoundary,
                candidateSaturation.LatentEnthalpyKjPerKg));
        // Example: 5000 kJ before the metal term and 20 kW into the metal over 10 s give a 4800 kJ
        // target.
        double targetInternalEnergyKj =
            energyBeforeDrumMetalKj
                - drumMetal.InventoryToDrumMetalPowerKw * _stepSeconds;
        // A positive residual means the trial state holds more energy than the target.
        double energyResidualKj =
            candidate.StoredInternalEnergyKj - targetInternalEnergyKj;
        // Non-finite energies would make every sign test meaningless, so they stop the step here.
        if (!double.IsFinite(targetInternalEnergyKj) || !double.IsFinite(energyResidualKj))
        {
            throw new SteamWaterInventoryIntegrationException(
                "The coupled inventory/drum-metal energy candidate must remain finite.",
                _state);
        }

        return new CoupledEquilibriumCandidate(
            candidate,
            drumMetal,
            targetInternalEnergyKj,
            energyResidualKj);
    }

    /// <summary>
    /// Closed when the residual is within the larger of 0.01 kJ and 1e-8 of the target; a 5e6 kJ
    /// target therefore allows 0.05 kJ.
    /// </summary>
    private static bool IsEnergyResidualClosed(CoupledEquilibriumCandidate candidate)
        => Math.Abs(candidate.EnergyResidualKj)
            <= EnergyTolerance(candidate.TargetInternalEnergyKj);

    /// <summary>
    /// Stores the coupled target energy as the state's internal energy rather than the trial's own
    /// energy; the two differ by at most the closing tolerance.
    /// </summary>
    private SteamWaterInventoryState CreateState(
        CoupledEquilibriumCandidate candidate,
        double totalMassKg,
        double cumulativeAppliedEvaporationEnergyKj)
        => CreateState(
            candidate.Candidate,
            totalMassKg,
            candidate.TargetInternalEnergyKj,
            cumulativeAppliedEvaporationEnergyKj);

    /// <summary>
    /// Pairs the new state with the metal result from the same trial, so the committed metal node
    /// matches the committed temperature.
    /// </summary>
    private InventoryDrumMetalEquilibrium CreateEquilibrium(
        CoupledEquilibriumCandidate candidate,
        double totalMassKg,
        double cumulativeAppliedEvaporationEnergyKj)
        => new(
            CreateState(
                candidate,
                totalMassKg,
                cumulativeAppliedEvaporationEnergyKj),
            candidate.DrumMetal);

    /// <summary>
    /// Bisects for the pressure at which the unclamped quality crosses 0 or 1, between a pressure
    /// where the mixture is valid and one where it is not.
    /// </summary>
    private EquilibriumCandidate ResolveUpperDomainBoundary(
        double totalMassKg,
        double validLowerPressureKpaAbsolute,
        double invalidUpperPressureKpaAbsolute,
        SteamWaterInventoryState stateBefore)
    {
        // Confirm the domain boundary isolates the supported bounded saturation branch.
        if (TryCreateCandidate(
                totalMassKg,
                validLowerPressureKpaAbsolute)
            is null)
        {
            throw new SteamWaterInventoryIntegrationException(
                $"Cannot resolve the saturated domain because the lower pressure {validLowerPressureKpaAbsolute:R} kPa absolute is not admissible.",
                stateBefore);
        }

        // Both ends are checked first; the search relies on the lower end being valid and the
        // upper end invalid.
        if (TryCreateCandidate(
                totalMassKg,
                invalidUpperPressureKpaAbsolute)
            is not null)
        {
            throw new SteamWaterInventoryIntegrationException(
                $"Cannot resolve the saturated domain because the upper pressure {invalidUpperPressureKpaAbsolute:R} kPa absolute is still admissible.",
                stateBefore);
        }

        double searchLowerPressure = validLowerPressureKpaAbsolute;
        double searchUpperPressure = invalidUpperPressureKpaAbsolute;
        double qualityLower =
            CalculateUnclampedQuality(totalMassKg, searchLowerPressure);
        double qualityUpper =
            CalculateUnclampedQuality(totalMassKg, searchUpperPressure);
        // Negative quality at the invalid end means the mass-to-volume ratio would need more than
        // all-liquid, so the edge is quality 0; otherwise the edge is quality 1.
        double boundaryQuality = qualityUpper < 0.0 ? 0.0 : 1.0;
        double qualityResidualLower = qualityLower - boundaryQuality;
        double qualityResidualUpper = qualityUpper - boundaryQuality;
        // Quality minus the edge value must change sign across the interval, or there is no edge
        // to bisect for.
        if (Math.Sign(qualityResidualLower) == Math.Sign(qualityResidualUpper))
        {
            throw new SteamWaterInventoryIntegrationException(
                $"Saturated quality does not bracket its domain boundary: " +
                $"xLower={qualityLower:R}, xUpper={qualityUpper:R}, " +
                $"xBoundary={boundaryQuality:R}.",
                stateBefore);
        }

        // Up to 80 halvings; the loop ends early when the midpoint stops moving in double
        // precision or lands exactly on the edge.
        for (int iteration = 0; iteration < DomainBoundaryIterations; iteration++)
        {
            double midpointPressure = 0.5 * (searchLowerPressure + searchUpperPressure);
            if (midpointPressure == searchLowerPressure || midpointPressure == searchUpperPressure)
            {
                break;
            }

            double midpointQuality =
                CalculateUnclampedQuality(totalMassKg, midpointPressure);
            double midpointResidual = midpointQuality - boundaryQuality;
            // An exact hit collapses the interval onto the midpoint.
            if (midpointResidual == 0.0)
            {
                searchLowerPressure = midpointPressure;
                searchUpperPressure = midpointPressure;
                break;
            }

            // The interval keeps one end on each side of the edge; the midpoint replaces the end
            // whose residual has its sign.
            if (Math.Sign(midpointResidual) == Math.Sign(qualityResidualLower))
            {
                searchLowerPressure = midpointPressure;
                qualityResidualLower = midpointResidual;
            }
            else
            {
                searchUpperPressure = midpointPressure;
                qualityResidualUpper = midpointResidual;
            }
        }

        // The final midpoint is used, and the candidate gets the exact edge quality instead of the
        // quality computed there.
        double boundaryPressure = 0.5 * (searchLowerPressure + searchUpperPressure);
        var boundarySaturation =
            SaturatedWaterProperties.AtPressure(boundaryPressure);
        return CreateBoundaryCandidate(
            totalMassKg,
            boundarySaturation,
            boundaryQuality);
    }

    /// <summary>
    /// Quality at a pressure computed by the saturation table without clamping; values below zero
    /// or above one show which side of the two-phase band the pressure lies on.
    /// </summary>
    private double CalculateUnclampedQuality(
        double totalMassKg,
        double pressureKpaAbsolute)
    {
        return SaturatedWaterProperties
            .AtPressure(pressureKpaAbsolute)
            .CalculateVaporQuality(totalMassKg, _drumVolumeCubicMetres);
    }

    /// <summary>
    /// Builds a candidate with a fixed quality of exactly 0 or 1; mixture energy is taken from the
    /// saturation table at that quality.
    /// </summary>
    private EquilibriumCandidate CreateBoundaryCandidate(
        double totalMassKg,
        SaturatedWaterProperties saturation,
        double boundaryQuality)
    {
        // As in TryCreateCandidate, observable pressure never falls below the startup floor.
        // Example: 50 kPa saturation with a 150 kPa floor reports 150 kPa.
        double observablePressureKpaAbsolute =
            Math.Max(
                _startupPressureFloorKpaAbsolute,
                saturation.PressureKpaAbsolute);
        return new EquilibriumCandidate(
            observablePressureKpaAbsolute,
            saturation.PressureKpaAbsolute,
            saturation.TemperatureKelvin,
            boundaryQuality,
            saturation.LiquidSpecificVolumeCubicMetresPerKg,
            saturation.VaporSpecificVolumeCubicMetresPerKg,
            saturation.CalculateMixtureInternalEnergyKj(totalMassKg, boundaryQuality));
    }

    /// <summary>
    /// Splits total mass by quality into liquid and vapor and copies the candidate's pressures,
    /// temperature and phase volumes into a new state.
    /// </summary>
    private SteamWaterInventoryState CreateState(
        EquilibriumCandidate candidate,
        double totalMassKg,
        double targetInternalEnergyKj,
        double cumulativeAppliedEvaporationEnergyKj)
    {
        // Example: 1002 kg at quality 0.01 gives 10.02 kg vapor and 991.98 kg liquid.
        double vaporMassKg = totalMassKg * candidate.VaporQualityFraction;
        double liquidMassKg = totalMassKg - vaporMassKg;
        return new SteamWaterInventoryState(
            _drumVolumeCubicMetres,
            totalMassKg,
            liquidMassKg,
            vaporMassKg,
            candidate.PressureKpaAbsolute,
            candidate.WaterVaporPressureKpaAbsolute,
            candidate.TemperatureKelvin,
            candidate.VaporQualityFraction,
            candidate.LiquidSpecificVolumeCubicMetresPerKg,
            candidate.VaporSpecificVolumeCubicMetresPerKg,
            targetInternalEnergyKj,
            cumulativeAppliedEvaporationEnergyKj);
    }

    /// <summary>
    /// Like TryCreateCandidate, but throws with the starting state when the pressure cannot hold
    /// the mixture.
    /// </summary>
    private EquilibriumCandidate RequireCandidate(
        double totalMassKg,
        double pressureKpaAbsolute,
        SteamWaterInventoryState stateBefore)
    {
        var candidate = TryCreateCandidate(totalMassKg, pressureKpaAbsolute);
        if (candidate is null)
        {
            throw new SteamWaterInventoryIntegrationException(
                $"Mass and drum volume do not form a saturated mixture at {pressureKpaAbsolute:R} kPa absolute.",
                stateBefore);
        }
        return candidate.Value;
    }

    /// <summary>
    /// Looks up saturation at the pressure and builds a candidate from it.
    /// </summary>
    private EquilibriumCandidate? TryCreateCandidate(
        double totalMassKg,
        double pressureKpaAbsolute)
    {
        var saturation = SaturatedWaterProperties.AtPressure(pressureKpaAbsolute);
        return TryCreateCandidate(totalMassKg, saturation);
    }

    /// <summary>
    /// Core volume-consistency test: quality is fixed by mass, drum volume and the two phase
    /// volumes, and energy follows from that quality.
    /// </summary>
    private EquilibriumCandidate? TryCreateCandidate(
        double totalMassKg,
        SaturatedWaterProperties saturation)
    {
        // Only the reported pressure is floored; the saturation properties and temperature stay at
        // the true saturation pressure.
        double observablePressureKpaAbsolute =
            Math.Max(
                _startupPressureFloorKpaAbsolute,
                saturation.PressureKpaAbsolute);

        // The candidate's liquid properties are the saturated liquid values at this saturation
        // state.
        var liquid = new LiquidWaterProperties(
            saturation.LiquidSpecificVolumeCubicMetresPerKg,
            saturation.LiquidSpecificInternalEnergyKjPerKg,
            saturation.LiquidSpecificEnthalpyKjPerKg);

        // Mixture specific volume; with fixed volume it falls as mass grows.
        double specificDrumVolumeCubicMetresPerKg = _drumVolumeCubicMetres / totalMassKg;
        // From V = m * (vf + x * (vg - vf)). Example: 10 m^3 with 5000 kg gives 0.002 m^3/kg; with
        // vf 0.001 and vg 0.2, x = 0.001 / 0.199 ≈ 0.005.
        double quality =
            (specificDrumVolumeCubicMetresPerKg
                    - liquid.SpecificVolumeCubicMetresPerKg)
                / (
                    saturation.VaporSpecificVolumeCubicMetresPerKg
                        - liquid.SpecificVolumeCubicMetresPerKg);
        // Quality more than 1e-9 outside zero to one is rejected with null, marking the pressure
        // as outside the two-phase band for this mass.
        if (quality < -QualityTolerance || quality > 1.0 + QualityTolerance)
        {
            return null;
        }

        // Values within the tolerance are clamped, so every returned candidate has quality in zero
        // to one.
        quality = Math.Clamp(quality, 0.0, 1.0);
        // Mixture internal energy m * (uf + x * (ug - uf)), the quantity the energy residual is
        // measured against.
        double storedInternalEnergyKj =
            totalMassKg
                * (
                    liquid.SpecificInternalEnergyKjPerKg
                        + quality
                            * (saturation.VaporSpecificInternalEnergyKjPerKg
                                - liquid.SpecificInternalEnergyKjPerKg));

        return new EquilibriumCandidate(
            observablePressureKpaAbsolute,
            saturation.PressureKpaAbsolute,
            saturation.TemperatureKelvin,
            quality,
            liquid.SpecificVolumeCubicMetresPerKg,
            saturation.VaporSpecificVolumeCubicMetresPerKg,
            storedInternalEnergyKj);
    }

    /// <summary>
    /// True once the water vapor pressure reaches the startup floor, less a small pressure
    /// tolerance.
    /// </summary>
    private bool CanDeliverHeaderSteam(SteamWaterInventoryState state)
        => state.WaterVaporPressureKpaAbsolute
            >= _startupPressureFloorKpaAbsolute
                - PressureTolerance(_startupPressureFloorKpaAbsolute);

    /// <summary>
    /// Chooses the drum liquid properties: saturated liquid when the observable pressure is at or
    /// near saturation, otherwise compressed liquid at the observable pressure and the drum
    /// saturation temperature.
    /// </summary>
    internal static LiquidWaterProperties GetLiquidProperties(
        SaturatedWaterProperties saturation,
        double observablePressureKpaAbsolute)
    {
        // With no floor lift, observable and saturation pressures match and saturated liquid is
        // used.
        if (observablePressureKpaAbsolute
            <= saturation.PressureKpaAbsolute
                + PressureTolerance(saturation.PressureKpaAbsolute))
        {
            return new LiquidWaterProperties(
                saturation.LiquidSpecificVolumeCubicMetresPerKg,
                saturation.LiquidSpecificInternalEnergyKjPerKg,
                saturation.LiquidSpecificEnthalpyKjPerKg);
        }

        var compressedLiquidSaturation =
            SaturatedWaterProperties.AtPressure(observablePressureKpaAbsolute);
        // If saturation at the observable pressure is at most 0.001 K hotter than the drum water,
        // the saturated values are kept.
        if (compressedLiquidSaturation.TemperatureKelvin
                - saturation.TemperatureKelvin
            <= LiquidPhaseBoundaryToleranceKelvin)
        {
            return new LiquidWaterProperties(
                saturation.LiquidSpecificVolumeCubicMetresPerKg,
                saturation.LiquidSpecificInternalEnergyKjPerKg,
                saturation.LiquidSpecificEnthalpyKjPerKg);
        }

        // Otherwise liquid properties come from the table at the observable pressure and the drum
        // water temperature.
        return SaturatedWaterProperties.LiquidAtPressureAndTemperature(
            observablePressureKpaAbsolute,
            saturation.TemperatureKelvin);
    }

    /// <summary>
    /// Quality band tolerance, also used to judge whether a candidate has real vapor.
    /// </summary>
    private const double QualityTolerance = 1e-9;
    /// <summary>
    /// Relative tolerance for energy closure, also used as the feedwater enthalpy allowance and as
    /// the floor of the mass and pressure tolerances.
    /// </summary>
    private const double EnergyRelativeTolerance = 1e-8;
    /// <summary>
    /// Absolute energy-closure floor of 0.01 kJ, which is 10 J.
    /// </summary>
    private const double EnergyAbsoluteToleranceKj = 0.01;
    /// <summary>
    /// Bisection limits; 80 halvings shrink any starting pressure interval by a factor of 2^80.
    /// </summary>
    private const int RootIterations = 80;
    private const int DomainBoundaryIterations = 80;
    /// <summary>
    /// Local bracket search: up to 32 steps, each scaling pressure by 1.05.
    /// </summary>
    private const int LocalBracketExpansions = 32;
    private const double LocalBracketExpansionFactor = 1.05;
    /// <summary>
    /// Temperature margin below which compressed-liquid properties are not used.
    /// </summary>
    private const double LiquidPhaseBoundaryToleranceKelvin = 0.001;

    /// <summary>
    /// Flow tolerance is 1e-10 relative, with a 1e-10 kg/s floor; for 0.5 kg/s it is the floor.
    /// </summary>
    private static double FlowTolerance(double reference)
        => Math.Max(1e-10, 1e-10 * Math.Abs(reference));

    /// <summary>
    /// Mass and pressure tolerances are 1e-10 relative, but never below 1e-8 in the unit of the
    /// reference.
    /// </summary>
    private static double MassTolerance(double reference)
        => Math.Max(EnergyRelativeTolerance, 1e-10 * Math.Abs(reference));

    private static double PressureTolerance(double reference)
        => Math.Max(EnergyRelativeTolerance, 1e-10 * Math.Abs(reference));

    /// <summary>
    /// Energy tolerance: 1e-8 relative to the target, at least 0.01 kJ.
    /// </summary>
    private static double EnergyTolerance(double reference)
        => Math.Max(
            EnergyAbsoluteToleranceKj,
            EnergyRelativeTolerance * Math.Abs(reference));

    /// <summary>
    /// Accepts zero, and rejects NaN, infinities and negatives, naming the parameter and value.
    /// </summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    /// <summary>
    /// Rejects zero as well as NaN, infinities and negatives.
    /// </summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }
}
