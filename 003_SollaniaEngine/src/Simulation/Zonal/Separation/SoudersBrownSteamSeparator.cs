/*
 * Sizes and applies a liquid-carryover model for a steam separator operating at one pressure,
 * using saturated-water densities and the Souders-Brown capacity. Evaluate splits an inlet
 * wet-steam flow into drained liquid and a process stream that includes carried-over liquid. It
 * also advances a first-order filtered carryover ratio that lives in SteamSeparationState.
 * ResolveMaximumInletVaporMassFlowKgPerSecond uses the same carryover arithmetic, through
 * EvaluateProcessMassFlowKgPerSecond, to find how much inlet vapor keeps the process flow within a
 * limit. It only reads the state and does not return an updated one.
 */
using Sollania.Engine.Simulation.Zonal.Coupling;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Separation;

/// <summary>
/// Same-pressure saturated-water Souders-Brown separator. It is an explicit state
/// interface, not a Newton quasi-node: the pressure-locked solver cannot observe this
/// internal carryover memory and therefore cannot implicitly ignore its discrete lag.
/// </summary>
public sealed class SoudersBrownSteamSeparator
{
    /// <summary>
    /// Used only by the flooded check, so that rounding noise in an exact induced-equals-available
    /// case is not reported as flooding.
    /// </summary>
    private const double ComparisonTolerance = 1.0e-12;
    /// <summary>
    /// Each bisection step halves the search interval, so after 56 steps it is the process limit
    /// divided by 2^56.
    /// </summary>
    private const int MaximumProcessLimitIterations = 56;
    private readonly SteamSeparationParameters _parameters;

    public SoudersBrownSteamSeparator(SteamSeparationParameters parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        _parameters = parameters;
    }

    public SteamSeparationParameters Parameters => _parameters;

