/*
 * Advances one superheater bank's metal temperature over a time step by solving an implicit energy
 * balance: power stored in the metal equals gas-to-metal power minus metal-to-steam power, both
 * taken at the new temperature. Evaluate scales the steam-side conductance for wet inlet steam and
 * tries closed-form candidates first. If none fits, it brackets the root between the node's
 * energy-reference temperature and the metal limit and refines it with a guarded false-position
 * search. Each trial temperature passes through CalculateTransferTerms, which clamps every power
 * and records why, and through CalculateSolveResidualPowerKw, so the accepted temperature and the
 * reported powers come from the same terms.
 */
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Zones;

/// <summary>
/// Steps one superheater bank metal node with an implicit metal-temperature closure.
/// </summary>
internal sealed class SuperheaterMetalKernel
{
    /// <summary>
    /// Cap on the false-position/bisection attempts in Evaluate; using them all without closing the
    /// balance throws.
    /// </summary>
    private const int MaximumMetalSolveIterations = 64;
    /// <summary>
    /// Relative tolerance applied to powers in ApplyPowerLimit and to heat capacity in Validate.
    /// </summary>
    private const double TemperatureComparisonRelativeTolerance = 1.0e-12;

    private readonly ThermalStageId _stageId;
    private readonly ThermalNodeId _metalNodeId;
    /// <summary>
    /// Gas-side conductance; zero turns off gas heating of the metal.
    /// </summary>
    private readonly double _gasToMetalConductanceKwPerKelvin;
    /// <summary>
    /// Conductance for dry steam; Evaluate multiplies it by the wet-steam fraction before any use.
    /// </summary>
    private readonly double _metalToSteamConductanceKwPerKelvin;
    private readonly double _metalHeatCapacityKjPerKelvin;
    /// <summary>
    /// Added to the steam outlet temperature to form one of the floors below which the hot gas may
    /// not be cooled.
    /// </summary>
    private readonly double _minimumApproachKelvin;
    private readonly double _maximumSteamOutletTemperatureKelvin;
    private readonly double _maximumMetalTemperatureKelvin;
    /// <summary>
    /// Inlet vapor quality at and above which the steam-side conductance is not reduced.
    /// </summary>
    private readonly double _minimumInletVaporQuality;
    private readonly double _wetConductanceExponent;
    private readonly double _minimumConductanceFraction;
    /// <summary>
    /// Looser tolerance checked on every returned result; Evaluate solves to a tighter tolerance
    /// derived from it.
    /// </summary>
    private readonly double _unitBalanceAbsoluteToleranceKw;
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>Initializes the kernel for one configured superheater bank.</summary>
    public SuperheaterMetalKernel(
        ThermalStageId stageId,
        ThermalNodeId metalNodeId,
        ZonalSuperheaterStageConfiguration configuration,
        double unitBalanceAbsoluteToleranceKw,
        double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ValidateIdentity(stageId, metalNodeId);
        // Zero conductances are accepted and turn off that side's transfer. Heat capacity must be
        // positive because Evaluate divides by the per-step capacity.
        RequireNonNegativeFinite(configuration.GasToMetalConductanceKwPerKelvin, nameof(configuration.GasToMetalConductanceKwPerKelvin));
        RequireNonNegativeFinite(configuration.MetalToSteamConductanceKwPerKelvin, nameof(configuration.MetalToSteamConductanceKwPerKelvin));
        RequirePositiveFinite(configuration.MetalHeatCapacityKjPerKelvin, nameof(configuration.MetalHeatCapacityKjPerKelvin));
        RequireNonNegativeFinite(configuration.MinimumApproachKelvin, nameof(configuration.MinimumApproachKelvin));
        RequirePositiveFinite(configuration.MaximumSteamOutletTemperatureKelvin, nameof(configuration.MaximumSteamOutletTemperatureKelvin));
        RequirePositiveFinite(configuration.MaximumMetalTemperatureKelvin, nameof(configuration.MaximumMetalTemperatureKelvin));
        // The steam-side cap uses the lower of the steam outlet limit and the metal temperature,
        // so this ordering keeps the steam limit reachable.
        if (configuration.MaximumMetalTemperatureKelvin < configuration.MaximumSteamOutletTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(
                nameof(configuration),
                "The metal-temperature limit must not be below the steam outlet-temperature limit.");
        }

        RequireClosedFraction(configuration.MinimumInletVaporQuality, nameof(configuration.MinimumInletVaporQuality));
        RequirePositiveFinite(configuration.WetConductanceExponent, nameof(configuration.WetConductanceExponent));
        RequireClosedFraction(configuration.MinimumConductanceFraction, nameof(configuration.MinimumConductanceFraction));
        RequirePositiveFinite(unitBalanceAbsoluteToleranceKw, nameof(unitBalanceAbsoluteToleranceKw));
        RequirePositiveFinite(minimumBalanceReferencePowerKw, nameof(minimumBalanceReferencePowerKw));

        _stageId = stageId;
        _metalNodeId = metalNodeId;
        _gasToMetalConductanceKwPerKelvin = configuration.GasToMetalConductanceKwPerKelvin;
        _metalToSteamConductanceKwPerKelvin = configuration.MetalToSteamConductanceKwPerKelvin;
        _metalHeatCapacityKjPerKelvin = configuration.MetalHeatCapacityKjPerKelvin;
        _minimumApproachKelvin = configuration.MinimumApproachKelvin;
        _maximumSteamOutletTemperatureKelvin = configuration.MaximumSteamOutletTemperatureKelvin;
        _maximumMetalTemperatureKelvin = configuration.MaximumMetalTemperatureKelvin;
        _minimumInletVaporQuality = configuration.MinimumInletVaporQuality;
        _wetConductanceExponent = configuration.WetConductanceExponent;
        _minimumConductanceFraction = configuration.MinimumConductanceFraction;
        _unitBalanceAbsoluteToleranceKw = unitBalanceAbsoluteToleranceKw;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
    }

