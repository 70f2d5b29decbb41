using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.Streams;
using Sollania.Engine.Simulation.Zonal.Thermodynamics;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Represents the full Boolean assessment of a saturated spray-water source for one steam outlet.
/// </summary>
public sealed class AttemperatorMixer
{
    private readonly AttemperatorParameters _parameters;

    /// <summary>
    /// Initialises the mixer with immutable non-hydraulic limits.
    /// </summary>
    /// <param name="parameters">Invariant attemperator limits.</param>
    /// <exception cref="ArgumentNullException"><paramref name="parameters"/> is <c>null</c>.</exception>
    public AttemperatorMixer(AttemperatorParameters parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        parameters.Validate();
        _parameters = parameters;
    }

    /// <summary>
    /// Prepares the steam-pressure thermal margin and, for a supplied target enthalpy, the exact
    /// water-flow bound that follows from it.
    /// </summary>
    /// <param name="steam">Superheated inlet steam.</param>
    /// <param name="waterEnthalpyKjPerKg">Optional nozzle enthalpy for an exact candidate bound.</param>
    /// <returns>Thermal capacity independent of the proposed steam-opening coordinate.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="steam"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="steam"/> or enthalpy violates a range.</exception>
    public AttemperatorThermalCapacity Capacity(SteamStream steam, double? waterEnthalpyKjPerKg)
    {
        ArgumentNullException.ThrowIfNull(steam);
        FeedwaterPumpingParameters.Range(
            steam.PressureKpaAbsolute,
            1.0,
            20000.0,
            nameof(steam.PressureKpaAbsolute));
        FeedwaterPumpingParameters.Range(
            steam.MassFlowKgPerSecond,
            0.0,
            1000.0,
            nameof(steam.MassFlowKgPerSecond));
        // The floor is saturation temperature plus the configured superheat margin, taken at the
        // common steam pressure.
        SaturatedEnthalpyProperties saturation = SeuIf97PrimitiveAdapter
            .EvaluateSaturatedEnthalpiesAtPressure(steam.PressureKpaAbsolute);
        double minimumTemperature = saturation.TemperatureKelvin +
            _parameters.MinimumOutletSuperheatKelvin;
        double minimumEnthalpy = SeuIf97PrimitiveAdapter
            .EvaluateEnthalpyFromPressureTemperature(
                steam.PressureKpaAbsolute,
                minimumTemperature);
        double? maximumFlow = null;
        if (waterEnthalpyKjPerKg is { } waterEnthalpy)
        {
            if (!double.IsFinite(waterEnthalpy))
            {
                throw new ArgumentOutOfRangeException(nameof(waterEnthalpyKjPerKg));
            }

            // Only water colder than the floor enthalpy can cool toward it. Otherwise no bound is
            // set and maximumFlow stays null.
            if (minimumEnthalpy > waterEnthalpy)
            {
                // Energy balance at the superheat floor: m_s*(h_s - h_min) = m_w*(h_min - h_w).
                // For example, 10 kg/s at 3200 kJ/kg, h_min 2900 and water 900 kJ/kg allow
                // 10*300/2000 = 1.5 kg/s. Steam already at or below the floor gives 0.
                maximumFlow = steam.MassFlowKgPerSecond *
                    Math.Max(0.0, steam.SpecificEnthalpyKjPerKg - minimumEnthalpy) /
                    (minimumEnthalpy - waterEnthalpy);
            }
        }

        return new AttemperatorThermalCapacity(
            minimumTemperature,
            minimumEnthalpy,
            maximumFlow);
    }

