/*
 * Supplies attemperator spray water from a drum-steam condenser. Evaluate takes a thermal capacity
 * for the steam, collects restriction flags from the steam and the spray request, and passes drum,
 * feedwater and spray limits to a condensate supply kernel, which shares a candidate cache with
 * this class. The kernel's result is stored in that cache and turned into a spray point. It is
 * then mixed, or mixed again here when the kernel gave no admissible outlet, and must pass mass
 * and energy residual checks before it is returned. BeginEvaluation clears the cache hints.
 */
using System;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Feedwater;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

internal readonly record struct CondenserExchange(
    double Ua,
    double MinimumApproach,
    double Margin,
    SweetwaterCondenserRestriction Limit,
    CondenserThermalSection Subcooling,
    CondenserThermalSection Condensation,
    CondenserThermalSection Desuperheating);

internal readonly record struct CondenserCandidate(
    double Flow,
    double Pressure,
    double OutletEnthalpy,
    Thermodynamics.SaturatedEnthalpyProperties Hot,
    CondenserExchange Exchange,
    double Margin,
    SweetwaterCondenserRestriction Restriction)
{
    /// <summary>
    /// A candidate counts only with positive flow and a non-negative margin, so zero flow or a
    /// margin of -0.001 is rejected.
    /// </summary>
    internal bool IsAdmissible => Flow > 0d && Margin >= 0d;
}

internal sealed class DrumSteamCondenserSupply
{
    private readonly CondensateWaterSupplyKernel _supply;
    private readonly AttemperatorMixer _mixer;
    private readonly CondensateCandidateCache _cache;
    private readonly AttemperatorParameters _parameters;
    /// <summary>
    /// The capacity and the steam pressure it was computed at form a one-entry cache.
    /// </summary>
    private AttemperatorThermalCapacity? _capacity;
    private double _capacityPressure;

    internal DrumSteamCondenserSupply(ZonalAttemperatorConfiguration c)
    {
        _parameters = AttemperatorParameters.FromConfiguration(c);
        _mixer = new AttemperatorMixer(_parameters);
        _supply = new CondensateWaterSupplyKernel(
            SweetwaterCondenserParameters.FromConfiguration(c.SweetwaterCondenser),
            CondensatePressurizationParameters.FromConfiguration(c.CondensatePressurization),
            FeedwaterSprayBranchParameters.FromConfiguration(c.SprayBranch), 48);
        _cache = new(_supply);
    }

    /// <summary>
    /// Clears the hints that Evaluate adds to the cache from each accepted supply result.
    /// </summary>
    internal void BeginEvaluation() => _cache.ResetHints();

    private AttemperatorThermalCapacity Capacity(SteamStream steam)
    {
        // Steam flow is checked against 0 to 1000 before the cache lookup, so the check runs on
        // cache hits too.
        FeedwaterPumpingParameters.Range(steam.MassFlowKgPerSecond, 0d, 1000d, "steam");
        // The key is the exact pressure alone, so a different steam flow at the same pressure
        // reuses the earlier capacity.
        if (_capacity is not null && _capacityPressure == steam.PressureKpaAbsolute)
            return _capacity;
        AttemperatorThermalCapacity c = _mixer.Capacity(steam, null);
        double outlet = c.MinimumOutletEnthalpyKjPerKg;
        double outletSaturation = Thermodynamics.SeuIf97PrimitiveAdapter
            .EvaluateTemperatureFromPressureEnthalpy(steam.PressureKpaAbsolute, outlet);
        // A negative residual means the minimum outlet enthalpy gives a temperature below the
        // minimum outlet temperature, so the enthalpy bound must be raised.
        double outletResidual = outletSaturation - c.MinimumOutletTemperatureKelvin;
        if (outletResidual < 0d)
        {
            // The upper end of the bracket is the enthalpy plus 1 kJ/kg. If that is still too
            // cold, the method throws instead of widening the bracket.
            double high = outlet + 1d;
            double highResidual = Thermodynamics.SeuIf97PrimitiveAdapter
                .EvaluateTemperatureFromPressureEnthalpy(steam.PressureKpaAbsolute, high) -
                c.MinimumOutletTemperatureKelvin;
            if (highResidual < 0d)
                throw new CondensateWaterSupplyConvergenceException(
                    "Cannot bracket the mixing temperature boundary.");
            int iterations = 0;
            // Each step narrows the bracket toward the enthalpy whose temperature equals the
            // minimum. It stops at 24 steps or when the width reaches 1e-10.
            for (; iterations < 24 && high - outlet > 1e-10; iterations++)
            {
                double trial = SweetwaterCondenserKernel.Trial(outlet, high, outletResidual, highResidual, iterations);
                double trialSaturation = Thermodynamics.SeuIf97PrimitiveAdapter
                    .EvaluateTemperatureFromPressureEnthalpy(steam.PressureKpaAbsolute, trial);
                double residual = trialSaturation - c.MinimumOutletTemperatureKelvin;
                if (residual < 0d)
                {
                    outlet = trial;
                    outletResidual = residual;
                }
                else
                {
                    high = trial;
                    highResidual = residual;
                }

                // An exact zero residual at the upper end ends the search early.
                if (highResidual == 0d) break;
            }
            if (iterations == 24)
                throw new CondensateWaterSupplyConvergenceException(
                    "Mixing boundary exhausted its bounded solve.");
            // The upper end is kept because its residual is non-negative, so the stored enthalpy
            // reaches at least the minimum outlet temperature.
            c = c with { MinimumOutletEnthalpyKjPerKg = high };
        }
        _capacityPressure = steam.PressureKpaAbsolute;
        return _capacity = c;
    }