    /// <summary>Creates the initial metal node at a non-negative manufactured enthalpy.</summary>
    public ThermalNodeState CreateInitialState(double ambientTemperatureKelvin)
    {
        RequirePositiveFinite(ambientTemperatureKelvin, nameof(ambientTemperatureKelvin));
        // The ambient value becomes the node's starting temperature, so it must also pass the
        // upper-limit check in Validate.
        if (ambientTemperatureKelvin > _maximumMetalTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(
                nameof(ambientTemperatureKelvin),
                ambientTemperatureKelvin,
                "Ambient temperature exceeds the configured metal-temperature limit.");
        }

        // The zero reference temperature becomes the lower end of the bracket that Evaluate
        // searches, because Evaluate reads EnergyReferenceTemperatureKelvin from the node.
        return new ThermalNodeState(
            _metalNodeId,
            _metalHeatCapacityKjPerKelvin,
            energyReferenceTemperatureKelvin: 0.0d,
            temperatureKelvin: ambientTemperatureKelvin);
    }

    /// <summary>Closes and applies one metal-temperature transaction.</summary>
    public SuperheaterMetalKernelResult Evaluate(in SuperheaterMetalKernelInput input)
    {
        Validate(input);
        // Computed once per call, so every trial temperature below uses the same effective
        // conductance.
        double conductanceFraction = CalculateConductanceFraction(input.SteamIn);
        double effectiveConductance = _metalToSteamConductanceKwPerKelvin * conductanceFraction;
        // Each flag is true only when that side would actually move heat at the incoming metal
        // temperature.
        bool gasActive = input.GasIn.IsActive
                         && _gasToMetalConductanceKwPerKelvin > 0.0d
                         && input.GasIn.TemperatureKelvin > input.MetalNodeIn.TemperatureKelvin;
        bool steamActive = input.SteamIn.MassFlowKgPerSecond > 0.0d
                           && effectiveConductance > 0.0d
                           && input.MetalNodeIn.TemperatureKelvin > input.SteamIn.TemperatureKelvin;
        // If neither side can transfer heat and the terms at the current temperature confirm zero
        // power, the temperature is returned unchanged without solving. Otherwise control falls
        // through to the general path.
        if (!gasActive && !steamActive)
        {
            TransferTerms inactiveTerms = CalculateTransferTerms(input, input.MetalNodeIn.TemperatureKelvin, effectiveConductance);
            if (inactiveTerms.GasToMetalPowerKw == 0.0d && inactiveTerms.MetalToSteamPowerKw == 0.0d)
            {
                return CreateResult(input, conductanceFraction, effectiveConductance, input.MetalNodeIn.TemperatureKelvin,
                    inactiveTerms, usedAnalyticSolution: true, metalMaximumTemperatureLimited: false, iterationCount: 0);
            }
        }

        // Per-step heat capacity in kW per kelvin; dividing by the validated positive StepSeconds
        // makes stored energy comparable with the conductances.
        double quasiCapacity = input.MetalNodeIn.HeatCapacityKjPerKelvin / input.StepSeconds;
        double gasCoefficient = input.GasIn.IsActive ? _gasToMetalConductanceKwPerKelvin : 0.0d;
        double steamCoefficient = input.SteamIn.MassFlowKgPerSecond > 0.0d ? effectiveConductance : 0.0d;
        double coefficientSum = quasiCapacity + gasCoefficient + steamCoefficient;
        // Backward-Euler solution of the unclamped linear balance, a weighted mean of the old
        // metal, gas and steam temperatures. Example: 100 kJ/K over 1 s gives 100 kW/K; old metal
        // 600 K, gas 1000 K at 10 kW/K and steam 500 K at 20 kW/K give 80000/130 ≈ 615.38 K, where
        // stored 1538 kW equals gas 3846 kW minus steam 2308 kW.
        double candidateTemperature = (
            quasiCapacity * input.MetalNodeIn.TemperatureKelvin
            + gasCoefficient * input.GasIn.TemperatureKelvin
            + steamCoefficient * input.SteamIn.TemperatureKelvin) / coefficientSum;

        // The weighted candidate is accepted only when no transfer is clamped and it closes the balance.
        double balanceToleranceKw = Math.Min(0.1d * _unitBalanceAbsoluteToleranceKw, 0.001d);
        // The solve tolerance is a tenth of the unit tolerance, capped at 0.001 kW: a unit
        // tolerance of 0.05 kW gives 0.001 kW, and 0.005 kW gives 0.0005 kW. The candidate must
        // also lie in the range the bracket search would use.
        if (double.IsFinite(candidateTemperature)
            && candidateTemperature >= input.MetalNodeIn.EnergyReferenceTemperatureKelvin
            && candidateTemperature <= _maximumMetalTemperatureKelvin)
        {
            // Rechecked through the clamped terms because the weighted mean ignores every limit;
            // any clamp means the linear model does not hold at this temperature.
            TransferTerms candidateTerms = CalculateTransferTerms(input, candidateTemperature, effectiveConductance);
            double candidateResidualKw = CalculateSolveResidualPowerKw(input, candidateTemperature, candidateTerms);
            // With zero steam flow, steam power is always forced to zero and tagged
            // SteamFlowAvailability. That tag alone must not reject the candidate, because it
            // is expected whenever there is no flow.
            bool inactiveSteamHadNoHeading = input.SteamIn.MassFlowKgPerSecond == 0.0d
                                             && (candidateTerms.SteamClampReasons & ~ThermalClampReason.SteamFlowAvailability) == 0;
            if (candidateTerms.GasClampReasons == ThermalClampReason.None
                && (candidateTerms.SteamClampReasons == ThermalClampReason.None || inactiveSteamHadNoHeading)
                && Math.Abs(candidateResidualKw) <= balanceToleranceKw)
            {
                return CreateResult(input, conductanceFraction, effectiveConductance, candidateTemperature,
                    candidateTerms, usedAnalyticSolution: true, metalMaximumTemperatureLimited: false, iterationCount: 0);
            }
        }

        // With no gas heating and flowing steam, tries the case where steam takes exactly its
        // capped maximum and the metal cools by that power over the step.
        if (!input.GasIn.IsActive && input.SteamIn.MassFlowKgPerSecond > 0.0d)
        {
            double nonHeatingPowerKw = input.SteamIn.GetMaximumAddedEnthalpyFlowKw(_maximumSteamOutletTemperatureKelvin);
            // Example: 50 kW of capped steam power against a per-step capacity of 100 kW/K lowers
            // the metal by 0.5 K.
            double nonHeatingTemperature = input.MetalNodeIn.TemperatureKelvin - (nonHeatingPowerKw / quasiCapacity);
            if (nonHeatingTemperature >= input.MetalNodeIn.EnergyReferenceTemperatureKelvin
                && nonHeatingTemperature <= _maximumMetalTemperatureKelvin)
            {
                TransferTerms nonHeatingTerms = CalculateTransferTerms(input, nonHeatingTemperature, effectiveConductance);
                double nonHeatingResidualKw = CalculateSolveResidualPowerKw(input, nonHeatingTemperature, nonHeatingTerms);
                // Exact equality confirms that the steam term at this temperature is still set by
                // the same cap, so the assumed power is consistent.
                if (nonHeatingTerms.MetalToSteamPowerKw == nonHeatingPowerKw
                    && Math.Abs(nonHeatingResidualKw) <= balanceToleranceKw)
                {
                    return CreateResult(input, conductanceFraction, effectiveConductance, nonHeatingTemperature,
                        nonHeatingTerms, usedAnalyticSolution: true, metalMaximumTemperatureLimited: false, iterationCount: 0);
                }
            }
        }

        // The search treats the residual as rising with metal temperature, so a root lies in range
        // when it is non-positive at the low end and non-negative at the high end.
        double lowTemperature = input.MetalNodeIn.EnergyReferenceTemperatureKelvin;
        double highTemperature = _maximumMetalTemperatureKelvin;
        TransferTerms lowTerms = CalculateTransferTerms(input, lowTemperature, effectiveConductance);
        double lowResidualKw = CalculateSolveResidualPowerKw(input, lowTemperature, lowTerms);
        TransferTerms highTerms = CalculateTransferTerms(input, highTemperature, effectiveConductance);
        double highResidualKw = CalculateSolveResidualPowerKw(input, highTemperature, highTerms);
        // A clearly positive residual at the lowest allowed temperature means even that is too hot
        // for the balance, so no temperature in range can close it.
        if (lowResidualKw > balanceToleranceKw)
        {
            throw new InvalidOperationException("The superheater metal-temperature root is not bracketed at its lower bound.");
        }

        // A residual still clearly negative at the metal limit means the balance would need a
        // temperature above the limit.
        if (highResidualKw < -balanceToleranceKw)
        {
            // The root lies above the metal limit: hold the metal at its limit and
            // admit only the gas heat that the limit allows.
            double gasRootUpdateKw = quasiCapacity * (highTemperature - input.MetalNodeIn.TemperatureKelvin);
            // Gas power that exactly closes the balance at the limit is the stored power plus the
            // steam power. Example: capacity 100 kW/K, old 700 K, limit 720 K and steam 300 kW
            // allow 2300 kW of gas, so a 2600 kW request is cut to 2300 kW.
            double allowedGasPowerKw = Math.Max(0.0d, highTerms.MetalToSteamPowerKw + gasRootUpdateKw);
            // MaximumTemperature is added to the gas reasons whenever this branch runs, even if
            // the request already fits the allowance.
            TransferTerms limitedTerms = highTerms with
            {
                GasToMetalPowerKw = Math.Min(highTerms.GasToMetalPowerKw, allowedGasPowerKw),
                GasClampReasons = highTerms.GasClampReasons | ThermalClampReason.MaximumTemperature
            };
            return CreateResult(input, conductanceFraction, effectiveConductance, highTemperature,
                limitedTerms, usedAnalyticSolution: false, metalMaximumTemperatureLimited: true, iterationCount: 0);
        }

        // An endpoint that already closes the balance is returned directly, before the iterative
        // search.
        if (Math.Abs(lowResidualKw) <= balanceToleranceKw)
        {
            return CreateResult(input, conductanceFraction, effectiveConductance, lowTemperature,
                lowTerms, usedAnalyticSolution: false, metalMaximumTemperatureLimited: false, iterationCount: 0);
        }

        if (Math.Abs(highResidualKw) <= balanceToleranceKw)
        {
            return CreateResult(input, conductanceFraction, effectiveConductance, highTemperature,
                highTerms, usedAnalyticSolution: false, metalMaximumTemperatureLimited: false, iterationCount: 0);
        }

        // The low end keeps a negative residual and the high end a positive one; each attempt
        // moves one of them to the new trial.
        for (int attempt = 1; attempt <= MaximumMetalSolveIterations; attempt++)
        {
            double denominator = highResidualKw - lowResidualKw;
            // False-position estimate from the two bracket residuals; a zero denominator yields
            // NaN, so the guard below falls back to bisection.
            double temperature = denominator == 0.0d
                ? double.NaN
                : (lowTemperature * highResidualKw - highTemperature * lowResidualKw) / denominator;
            double range = highTemperature - lowTemperature;
            // Trials within 5% of the bracket width from either end are replaced by the midpoint,
            // so a one-sided stall still halves the bracket. Example: a 300–900 K bracket gives a
            // 30 K margin, so an estimate of 320 K becomes 600 K.
            double guardCenter = 0.05d * range;
            if (!double.IsFinite(temperature) || temperature <= lowTemperature + guardCenter || temperature >= highTemperature - guardCenter)
            {
                temperature = 0.5d * (lowTemperature + highTemperature);
            }

            TransferTerms terms = CalculateTransferTerms(input, temperature, effectiveConductance);
            double residualKw = CalculateSolveResidualPowerKw(input, temperature, terms);
            if (Math.Abs(residualKw) <= balanceToleranceKw)
            {
                return CreateResult(input, conductanceFraction, effectiveConductance, temperature,
                    terms, usedAnalyticSolution: false, metalMaximumTemperatureLimited: false, iterationCount: attempt);
            }

            // A negative residual puts the trial below the root, so it becomes the new low end.
            if (residualKw < 0.0d)
            {
                lowTemperature = temperature;
                lowResidualKw = residualKw;
            }
            else
            {
                highTemperature = temperature;
                highResidualKw = residualKw;
            }
        }

        throw new InvalidOperationException(
            $"The {_stageId} metal-temperature closure did not converge within {MaximumMetalSolveIterations} protected iterations.");
    }