    /// <summary>
    /// Returns the boundary- and flow-independent steam assessments.
    /// </summary>
    /// <param name="steam">Superheated inlet steam.</param>
    /// <param name="capacity">Validated thermal capacity.</param>
    /// <returns>Restrictions independent of the spray-flow coordinate.</returns>
    public AttemperatorRestriction SteamRestrictions(
        SteamStream steam,
        AttemperatorThermalCapacity capacity)
    {
        AttemperatorRestriction result = AttemperatorRestriction.None;
        // Every check here is independent of spray flow, so the kernel can run them once before
        // searching openings.
        if (steam.MassFlowKgPerSecond < _parameters.MinimumSteamMassFlowKgPerSecond)
        {
            result |= AttemperatorRestriction.InsufficientSteam;
        }

        if (!steam.IsSuperheated)
        {
            result |= AttemperatorRestriction.InletNotSuperheated;
        }

        // Either enthalpy or temperature at or below the floor leaves no room to spray at all.
        if (steam.SpecificEnthalpyKjPerKg <=
                capacity.MinimumOutletEnthalpyKjPerKg ||
            steam.TemperatureKelvin <= capacity.MinimumOutletTemperatureKelvin)
        {
            result |= AttemperatorRestriction.NoThermalCapacity;
        }

        return result;
    }

    /// <summary>
    /// Evaluates a saturated nozzle water stream and, when admissible, its exact
    /// common-pressure constant-enthalpy mixture.
    /// </summary>
    /// <param name="steam">Superheated inlet steam, including its thermodynamic basis.</param>
    /// <param name="water">Saturated nozzle water state.</param>
    /// <returns>Every non-origin restriction; <c>None</c> makes the attemperating valve origin.</returns>
    /// <exception cref="ArgumentException"><paramref name="water"/> pressures differ.</exception>
    /// <exception cref="ArgumentOutOfRangeException">A state or limit is outside its property range.</exception>
    public AttemperatorMixingAssessment Evaluate(
        SteamStream steam,
        in SprayWaterPoint water)
    {
        // Mixing is assumed to happen at one pressure, so exact equality is needed; a small
        // difference is still rejected.
        if (steam.PressureKpaAbsolute != water.SteamPressureKpaAbsolute)
        {
            throw new ArgumentException(
                "The nozzle and steam stream must share the same downstream pressure.",
                nameof(water));
        }

        AttemperatorTrial trial = Assess(
            steam,
            Capacity(steam, null),
            water.MassFlowKgPerSecond,
            water.SpecificEnthalpyKjPerKg,
            water.Limits,
            water.NozzlePressureSufficient,
            water.NozzlePressureSufficient ? 1.0 : double.NaN);
        return new AttemperatorMixingAssessment(
            trial.Restrictions,
            trial.Capacity,
            trial.AdmissibleOutlet);
    }

    /// <summary>
    /// Evaluates an internally derived non-negative finite water pressure residual.
    /// </summary>
    internal AttemperatorTrial Evaluate(
        SteamStream steam,
        in SprayWaterPoint water,
        AttemperatorThermalCapacity capacity,
        double nozzlePressureResidualKpa) =>
        Assess(
            steam,
            capacity,
            water.MassFlowKgPerSecond,
            water.SpecificEnthalpyKjPerKg,
            water.Limits,
            water.NozzlePressureSufficient,
            nozzlePressureResidualKpa);

    /// <summary>
    /// Evaluates a candidate without materializing saturated source state payloads. The required
    /// mixed-state thermodynamics, admissibility decisions, and residual are retained in full.
    /// </summary>
    internal AttemperatorTrial EvaluateCandidate(
        SteamStream steam,
        in SprayWaterPoint water,
        AttemperatorThermalCapacity capacity) =>
        Assess(
            steam,
            capacity,
            water.MassFlowKgPerSecond,
            water.SpecificEnthalpyKjPerKg,
            water.Limits,
            water.NozzlePressureSufficient,
            nozzleResidual: 1.0,
            materialize: false);