    internal AttemperatorWaterSupplyResult Evaluate(SteamStream steam,
        Feedwater.FeedwaterManifoldResult feedwater, Feedwater.FeedwaterManifoldInput request,
        double postEconomizerEnthalpy, double availableExtraction)
    {
        AttemperatorThermalCapacity c = Capacity(steam);
        AttemperatorRestriction source = _mixer.SteamRestrictions(steam, c);
        if (!request.SprayEnabled) source |= AttemperatorRestriction.Disabled;
        if (request.SprayOpening == 0d)
            source |= AttemperatorRestriction.ValveClosed;
        // The spray cap is the smaller of the absolute maximum and the ratio times the steam flow.
        // With a maximum of 5, a ratio of 0.2 and steam at 10 kg/s, the cap is 2.
        double maximumSpray = Math.Min(
            _parameters.MaximumSprayMassFlowKgPerSecond,
            _parameters.MaximumWaterSteamRatio * steam.MassFlowKgPerSecond);
        // The kernel is told the path is free only when no restriction flag is set.
        CondensateWaterSupplyResult supply = _supply.Evaluate(
            new CondensateWaterSupplyInput(
                new SweetwaterCondenserInput(request.DrumPressureKpaAbsolute, postEconomizerEnthalpy,
                    feedwater.Hydraulics.Feedwater.MassFlowKgPerSecond,
                    maximumSpray, availableExtraction),
                source == AttemperatorRestriction.None,
                request.SprayOpening, steam.PressureKpaAbsolute, steam.MassFlowKgPerSecond),
            new CondensateMixingBoundary(steam, _mixer, c), _cache);
        _cache.RememberAccepted(supply);
        // A null pressurization result marks the source as unavailable.
        SprayWaterPoint spray = new(steam.PressureKpaAbsolute, request.SprayOpening,
            supply.EffectiveOpening, supply.SprayMassFlowKgPerSecond,
            supply.SprayMassFlowKgPerSecond, supply.SpraySpecificEnthalpyKjPerKg,
            supply.Pressurization?.NozzleInletPressureKpaAbsolute,
            supply.Pressurization is not null,
            supply.Pressurization is not null
                ? SprayWaterSupplyLimit.None
                : SprayWaterSupplyLimit.SourceUnavailable);
        // The kernel's own mix is used when admissible. Otherwise the mixer evaluates the spray
        // point with a factor of 1.
        AttemperatorTrial mixed = supply.Mixing.AdmissibleOutlet is not null
            ? supply.Mixing
            : _mixer.Evaluate(steam, in spray, c, 1d);
        if ((supply.Restrictions & CondensateWaterSupplyRestriction.MixingCapacity) != 0)
            source |= AttemperatorRestriction.ThermalMargin;
        // An enabled spray with an open valve that delivers no flow is flagged as a supply
        // failure.
        if (request.SprayEnabled && request.SprayOpening > 0d &&
            supply.SprayMassFlowKgPerSecond == 0d)
            source |= AttemperatorRestriction.SupplyUnavailable;
        AttemperatorResult result = new(steam,
            new SprayWaterRequest(request.SprayEnabled, request.SprayOpening,
                steam.PressureKpaAbsolute),
            spray, spray,
            mixed.AdmissibleOutlet ?? throw new InvalidOperationException(
                "Condenser supply returned an inadmissible mix."), mixed.Capacity,
            source | mixed.Restrictions, supply.Work.FlowEvaluations,
            supply.Work.FlowEvaluations);
        // Mass must balance within 1e-8 kg/s and energy within 1e-6 kW.
        if (Math.Abs(result.MassResidualKgPerSecond) > 1e-8 ||
            Math.Abs(result.EnergyResidualKw) > 1e-6)
            throw new InvalidOperationException("Condenser mixing failed its conservation gate.");
        return new AttemperatorWaterSupplyResult(result, feedwater, feedwater)
        {
            Source = AttemperatorWaterSupplySource.DrumSteamCondenser,
            Condensate = supply
        };
    }
}
