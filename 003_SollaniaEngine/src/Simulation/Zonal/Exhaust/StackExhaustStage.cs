/*
 * Computes, for one time step, how much heat hot exhaust gas hands to the stack shell and how much
 * the shell then loses to ambient, solving both as one coupled balance. Evaluate validates its
 * inputs and finds the gas-to-shell power by bisection on a residual that compares each candidate
 * power with the conductance times the gas-exit-to-shell temperature gap it produces. It then caps
 * that power so the gas does not leave below the configured minimum exit temperature. The capped
 * power sets the outgoing gas enthalpy and the new shell temperature through an implicit shell
 * energy balance, and each bound or cap that takes effect is recorded as a ThermalClamp in the
 * result. The stage holds only configuration; the shell node is passed in and returned each step,
 * starting from CreateInitialShellState.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Exhaust;

/// <summary>
/// Evaluates hot-gas-to-stack-shell heat transfer and stack-shell-to-ambient loss within one coupled
/// transaction displacement.
/// </summary>
public sealed class StackExhaustStage
{
    /// <summary>
    /// Power from the coupled solve and the number of bisection steps taken; the count is zero
    /// whenever a bracket end or an early exit decides the power without iterating.
    /// </summary>
    private readonly record struct StackPowerSolveOutcome(double PowerKw, int IterationCount);

    /// <summary>
    /// The shell temperature solve rejects or lifts results below the node's energy reference,
    /// which is this value for nodes created here.
    /// </summary>
    private const double AbsoluteEnergyReferenceTemperatureKelvin = 0.0;
    private const int MaximumSolveIterations = 64;
    /// <summary>
    /// Relative to the initial bracket width; in exact halving, shrinking a bracket to 1e-10 of its
    /// width takes 34 steps, inside the 64-step limit.
    /// </summary>
    private const double PowerSolveRelativeTolerance = 1.0e-10;
    /// <summary>
    /// Hot-gas temperature domain: the minimum exit temperature must lie inside it, and the upper
    /// value also bounds how far the shell may heat the gas in the solve.
    /// </summary>
    private const double MinimumGasTemperatureKelvin = 298.15;
    private const double MaximumGasTemperatureKelvin = 2500.0;

    /// <summary>
    /// Kept so each incoming shell node can be checked against the configured capacity.
    /// </summary>
    private readonly double _shellHeatCapacityKjPerKelvin;
    private readonly double _gasToShellConductanceKwPerKelvin;
    private readonly double _shellLossConductanceKwPerKelvin;
    private readonly double _initialShellTemperatureKelvin;
    private readonly double _minimumExitTemperatureKelvin;
    /// <summary>
    /// Only validated and passed through to the result; no calculation in this class reads it.
    /// </summary>
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>Initializes an exhaust stage for one configured exhaust path.</summary>
    public StackExhaustStage(
        ZonalStackConfiguration configuration,
        double initialShellTemperatureKelvin,
        double minimumBalanceReferencePowerKw)
    {
        // Both conductances may be zero, which switches off gas-to-shell transfer or shell loss;
        // the capacity must be positive because the shell solve divides by it.
        ArgumentNullException.ThrowIfNull(configuration);
        RequirePositiveFinite(
            configuration.ShellHeatCapacityKjPerKelvin,
            nameof(configuration.ShellHeatCapacityKjPerKelvin));
        RequireNonNegativeFinite(
            configuration.GasToShellConductanceKwPerKelvin,
            nameof(configuration.GasToShellConductanceKwPerKelvin));
        RequireNonNegativeFinite(
            configuration.ShellLossConductanceKwPerKelvin,
            nameof(configuration.ShellLossConductanceKwPerKelvin));
        RequirePositiveFinite(
            initialShellTemperatureKelvin,
            nameof(initialShellTemperatureKelvin));
        RequirePositiveFinite(
            configuration.MinimumExitTemperatureKelvin,
            nameof(configuration.MinimumExitTemperatureKelvin));

        // Being positive is not enough: 200 K passes the check above but is rejected here.
        if (configuration.MinimumExitTemperatureKelvin < MinimumGasTemperatureKelvin
            || configuration.MinimumExitTemperatureKelvin > MaximumGasTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(
                nameof(configuration),
                configuration.MinimumExitTemperatureKelvin,
                "Minimum exit temperature must be inside the hot-gas temperature domain.");
        }

        RequirePositiveFinite(
            minimumBalanceReferencePowerKw,
            nameof(minimumBalanceReferencePowerKw));

        _shellHeatCapacityKjPerKelvin = configuration.ShellHeatCapacityKjPerKelvin;
        _gasToShellConductanceKwPerKelvin = configuration.GasToShellConductanceKwPerKelvin;
        _shellLossConductanceKwPerKelvin = configuration.ShellLossConductanceKwPerKelvin;
        _initialShellTemperatureKelvin = initialShellTemperatureKelvin;
        _minimumExitTemperatureKelvin = configuration.MinimumExitTemperatureKelvin;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
    }

    /// <summary>Creates the initial retained stack-shell node.</summary>
    public ThermalNodeState CreateInitialShellState()
    {
        // Uses the configured capacity, which ValidateShellNode later demands of every node passed
        // to Evaluate.
        return new ThermalNodeState(
            ThermalNodeId.StackShell,
            _shellHeatCapacityKjPerKelvin,
            AbsoluteEnergyReferenceTemperatureKelvin,
            _initialShellTemperatureKelvin);
    }

    /// <summary>
    /// Evaluates coupled hot-gas cooling, stack-shell energy storage, and stack-shell-to-ambient loss.
    /// </summary>
    public StackExhaustResult Evaluate(
        double stepSeconds,
        HotGasStream gasIn,
        double ambientTemperatureKelvin,
        ThermalNodeState shellNodeIn)
    {
        RequirePositiveFinite(stepSeconds, nameof(stepSeconds));
        ArgumentNullException.ThrowIfNull(gasIn);
        RequirePositiveFinite(ambientTemperatureKelvin, nameof(ambientTemperatureKelvin));
        // Rejects a node for another thermal node or with a capacity that differs from this
        // configuration.
        ValidateShellNode(shellNodeIn);

        // The coupled solve and then the exit-temperature cap append clamps here, in that order.
        var clampsBuilder = ImmutableArray.CreateBuilder<ThermalClamp>();
        var powerOutcome = SolveUnconstrainedGasToShellPower(
            stepSeconds,
            gasIn,
            ambientTemperatureKelvin,
            shellNodeIn,
            clampsBuilder);
        // The cap runs after the solve, so the shell temperature below comes from the capped
        // power; when the cap binds, the coupling residual at that power is no longer zero, and
        // the result keeps both the solved and the applied power.
        var gasToShellPowerKw = ApplyMinimumExitPolicy(
            gasIn,
            powerOutcome.PowerKw,
            clampsBuilder);
        var gasOut = CreateGasOut(gasIn, gasToShellPowerKw);
        var shellTemperatureKelvin = CalculateShellTemperatureKelvin(
            stepSeconds,
            gasToShellPowerKw,
            ambientTemperatureKelvin,
            shellNodeIn);
        var shellNodeOut = shellNodeIn.WithTemperatureKelvin(shellTemperatureKelvin);
        // Matches the shell solve, which applies loss only when the new shell temperature is above
        // ambient.
        var shellLossPowerKw = _shellLossConductanceKwPerKelvin
                               * Math.Max(0.0, shellTemperatureKelvin - ambientTemperatureKelvin);
        // Taken from the node's own stored-energy change across the step rather than from power
        // minus loss.
        var shellStorageRateKw =
            (shellNodeOut.StoredEnergyKj - shellNodeIn.StoredEnergyKj) / stepSeconds;

        return new StackExhaustResult(
            gasIn,
            gasOut,
            shellNodeIn,
            shellNodeOut,
            _minimumExitTemperatureKelvin,
            powerOutcome.PowerKw,
            gasToShellPowerKw,
            shellLossPowerKw,
            shellStorageRateKw,
            clampsBuilder.ToImmutable(),
            powerOutcome.IterationCount,
            _minimumBalanceReferencePowerKw);
    }

    /// <summary>
    /// Finds P where P equals the conductance times (gas exit temperature at P minus shell
    /// temperature at P); positive P cools the gas, negative P lets the shell heat it.
    /// </summary>
    private StackPowerSolveOutcome SolveUnconstrainedGasToShellPower(
        double stepSeconds,
        HotGasStream gasIn,
        double ambientTemperatureKelvin,
        ThermalNodeState shellNodeIn,
        ImmutableArray<ThermalClamp>.Builder clamps)
    {
        // No conductance or no active gas means no transfer, so no bracket is built and no clamp
        // is recorded.
        if (_gasToShellConductanceKwPerKelvin == 0.0)
            return new StackPowerSolveOutcome(0.0, 0);

        if (!gasIn.IsActive)
            return new StackPowerSolveOutcome(0.0, 0);

        // For gas below the ceiling this lower bound is negative: the enthalpy the gas would gain
        // if the shell heated it up to the maximum gas temperature.
        var absoluteCeilingStream = gasIn.WithTemperatureKelvin(
            MaximumGasTemperatureKelvin);
        var coolingLimitKw =
            gasIn.EnthalpyFlowKw - absoluteCeilingStream.EnthalpyFlowKw;
        // Second lower bound: giving back the shell's whole stored energy within this step; the
        // less negative of the two binds.
        var maximumShellStorageKw =
            -shellNodeIn.StoredEnergyKj / stepSeconds;
        var lowerPowerKw = Math.Max(coolingLimitKw, maximumShellStorageKw);
        var upperPowerKw = gasIn.MaximumCoolingPowerKw;

        var residualAtLower = CalculateCouplingResidualKw(
            stepSeconds,
            lowerPowerKw,
            gasIn,
            ambientTemperatureKelvin,
            shellNodeIn);
        var residualAtUpper = CalculateCouplingResidualKw(
            stepSeconds,
            upperPowerKw,
            gasIn,
            ambientTemperatureKelvin,
            shellNodeIn);

        // The bisection treats the residual as rising with P, so a non-negative residual here puts
        // the root at or below the lower end; the power is pinned there and the clamp names
        // whichever lower bound was binding. Lower minus residual is the driving power the
        // conductance would ask for at that end.
        if (residualAtLower >= 0.0)
        {
            var isStorageLimited = maximumShellStorageKw >= coolingLimitKw;
            clamps.Add(new ThermalClamp(
                isStorageLimited
                    ? ThermalStageId.StackShell
                    : ThermalStageId.StackExhaust,
                isStorageLimited
                    ? ThermalClampReason.AvailableEnergy
                    : ThermalClampReason.MaximumTemperature,
                ThermalQuantityUnit.Kilowatts,
                lowerPowerKw - residualAtLower,
                lowerPowerKw,
                lowerPowerKw));
            return new StackPowerSolveOutcome(lowerPowerKw, 0);
        }

        // Likewise a non-positive residual at the upper end pins the power to
        // MaximumCoolingPowerKw, recorded as an available-energy clamp.
        if (residualAtUpper <= 0.0)
        {
            clamps.Add(new ThermalClamp(
                ThermalStageId.StackExhaust,
                ThermalClampReason.AvailableEnergy,
                ThermalQuantityUnit.Kilowatts,
                upperPowerKw - residualAtUpper,
                upperPowerKw,
                upperPowerKw));
            return new StackPowerSolveOutcome(upperPowerKw, 0);
        }

        // Only reached with residualAtLower below zero and residualAtUpper above it, so the two
        // ends differ.
        var initialWidth = upperPowerKw - lowerPowerKw;
        var absoluteTolerance = PowerSolveRelativeTolerance * initialWidth;
        var iterationCount = 0;

        for (; iterationCount < MaximumSolveIterations; ++iterationCount)
        {
            var candidatePowerKw = 0.5 * (lowerPowerKw + upperPowerKw);
            var candidateResidualKw = CalculateCouplingResidualKw(
                stepSeconds,
                candidatePowerKw,
                gasIn,
                ambientTemperatureKelvin,
                shellNodeIn);

            // A negative residual means the temperature gap would drive more than the candidate,
            // so the root lies above the midpoint.
            if (candidateResidualKw < 0.0)
                lowerPowerKw = candidatePowerKw;
            else
                upperPowerKw = candidatePowerKw;

            if (upperPowerKw - lowerPowerKw <= absoluteTolerance)
            {
                // break skips the loop increment, so the step that just converged is counted here.
                ++iterationCount;
                break;
            }
        }

        // Reached when 64 halvings left the bracket wider than tolerance, for example if the
        // midpoint stops changing in floating point; the remaining width is recorded and the
        // midpoint is still returned.
        if (upperPowerKw - lowerPowerKw > absoluteTolerance)
        {
            clamps.Add(new ThermalClamp(
                ThermalStageId.StackShell,
                ThermalClampReason.IterationLimit,
                ThermalQuantityUnit.Kilowatts,
                upperPowerKw - lowerPowerKw,
                upperPowerKw - lowerPowerKw,
                absoluteTolerance));
        }

        return new StackPowerSolveOutcome(
            0.5 * (lowerPowerKw + upperPowerKw),
            iterationCount);
    }

    /// <summary>
    /// Caps power at the enthalpy drop from inlet to minimum exit temperature. Example: with a 40
    /// kW drop and 55 kW requested, 40 kW is applied and a clamp records 55, 40 and 40.
    /// </summary>
    private double ApplyMinimumExitPolicy(
        HotGasStream gasIn,
        double requestedGasToShellPowerKw,
        ImmutableArray<ThermalClamp>.Builder clamps)
    {
        // Gas already at or below the minimum gets a zero limit, which removes any cooling but
        // leaves a negative, shell-to-gas power untouched.
        var maximumMinimumFloorPowerKw = gasIn.TemperatureKelvin <= _minimumExitTemperatureKelvin
            ? 0.0
            : gasIn.EnthalpyFlowKw
              - gasIn.WithTemperatureKelvin(_minimumExitTemperatureKelvin).EnthalpyFlowKw;
        var gasToShellPowerKw = Math.Min(
            requestedGasToShellPowerKw,
            maximumMinimumFloorPowerKw);
        // Differences at rounding level, 1e-12 of the larger magnitude, do not count as a cap.
        var comparisonScale = 1.0e-12 * Math.Max(
            Math.Abs(requestedGasToShellPowerKw),
            Math.Abs(maximumMinimumFloorPowerKw));

        if (gasToShellPowerKw < requestedGasToShellPowerKw - comparisonScale)
        {
            clamps.Add(new ThermalClamp(
                ThermalStageId.StackExhaust,
                ThermalClampReason.MinimumStackExitTemperature,
                ThermalQuantityUnit.Kilowatts,
                requestedGasToShellPowerKw,
                gasToShellPowerKw,
                maximumMinimumFloorPowerKw));
        }

        return gasToShellPowerKw;
    }

    /// <summary>
    /// A positive residual means the candidate exceeds what its own resulting temperature gap would
    /// drive.
    /// </summary>
    private double CalculateCouplingResidualKw(
        double stepSeconds,
        double candidatePowerKw,
        HotGasStream gasIn,
        double ambientTemperatureKelvin,
        ThermalNodeState shellNodeIn)
    {
        var gasOut = CreateGasOut(gasIn, candidatePowerKw);
        var shellTemperatureKelvin = CalculateShellTemperatureKelvin(
            stepSeconds,
            candidatePowerKw,
            ambientTemperatureKelvin,
            shellNodeIn);
        var gasSideDrivingPowerKw = _gasToShellConductanceKwPerKelvin
                                    * (gasOut.TemperatureKelvin - shellTemperatureKelvin);
        return candidatePowerKw - gasSideDrivingPowerKw;
    }

    /// <summary>
    /// Implicit step: C/dt·(T − T0) = P − UA·max(0, T − Tamb). Example: C = 100 kJ/K, dt = 10 s, T0
    /// = 300 K, Tamb = 290 K, UA = 1 kW/K, P = 50 kW takes the else branch, giving T = 3340 / 11 ≈
    /// 303.6 K, with 36.4 kW stored and 13.6 kW lost.
    /// </summary>
    private double CalculateShellTemperatureKelvin(
        double stepSeconds,
        double netInputPowerKw,
        double ambientTemperatureKelvin,
        ThermalNodeState shellNodeIn)
    {
        var capacityRateKw =
            shellNodeIn.HeatCapacityKjPerKelvin / stepSeconds;
        // Power that brings the shell exactly to ambient; at or below it the new temperature stays
        // at or below ambient, so no loss term applies.
        var capacitySideMaximumPowerKw =
            capacityRateKw
            * (ambientTemperatureKelvin - shellNodeIn.TemperatureKelvin);

        double candidateTemperatureKelvin;

        if (netInputPowerKw <= capacitySideMaximumPowerKw)
        {
            candidateTemperatureKelvin =
                shellNodeIn.TemperatureKelvin
                + (netInputPowerKw / capacityRateKw);
        }
        else
        {
            candidateTemperatureKelvin =
                (netInputPowerKw
                 + capacityRateKw * shellNodeIn.TemperatureKelvin
                 + _shellLossConductanceKwPerKelvin
                 * ambientTemperatureKelvin)
                / (capacityRateKw + _shellLossConductanceKwPerKelvin);
        }

        // Results a rounding error below the energy reference are lifted to it; anything lower, or
        // non-finite, throws.
        var comparisonScale = Math.Max(
            1.0e-12,
            1.0e-12 * Math.Max(
                Math.Abs(shellNodeIn.TemperatureKelvin),
                Math.Abs(shellNodeIn.EnergyReferenceTemperatureKelvin)));
        if (!double.IsFinite(candidateTemperatureKelvin)
            || candidateTemperatureKelvin
            < shellNodeIn.EnergyReferenceTemperatureKelvin - comparisonScale)
        {
            throw new InvalidOperationException(
                "The stack-shell balance produced an invalid temperature.");
        }

        return Math.Max(
            candidateTemperatureKelvin,
            shellNodeIn.EnergyReferenceTemperatureKelvin);
    }

    private static HotGasStream CreateGasOut(
        HotGasStream gasIn,
        double gasToShellPowerKw)
    {
        // Inactive gas passes through unchanged whatever power is given.
        if (!gasIn.IsActive)
            return gasIn;

        var enthalpyFlowKw =
            gasIn.EnthalpyFlowKw - gasToShellPowerKw;
        return gasIn.WithEnthalpyFlowKw(enthalpyFlowKw);
    }

    private void ValidateShellNode(ThermalNodeState shellNode)
    {
        ArgumentNullException.ThrowIfNull(shellNode);

        if (shellNode.NodeId != ThermalNodeId.StackShell)
        {
            throw new ArgumentException(
                "The shell node must use ThermalNodeId.StackShell.",
                nameof(shellNode));
        }

        // Relative tolerance of 1e-12 on the configured capacity, with an absolute floor of 1e-12
        // kJ/K.
        var comparisonScale = Math.Max(
            1.0e-12,
            1.0e-12 * _shellHeatCapacityKjPerKelvin);

        if (Math.Abs(
                shellNode.HeatCapacityKjPerKelvin
                - _shellHeatCapacityKjPerKelvin)
            > comparisonScale)
        {
            throw new ArgumentException(
                "The shell-node capacity must match the stack configuration.",
                nameof(shellNode));
        }
    }

    private static void RequireNonNegativeFinite(
        double value,
        string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    private static void RequirePositiveFinite(
        double value,
        string parameterName)
    {
        // Runs the non-negative check first, so NaN, infinities and negatives get that message and
        // only exact zero reaches the check below.
        RequireNonNegativeFinite(value, parameterName);

        if (value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be greater than zero.");
        }
    }
}