    /// <summary>
    /// Returns the largest inlet vapor flow whose resulting process flow (vapor plus carried-over
    /// liquid) does not exceed maximumProcessMassFlowKgPerSecond, taking the state's filtered ratio
    /// before this step's update.
    /// </summary>
    public double ResolveMaximumInletVaporMassFlowKgPerSecond(
        double pressureKpaAbsolute,
        double nominalInletVaporQualityFraction,
        double macroStepSeconds,
        double maximumProcessMassFlowKgPerSecond,
        SteamSeparationState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        if (!double.IsFinite(pressureKpaAbsolute) || pressureKpaAbsolute <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(pressureKpaAbsolute));
        }
        if (!double.IsFinite(nominalInletVaporQualityFraction)
            || nominalInletVaporQualityFraction <= 0.0
            || nominalInletVaporQualityFraction > 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(nominalInletVaporQualityFraction));
        }
        if (!double.IsFinite(macroStepSeconds) || macroStepSeconds <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(macroStepSeconds));
        }
        if (!double.IsFinite(maximumProcessMassFlowKgPerSecond)
            || maximumProcessMassFlowKgPerSecond < 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumProcessMassFlowKgPerSecond));
        }
        // A zero limit admits no vapor, so the search and property lookup are skipped.
        if (maximumProcessMassFlowKgPerSecond == 0.0) return 0.0;

        var saturated = SaturatedWaterProperties.AtPressure(pressureKpaAbsolute);
        double liquidDensity = 1.0 / saturated.LiquidSpecificVolumeCubicMetresPerKg;
        double vaporDensity = 1.0 / saturated.VaporSpecificVolumeCubicMetresPerKg;
        // Souders-Brown velocity K·sqrt((ρl−ρv)/ρv); the Max clamps a negative density difference
        // to zero velocity rather than taking the root of a negative number.
        double soudersBrownVelocity = _parameters.SoudersBrownCoefficientMetresPerSecond
            * Math.Sqrt(Math.Max(0.0, (liquidDensity - vaporDensity) / vaporDensity));
        double soudersBrownVaporCapacity = vaporDensity * _parameters.EffectiveAreaSquareMetres
            * soudersBrownVelocity;
        // First-order filter weight: when macroStepSeconds equals the time constant, decay is
        // about 0.368, so about 63% of the step moves toward the new target ratio.
        double decay = Math.Exp(-macroStepSeconds / _parameters.CarryoverTimeConstantSeconds);

        // If the process limit itself is admissible as inlet vapor flow, no search is needed.
        double high = maximumProcessMassFlowKgPerSecond;
        if (EvaluateProcessMassFlowKgPerSecond(
                high,
                nominalInletVaporQualityFraction,
                soudersBrownVaporCapacity,
                decay,
                state.FilteredCarryoverLiquidToVaporRatio) <= maximumProcessMassFlowKgPerSecond)
        {
            return high;
        }

        // Zero inlet vapor always gives zero process flow, so low starts feasible and stays
        // feasible, because it only moves to candidates that met the limit.
        double low = 0.0;
        for (int iteration = 0; iteration < MaximumProcessLimitIterations; iteration++)
        {
            double candidate = 0.5 * (low + high);
            double candidateProcessFlow = EvaluateProcessMassFlowKgPerSecond(
                candidate,
                nominalInletVaporQualityFraction,
                soudersBrownVaporCapacity,
                decay,
                state.FilteredCarryoverLiquidToVaporRatio);
            // This bisection assumes process flow rises with inlet vapor flow; low keeps the best
            // feasible value and high the smallest known infeasible one.
            if (candidateProcessFlow <= maximumProcessMassFlowKgPerSecond) low = candidate;
            else high = candidate;
        }

        return low;
    }

    /// <summary>
    /// Returns both the incoming and updated state; the input state object is not changed, so the
    /// caller must keep updatedState for the next step.
    /// </summary>
    public SteamSeparationResult Evaluate(
        SteamSeparationInput input,
        SteamSeparationState state)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(state);

        var saturated = SaturatedWaterProperties.AtPressure(
            input.WetSteamIn.PressureKpaAbsolute);
        double liquidDensity = 1.0 / saturated.LiquidSpecificVolumeCubicMetresPerKg;
        double vaporDensity = 1.0 / saturated.VaporSpecificVolumeCubicMetresPerKg;
        // Total wet-steam mass is divided by vapor density here, so utilization ends up as total
        // inlet mass flow over vapor capacity, matching the helper below.
        double superficialVelocity = input.WetSteamIn.MassFlowKgPerSecond
            / (vaporDensity * _parameters.EffectiveAreaSquareMetres);
        double soudersBrownVelocity = _parameters.SoudersBrownCoefficientMetresPerSecond
            * Math.Sqrt(Math.Max(0.0, (liquidDensity - vaporDensity) / vaporDensity));
        double vaporCapacity = vaporDensity * _parameters.EffectiveAreaSquareMetres
            * soudersBrownVelocity;
        double utilization = soudersBrownVelocity > 0.0
            ? superficialVelocity / soudersBrownVelocity
            : 0.0;
        // Carryover target is zero until utilization reaches 1. For example, utilization 2 with
        // exponent 2 gives severity·(4−1) = 3·severity kg liquid per kg vapor.
        double indeterminateLiquidPerKgVapor = _parameters.CarryoverSeverity
            * Math.Max(0.0,
                Math.Pow(utilization, _parameters.CarryoverExponent) - 1.0);
        double decay = Math.Exp(
            -input.MacroStepSeconds / _parameters.CarryoverTimeConstantSeconds);
        // The filter blends the previous ratio with this step's target, so carryover lags changes
        // in load by roughly the time constant.
        double updatedFilteredRatio = decay * state.FilteredCarryoverLiquidToVaporRatio
            + (1.0 - decay) * indeterminateLiquidPerKgVapor;
        var updatedState = new SteamSeparationState(updatedFilteredRatio);

        double inducedLiquidMass = input.InletVaporMassFlowKgPerSecond * updatedFilteredRatio;
        // Carryover cannot exceed the liquid actually present; any excess demand is what the
        // flooded flag reports.
        double carriedOverLiquid = Math.Min(
            input.InletLiquidMassFlowKgPerSecond,
            inducedLiquidMass);
        double drainedLiquid = Math.Max(
            0.0,
            input.InletLiquidMassFlowKgPerSecond - carriedOverLiquid);
        double processVapor = input.InletVaporMassFlowKgPerSecond + carriedOverLiquid;
        // The process stream's quality is inlet vapor over vapor plus carryover. For example, 10
        // kg/s vapor with 2 kg/s carryover gives 12 kg/s at quality about 0.833; no flow gives
        // null.
        SteamStream? processSteam = processVapor > 0.0
            ? SteamStream.CreateSaturatedMixture(
                processVapor,
                input.WetSteamIn.PressureKpaAbsolute,
                input.InletVaporMassFlowKgPerSecond / processVapor)
            : null;
        bool flooded = inducedLiquidMass > input.InletLiquidMassFlowKgPerSecond
            + ComparisonTolerance;

        return new SteamSeparationResult(
            input,
            state,
            updatedState,
            liquidDensity,
            vaporDensity,
            superficialVelocity,
            soudersBrownVelocity,
            vaporCapacity,
            utilization,
            indeterminateLiquidPerKgVapor,
            inducedLiquidMass,
            carriedOverLiquid,
            drainedLiquid,
            flooded,
            processSteam,
            saturated.LiquidSpecificEnthalpyKjPerKg);
    }

    /// <summary>
    /// Repeats Evaluate's carryover arithmetic, but derives inlet liquid from the nominal quality.
    /// For example, 10 kg/s vapor at quality 0.5 gives a 20 kg/s total and 10 kg/s liquid.
    /// </summary>
    private double EvaluateProcessMassFlowKgPerSecond(
        double inletVaporMassFlowKgPerSecond,
        double nominalInletVaporQualityFraction,
        double soudersBrownVaporCapacityKgPerSecond,
        double decay,
        double filteredCarryoverRatioBefore)
    {
        // Also stops the division and Pow below from acting on a zero or negative trial flow
        // during bisection.
        if (inletVaporMassFlowKgPerSecond <= 0.0) return 0.0;

        double nominalInletFlow = inletVaporMassFlowKgPerSecond
            / nominalInletVaporQualityFraction;
        double inducedLiquidMass = Math.Max(
            0.0,
            nominalInletFlow - inletVaporMassFlowKgPerSecond);
        // The zero-capacity branch yields zero utilization and therefore no carryover, as in
        // Evaluate.
        double utilization = soudersBrownVaporCapacityKgPerSecond > 0.0
            ? nominalInletFlow / soudersBrownVaporCapacityKgPerSecond
            : 0.0;
        double indeterminateLiquidPerKgVapor = _parameters.CarryoverSeverity
            * Math.Max(0.0,
                Math.Pow(utilization, _parameters.CarryoverExponent) - 1.0);
        double updatedFilteredRatio = decay * filteredCarryoverRatioBefore
            + (1.0 - decay) * indeterminateLiquidPerKgVapor;
        double carriedOverLiquid = Math.Min(
            inducedLiquidMass,
            inletVaporMassFlowKgPerSecond * updatedFilteredRatio);

        return inletVaporMassFlowKgPerSecond + carriedOverLiquid;
    }
}