    private AttemperatorTrial Assess(
        SteamStream steam,
        AttemperatorThermalCapacity prepared,
        double flow,
        double? waterEnthalpy,
        SprayWaterSupplyLimit limits,
        bool nozzlePressureSufficient,
        double nozzleResidual,
        bool materialize = true)
    {
        // Same bound as Capacity, recomputed here because the prepared capacity may have been
        // built without a water enthalpy.
        double? solverWaterLimit = null;
        if (waterEnthalpy is { } enthalpy && prepared.MinimumOutletEnthalpyKjPerKg > enthalpy)
        {
            solverWaterLimit = steam.MassFlowKgPerSecond *
                Math.Max(0.0, steam.SpecificEnthalpyKjPerKg - prepared.MinimumOutletEnthalpyKjPerKg) /
                (prepared.MinimumOutletEnthalpyKjPerKg - enthalpy);
        }

        // A candidate keeps the prepared capacity unchanged and carries the bound on the trial
        // instead; Materialize copies it in later.
        AttemperatorThermalCapacity capacity = materialize
            ? prepared with { MaximumWaterMassFlowKgPerSecond = solverWaterLimit }
            : prepared;
        // Zero spray returns the inlet steam unchanged with no restrictions, so a closed valve
        // always yields an admissible outlet.
        if (flow == 0.0)
        {
            return new AttemperatorTrial(
                AttemperatorRestriction.None,
                capacity,
                steam,
                double.NaN);
        }

        AttemperatorRestriction restrictions = SteamRestrictions(steam, capacity);
        if (limits != SprayWaterSupplyLimit.None)
        {
            restrictions |= AttemperatorRestriction.SupplyUnavailable;
        }

        if (!nozzlePressureSufficient)
        {
            restrictions |= AttemperatorRestriction.NozzlePressure;
        }

        if (flow > _parameters.MaximumSprayMassFlowKgPerSecond)
        {
            restrictions |= AttemperatorRestriction.MaximumSprayFlow;
        }

        double ratioLimit = steam.MassFlowKgPerSecond *
            _parameters.MaximumWaterSteamRatio;
        if (flow > ratioLimit)
        {
            restrictions |= AttemperatorRestriction.WaterSteamRatio;
        }

        // A null bound means there is no water enthalpy, or the water is not colder than the
        // floor, so the mixture cannot be assessed thermally.
        if (solverWaterLimit is not { } thermalWaterLimit)
        {
            restrictions |= AttemperatorRestriction.InvalidCoolingWater;
        }
        else if (flow > thermalWaterLimit)
        {
            restrictions |= AttemperatorRestriction.ThermalMargin;
        }

        // Under these restrictions the mixture is not computed, so the residual is NaN. Secant
        // steps in the kernel are skipped for such trials.
        if ((restrictions &
                (AttemperatorRestriction.SupplyUnavailable |
                 AttemperatorRestriction.InsufficientSteam |
                 AttemperatorRestriction.InletNotSuperheated |
                 AttemperatorRestriction.NoThermalCapacity |
                 AttemperatorRestriction.InvalidCoolingWater)) != 0)
        {
            return new AttemperatorTrial(
                restrictions,
                capacity,
                null,
                double.NaN);
        }

        // Not null here: a null enthalpy would have set InvalidCoolingWater and returned above.
        double water = waterEnthalpy!.Value;
        double outletFlow = steam.MassFlowKgPerSecond + flow;
        // Adiabatic mixing: (m_s*h_s + m_w*h_w)/(m_s + m_w). For example, (10*3200 + 1*900)/11 =
        // 2990.9 kJ/kg.
        double outletEnthalpy = (steam.EnthalpyFlowKw + flow * water) / outletFlow;
        // The full state is resolved only at or above the floor. Below it, the temperature alone
        // is enough to report the margin breach.
        SteamStream.ResolvedPressureEnthalpy? resolvedOutlet =
            outletEnthalpy >= capacity.MinimumOutletEnthalpyKjPerKg
                ? SteamStream.ResolvePressureEnthalpy(outletFlow,
                    steam.PressureKpaAbsolute,
                    outletEnthalpy)
                : null;
        double temperature = resolvedOutlet?.TemperatureKelvin ??
            SeuIf97PrimitiveAdapter
                .EvaluateTemperatureFromPressureEnthalpy(
                    steam.PressureKpaAbsolute,
                    outletEnthalpy);
        if (outletEnthalpy < capacity.MinimumOutletEnthalpyKjPerKg ||
            temperature < capacity.MinimumOutletTemperatureKelvin)
        {
            restrictions |= AttemperatorRestriction.ThermalMargin;
        }

        // Energy left above the floor after cooling the spray. It is zero exactly at the thermal
        // bound.
        double retainedMargin = steam.MassFlowKgPerSecond *
                (steam.SpecificEnthalpyKjPerKg -
                    capacity.MinimumOutletEnthalpyKjPerKg) -
            flow * (capacity.MinimumOutletEnthalpyKjPerKg - water);
        // Every term is positive while its limit holds and zero at the limit, so the minimum
        // crosses zero at the first limit hit. The bisection in the kernel brackets that crossing.
        double residual = Math.Min(
            retainedMargin / Math.Max(1.0, steam.EnthalpyFlowKw),
            Math.Min(
                (temperature - capacity.MinimumOutletTemperatureKelvin) /
                    capacity.MinimumOutletTemperatureKelvin,
                Math.Min(
                    (_parameters.MaximumSprayMassFlowKgPerSecond - flow) /
                        _parameters.MaximumSprayMassFlowKgPerSecond,
                    Math.Min(
                        (ratioLimit - flow) / ratioLimit,
                        nozzleResidual /
                            Math.Max(1.0, Math.Abs(nozzleResidual) + 1.0)))));
        if (restrictions != AttemperatorRestriction.None)
        {
            return new AttemperatorTrial(
                restrictions,
                capacity,
                null,
                residual)
            {
                MaximumWaterMassFlowKgPerSecond = solverWaterLimit
            };
        }

        // A candidate keeps only the resolved pressure-enthalpy state; the outlet steam
        // is materialized once the trial is accepted.
        if (!materialize)
        {
            return new AttemperatorTrial(
                restrictions,
                capacity,
                null,
                residual)
            {
                ResolvedOutlet = resolvedOutlet,
                MaximumWaterMassFlowKgPerSecond = solverWaterLimit
            };
        }

        // The full outlet is rechecked because the materialized state can still fail superheat
        // after passing the enthalpy check.
        SteamStream outlet = resolvedOutlet!.Value.Materialize();
        if (!outlet.IsSuperheated ||
            outlet.TemperatureKelvin < capacity.MinimumOutletTemperatureKelvin)
        {
            return new AttemperatorTrial(
                AttemperatorRestriction.ThermalMargin,
                capacity,
                null,
                residual);
        }

        return new AttemperatorTrial(
            AttemperatorRestriction.None,
            capacity,
            outlet,
            residual);
    }
}

/// <summary>
/// Immutable intermediate facts retained independently of the final pressure-enthalpy
/// inversion.
/// </summary>
internal readonly record struct AttemperatorTrial(
    AttemperatorRestriction Restrictions,
    AttemperatorThermalCapacity Capacity,
    SteamStream? AdmissibleOutlet,
    double Residual)
{
    /// <summary>
    /// Numerically resolved outlet enthalpy retained for a candidate without its unused
    /// full steam payload. It is materialized once when this trial is accepted.
    /// </summary>
    internal SteamStream.ResolvedPressureEnthalpy? ResolvedOutlet { get; init; }

    /// <summary>
    /// Full admissible steam, materialized from the retained pressure-enthalpy
    /// resolution when one is present.
    /// </summary>
    internal AttemperatorTrial Materialize() =>
        ResolvedOutlet is not { } resolved
            ? this
            : this with
            {
                AdmissibleOutlet = resolved.Materialize(),
                Capacity = Capacity with
                {
                    MaximumWaterMassFlowKgPerSecond = MaximumWaterMassFlowKgPerSecond
                }
            };

    /// <summary>Thermal upper bound on the spray-water flow of this trial's supply.</summary>
    internal double? MaximumWaterMassFlowKgPerSecond { get; init; }
}