    /// <summary>Builds the exact receipt from the final metal-temperature transfer terms.</summary>
    private SuperheaterMetalKernelResult CreateResult(
        in SuperheaterMetalKernelInput input,
        double conductanceFraction,
        double effectiveMetalToSteamConductanceKwPerKelvin,
        double metalTemperatureKelvin,
        TransferTerms terms,
        bool usedAnalyticSolution,
        bool metalMaximumTemperatureLimited,
        int iterationCount)
    {
        // The result carries both requested and applied powers together with the clamp reasons, so
        // every cut made by CalculateTransferTerms stays visible.
        SuperheaterMetalKernelResult result = new(
            _stageId,
            _metalNodeId,
            input,
            conductanceFraction,
            effectiveMetalToSteamConductanceKwPerKelvin,
            metalTemperatureKelvin,
            terms.RequestedGasToMetalPowerKw,
            terms.GasToMetalPowerKw,
            terms.RequestedMetalToSteamPowerKw,
            terms.MetalToSteamPowerKw,
            terms.SteamHeating,
            terms.GasClampReasons,
            terms.SteamClampReasons,
            usedAnalyticSolution,
            metalMaximumTemperatureLimited,
            iterationCount,
            _minimumBalanceReferencePowerKw);

        // Second check against the looser unit tolerance, using the residual the result reports.
        // It also covers the metal-limit branch of Evaluate, whose terms are not checked against
        // the solve tolerance before this point.
        if (Math.Abs(result.MetalBalanceResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw)
        {
            throw new InvalidOperationException(
                "The superheater metal closure exceeded its configured balance tolerance.");
        }

        return result;
    }

    /// <summary>Calculates requested and safeguarded heat-transfer powers for one metal temperature.</summary>
    private TransferTerms CalculateTransferTerms(
        in SuperheaterMetalKernelInput input,
        double metalTemperatureKelvin,
        double effectiveMetalToSteamConductanceKwPerKelvin)
    {
        // The metal-minus-steam difference is floored at zero, so the steam never heats the metal
        // through this term.
        double requestedSteamPower = effectiveMetalToSteamConductanceKwPerKelvin
                                      * Math.Max(0.0d, metalTemperatureKelvin - input.SteamIn.TemperatureKelvin);
        RequireCalculatedNonNegativeFinite(requestedSteamPower, "requested metal-to-steam power");

        ThermalClampReason steamReasons = ThermalClampReason.None;
        double steamPower = requestedSteamPower;
        // Zero flow forces the steam power to zero, tagged SteamFlowAvailability whenever the
        // request was positive.
        if (input.SteamIn.MassFlowKgPerSecond == 0.0d)
        {
            steamPower = ApplyPowerLimit(steamPower, 0.0d,
                ThermalClampReason.SteamFlowAvailability, ref steamReasons);
        }
        else
        {
            // First cap: the enthalpy the flow can take before reaching the steam outlet limit.
            double maximumHeatingPower = input.SteamIn.GetMaximumAddedEnthalpyFlowKw(_maximumSteamOutletTemperatureKelvin);
            steamPower = ApplyPowerLimit(steamPower, maximumHeatingPower,
                ThermalClampReason.MaximumTemperature, ref steamReasons);

            // Second cap stops the steam being heated past the metal temperature, or past the
            // outlet limit if that is lower. A cap at or below the inlet temperature allows zero.
            // Both caps add their reasons, so one term can carry two.
            double temperatureCap = Math.Min(_maximumSteamOutletTemperatureKelvin, metalTemperatureKelvin);
            double maximumNonHeatingPower = temperatureCap <= input.SteamIn.TemperatureKelvin
                ? 0.0d
                : input.SteamIn.GetMaximumAddedEnthalpyFlowKw(temperatureCap);
            steamPower = ApplyPowerLimit(steamPower, maximumNonHeatingPower,
                ThermalClampReason.MinimumApproachTemperature, ref steamReasons);
        }

        // The steam outlet state is resolved before the gas side because the gas outlet floor
        // depends on the steam outlet temperature.
        SteamStream.ResolvedHeating steamHeating = input.SteamIn.ResolveHeating(
            steamPower,
            _maximumSteamOutletTemperatureKelvin);

        // Gas only heats the metal; gas colder than the metal gives a zero request.
        double requestedGasPower = input.GasIn.IsActive
            ? _gasToMetalConductanceKwPerKelvin * Math.Max(0.0d, input.GasIn.TemperatureKelvin - metalTemperatureKelvin)
            : 0.0d;
        RequireCalculatedNonNegativeFinite(requestedGasPower, "requested gas-to-metal power");

        ThermalClampReason gasReasons = ThermalClampReason.None;
        double gasPower = ApplyPowerLimit(requestedGasPower, input.GasIn.MaximumCoolingPowerKw,
            ThermalClampReason.AvailableEnergy, ref gasReasons);
        // Gas may not be cooled below the metal temperature or below the steam outlet plus the
        // minimum approach, whichever is higher. Example: metal 650 K, steam outlet 640 K and a 20
        // K approach give a 660 K floor.
        double outletFloor = Math.Max(
            metalTemperatureKelvin,
            steamHeating.TemperatureKelvin + _minimumApproachKelvin);
        double capacity = CalculateGasCoolingCapacityKw(input.GasIn, outletFloor);
        gasPower = ApplyPowerLimit(gasPower, capacity,
            ThermalClampReason.MinimumApproachTemperature, ref gasReasons);

        return new TransferTerms(
            requestedGasPower,
            gasPower,
            requestedSteamPower,
            steamPower,
            steamHeating,
            gasReasons,
            steamReasons);
    }

    /// <summary>
    /// Returns the Shomate enthalpy recovery between the inlet stream and a threshold outlet temperature.
    /// A threshold at or above the incoming temperature returns zero.
    /// </summary>
    private static double CalculateGasCoolingCapacityKw(
        HotGasStream gasIn,
        double minimumOutletTemperatureKelvin)
    {
        if (!gasIn.IsActive || minimumOutletTemperatureKelvin >= gasIn.TemperatureKelvin)
        {
            return 0.0d;
        }

        // The floor is raised to the stream's minimum material temperature before the enthalpy is
        // evaluated.
        double outletTemperature = Math.Max(gasIn.MinimumMaterialTemperatureKelvin, minimumOutletTemperatureKelvin);
        double outletEnthalpy = ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(
            gasIn.Composition,
            outletTemperature);
        // The capacity is the inlet enthalpy flow minus the flow's enthalpy at the floor
        // temperature, clipped at zero.
        double minimumOutletFlowKw = gasIn.EnthalpyFlowKw - gasIn.MassFlowKgPerSecond * outletEnthalpy;
        return Math.Max(0.0d, minimumOutletFlowKw);
    }

    /// <summary>Recomputes the metal closure residual from the same transfer terms as the result.</summary>
    private static double CalculateSolveResidualPowerKw(
        in SuperheaterMetalKernelInput input,
        double metalTemperatureKelvin,
        TransferTerms terms)
    {
        double storedPowerKw = input.MetalNodeIn.HeatCapacityKjPerKelvin
                               * (metalTemperatureKelvin - input.MetalNodeIn.TemperatureKelvin)
                               / input.StepSeconds;
        // Positive means the metal temperature is higher than the power balance supports, negative
        // means lower. Example: stored 50 kW, gas 80 kW and steam 20 kW give −10 kW.
        double residual = storedPowerKw - terms.GasToMetalPowerKw + terms.MetalToSteamPowerKw;
        return residual;
    }

    /// <summary>Computes the wet-steam conductance fraction from the inlet vapor quality.</summary>
    private double CalculateConductanceFraction(SteamStream steamIn)
    {
        // Full conductance is used when the quality is unknown, already at or above the minimum,
        // or the minimum is zero; the zero check also prevents a division by zero below.
        if (steamIn.VaporQualityFraction is not { } quality
            || quality >= _minimumInletVaporQuality
            || _minimumInletVaporQuality == 0.0d)
        {
            return 1.0d;
        }

        // Example: minimum quality 0.9, quality 0.45, exponent 2 and minimum fraction 0.2 give
        // ratio 0.5 and fraction 0.2 + 0.8 × 0.25 = 0.4.
        double ratio = Math.Clamp(quality / _minimumInletVaporQuality, 0.0d, 1.0d);
        return _minimumConductanceFraction + (1.0d - _minimumConductanceFraction)
            * Math.Pow(ratio, _wetConductanceExponent);
    }

    /// <summary>Combines one requested power with an immutable limit while retaining every active reason.</summary>
    private static double ApplyPowerLimit(
        double requestedPowerKw,
        double limitPowerKw,
        ThermalClampReason reason,
        ref ThermalClampReason clampReasons)
    {
        // A limit must be finite and non-negative or an InvalidOperationException is thrown; the
        // requested value is not checked here.
        RequireCalculatedNonNegativeFinite(limitPowerKw, "power limit");
        double actualPowerKw = Math.Min(requestedPowerKw, limitPowerKw);
        // A reason is recorded only when the cut exceeds max(1e-10 kW, 1e-12 × request). For a
        // 1000 kW request that is 1e-9 kW, so a limit of 999.9999999999 kW records no reason.
        double comparisonTolerance = Math.Max(1.0e-10, TemperatureComparisonRelativeTolerance * Math.Abs(requestedPowerKw));
        if (actualPowerKw < requestedPowerKw - comparisonTolerance)
        {
            clampReasons |= reason;
        }

        return actualPowerKw;
    }

    /// <summary>Validates step size, identity, matching heat capacity, and initial temperature.</summary>
    private void Validate(in SuperheaterMetalKernelInput input)
    {
        ArgumentNullException.ThrowIfNull(input.GasIn);
        ArgumentNullException.ThrowIfNull(input.SteamIn);
        ArgumentNullException.ThrowIfNull(input.MetalNodeIn);
        RequirePositiveFinite(input.StepSeconds, nameof(input.StepSeconds));
        if (input.MetalNodeIn.NodeId != _metalNodeId)
        {
            throw new ArgumentException(
                $"The {_stageId} kernel requires the {_metalNodeId} node.",
                nameof(input));
        }

        // Example: a configured 5000 kJ/K tolerates a 5e-9 kJ/K mismatch; small capacities fall
        // back to an absolute 1e-12.
        double capacityTolerance = Math.Max(
            TemperatureComparisonRelativeTolerance,
            TemperatureComparisonRelativeTolerance * _metalHeatCapacityKjPerKelvin);
        if (Math.Abs(input.MetalNodeIn.HeatCapacityKjPerKelvin - _metalHeatCapacityKjPerKelvin) > capacityTolerance)
        {
            throw new ArgumentException(
                "The superheater metal-node heat capacity does not match configuration.",
                nameof(input));
        }

        // Only the upper limit is checked here; a start above it would lie outside the bracket
        // Evaluate searches.
        if (input.MetalNodeIn.TemperatureKelvin > _maximumMetalTemperatureKelvin)
        {
            throw new ArgumentException(
                "The incoming superheater metal temperature exceeds its configured limit.",
                nameof(input));
        }
    }

    /// <summary>Confirms that the hardcoded Primary/Platen identities are used consistently.</summary>
    private static void ValidateIdentity(ThermalStageId stageId, ThermalNodeId metalNodeId)
    {
        // Exactly two stage/node pairings are accepted; pairing one bank's stage with the other
        // bank's node throws.
        bool validPrimary = stageId == ThermalStageId.PrimarySuperheater
                            && metalNodeId == ThermalNodeId.PrimarySuperheaterMetal;
        bool validPlaten = stageId == ThermalStageId.FinalSuperheater
                           && metalNodeId == ThermalNodeId.FinalSuperheaterMetal;
        if (!(validPrimary || validPlaten))
        {
            throw new ArgumentException(
                "Superheater stage and metal-node identities must form a defined bank pair.");
        }
    }

    /// <summary>Rejects a non-finite or negative calculated transfer-power value.</summary>
    private static void RequireCalculatedNonNegativeFinite(double value, string quantity)
    {
        // Applied to computed values, so it raises InvalidOperationException rather than an
        // argument exception.
        if (!double.IsFinite(value) || value < 0.0d)
        {
            throw new InvalidOperationException(
                $"The {quantity} must remain finite and non-negative.");
        }
    }

    /// <summary>Rejects a configured fraction outside the closed zero-to-one interval.</summary>
    private static void RequireClosedFraction(double value, string parameterName)
    {
        // Both bounds are inclusive, so 0 and 1 are accepted.
        if (!double.IsFinite(value) || value < 0.0d || value > 1.0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Fraction must be finite and between zero and one.");
        }
    }

    /// <summary>Rejects a non-finite or negative configuration value.</summary>
    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and non-negative.");
        }
    }

    /// <summary>Rejects a non-finite or non-positive value.</summary>
    private static void RequirePositiveFinite(double value, string parameterName)
    {
        // Zero is rejected along with negatives, NaN and infinities.
        if (!double.IsFinite(value) || value <= 0.0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }

    /// <summary>Retains requested and applied transfers together with limit/clamp diagnostics.</summary>
    private readonly record struct TransferTerms(
        double RequestedGasToMetalPowerKw,
        double GasToMetalPowerKw,
        double RequestedMetalToSteamPowerKw,
        double MetalToSteamPowerKw,
        SteamStream.ResolvedHeating SteamHeating,
        ThermalClampReason GasClampReasons,
        ThermalClampReason SteamClampReasons);
}
