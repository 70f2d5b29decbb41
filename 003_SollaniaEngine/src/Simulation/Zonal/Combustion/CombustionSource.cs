/*
 * Computes steady complete-oxidation combustion for a base fuel and an assist fuel and turns the
 * summed products into a hot-gas stream. Evaluate takes per-fuel excess-air ratios and derives
 * each branch's air from its stoichiometric need. EvaluateAirFed takes supplied air per branch,
 * checks each branch for oxygen shortfall and reports failures as a status instead of throwing.
 * Both paths run EvaluateFuelWithAir once per fuel, add the two product sets, and solve gas
 * temperature from released power plus combustion-air enthalpy. The constructor validates the
 * configuration and derives the air mass fractions that every later calculation reads; all
 * instance state is readonly after construction.
 */
using System.Collections.Immutable;
using System.Linq;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Combustion;

/// <summary>
/// Converts one accepted two-fuel operating point into a complete-oxidation product stream.
/// </summary>
/// <remarks>
/// <para>Every method follows the pure transform argument convention: accepted inputs first, secondary inputs and results later.</para>
/// <para>No service, database or CoreCompute reference is used.</para>
/// </remarks>
public sealed class CombustionSource
{
    /// <summary>
    /// Lowest temperature for ambient combustion air in the Shomate dry-air domain.
    /// </summary>
    internal const double MinimumCombustionAirTemperatureKelvin = 200.0;

    /// <summary>
    /// Standard atomic masses of carbon, hydrogen and sulfur in kg/kmol.
    /// </summary>
    private const double CarbonAtomicMassKgPerKmol = 12.011;
    /// <summary>
    /// Water formation divides by twice this value because each water molecule carries two hydrogen
    /// atoms.
    /// </summary>
    private const double HydrogenAtomicMassKgPerKmol = 1.008;
    private const double SulfurAtomicMassKgPerKmol = 32.06;

    /// <summary>
    /// Molecular masses of formed carbon dioxide, water vapor and sulfur dioxide in kg/kmol.
    /// </summary>
    private const double CarbonDioxideMolecularMassKgPerKmol = 44.009_5;
    private const double WaterMolecularMassKgPerKmol = 18.015_3;
    /// <summary>
    /// Diatomic nitrogen and oxygen masses are built from atomic masses; they weight the air mole
    /// fractions in the constructor and convert product oxygen and nitrogen to moles for the dry
    /// oxygen fraction.
    /// </summary>
    private const double NitrogenMolecularMassKgPerKmol = 2.0 * 14.006_7;
    private const double OxygenMolecularMassKgPerKmol = 2.0 * 15.999_4;
    private const double SulfurDioxideMolecularMassKgPerKmol = 64.064;

    /// <summary>
    /// Fractional tolerance for configured mass fractions and mole fractions.
    /// </summary>
    private const double CompositionTolerance = 0.000_000_001;

    /// <summary>
    /// Explicit tolerance for negative oxygen values that arise only from floating-point cancellation.
    /// </summary>
    private const double RoundoffToleranceKgPerSecond = 0.000_000_000_1;

    /// <summary>
    /// Latent heat added when one kg of fuel moisture leaves the fuel as water vapor. In kJ/kg.
    /// </summary>
    private const double MoistureVaporizationEnergyKjPerKg = 2_442.0;

    /// <summary>
    /// Validated station-owned air, fuel and efficiency parameters.
    /// </summary>
    private readonly ZonalCombustionConfiguration _configuration;

    /// <summary>
    /// Positive scale supplied to boundary residuals and energy-ledger entries.
    /// </summary>
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>
    /// Gas-flow threshold beneath which the product stream is inactive.
    /// </summary>
    private readonly double _inactiveHotGasMassFlowKgPerSecond;

    /// <summary>
    /// Mass fractions of oxygen and nitrogen within the configured dry-air basis.
    /// </summary>
    private readonly double _airOxygenMassFraction;
    /// <summary>
    /// The two mass fractions sum to one within rounding, because the constructor divides both by
    /// the same average molar mass and validation requires the mole fractions to sum to one.
    /// </summary>
    private readonly double _airNitrogenMassFraction;

    /// <summary>
    /// Dry-air composition used for combustion-air enthalpy and for product streams without any gas flow.
    /// </summary>
    private readonly GasComposition _dryAirComposition;

    /// <summary>
    /// Returns the base fuel first and the assist fuel second, each with its mass flow and
    /// moisture-corrected chemical power; no release efficiency is applied here.
    /// </summary>
    internal ImmutableArray<ChemicalFuelReference> ChemicalReference(AirFedCombustionInput input)
    {
        // Validation runs first, so an out-of-range input throws before any chemical power is
        // computed.
        ValidateAirFedInput(input);
        return ImmutableArray.Create(
            new ChemicalFuelReference(CombustionFuelId.BaseFuel, input.BaseFuelMassFlowKgPerSecond, CalculateChemicalPowerKw(_configuration.BaseFuel, input.BaseFuelMassFlowKgPerSecond, input.BaseFuelMoistureMassFraction)),
            new ChemicalFuelReference(CombustionFuelId.AssistFuel, input.AssistFuelMassFlowKgPerSecond, CalculateChemicalPowerKw(_configuration.AssistFuel, input.AssistFuelMassFlowKgPerSecond, input.AssistFuelMoistureMassFraction)));
    }

    /// <summary>
    /// Unlike Evaluate, air arrives as a measured flow per branch, and an oxygen shortfall or an
    /// unrepresentable gas enthalpy is returned as a status with a null result instead of an
    /// exception.
    /// </summary>
    internal AirFedCombustionEvaluation EvaluateAirFed(AirFedCombustionInput input, FuelReleaseEfficiencies efficiencies)
    {
        ValidateAirFedInput(input);
        // Each branch's required air comes from its own net oxygen demand, so the two branches are
        // checked independently and surplus air in one branch cannot cover a shortfall in the
        // other.
        double baseRequiredAir = CalculateStoichiometricAir(_configuration.BaseFuel, input.BaseFuelMassFlowKgPerSecond, input.BaseFuelMoistureMassFraction);
        double assistRequiredAir = CalculateStoichiometricAir(_configuration.AssistFuel, input.AssistFuelMassFlowKgPerSecond, input.AssistFuelMoistureMassFraction);
        // The shortfall is expressed as oxygen mass: with 10 kg/s air required, 9 kg/s supplied
        // and an oxygen mass fraction of 0.2329, the deficit is 0.2329 kg/s; surplus air clamps it
        // to zero.
        double baseOxygenDeficit = Math.Max(0.0, (baseRequiredAir - input.BaseAir.MassFlowKgPerSecond) * _airOxygenMassFraction);
        double assistOxygenDeficit = Math.Max(0.0, (assistRequiredAir - input.AssistAir.MassFlowKgPerSecond) * _airOxygenMassFraction);
        // The tolerance is one part in 10^12 of the required oxygen, with a floor of 10^-24 kg/s
        // when no oxygen is required, so air set exactly to the requirement does not fail on
        // rounding.
        double baseTolerance = 1.0e-12 * Math.Max(1.0e-12, baseRequiredAir * _airOxygenMassFraction);
        double assistTolerance = 1.0e-12 * Math.Max(1.0e-12, assistRequiredAir * _airOxygenMassFraction);
        if (baseOxygenDeficit > baseTolerance || assistOxygenDeficit > assistTolerance)
        {
            // Only branches over their tolerance report a deficit; a branch within tolerance is
            // reported as zero in this status.
            return new AirFedCombustionEvaluation(AirFedCombustionStatus.OxygenDeficit, "Insufficient oxygen in a burner branch; no chemistry candidate was created.", baseOxygenDeficit > baseTolerance ? baseOxygenDeficit : 0.0, assistOxygenDeficit > assistTolerance ? assistOxygenDeficit : 0.0, null);
        }
        // Each branch is oxidised with its own supplied air, and any leftover oxygen in that
        // branch becomes product oxygen.
        var baseResult = EvaluateFuelWithAir(CombustionFuelId.BaseFuel, _configuration.BaseFuel, input.BaseFuelMassFlowKgPerSecond, input.BaseAir.MassFlowKgPerSecond, input.BaseFuelMoistureMassFraction, efficiencies.BaseFuel);
        var assistResult = EvaluateFuelWithAir(CombustionFuelId.AssistFuel, _configuration.AssistFuel, input.AssistFuelMassFlowKgPerSecond, input.AssistAir.MassFlowKgPerSecond, input.AssistFuelMoistureMassFraction, efficiencies.AssistFuel);
        var species = baseResult.Products + assistResult.Products;
        double actualAir = input.BaseAir.MassFlowKgPerSecond + input.AssistAir.MassFlowKgPerSecond;
        // Each branch's air is taken at its own temperature as absolute dry-air sensible enthalpy,
        // rather than the inlet-to-outlet difference that Evaluate uses.
        double preheatPower = CalculateCombustionAirSensibleEnthalpyPowerKw(input.BaseAir.MassFlowKgPerSecond, input.BaseAir.TemperatureKelvin) + CalculateCombustionAirSensibleEnthalpyPowerKw(input.AssistAir.MassFlowKgPerSecond, input.AssistAir.TemperatureKelvin);
        double released = baseResult.ReleasedPowerKw + assistResult.ReleasedPowerKw;
        // With no fuel and no air the species total is zero, so the dry-air composition keeps a
        // composition defined for the empty stream.
        var composition = species.TotalKgPerSecond == 0.0 ? _dryAirComposition : GasComposition.FromSpeciesMasses(species.CarbonDioxideKgPerSecond, species.WaterVaporKgPerSecond, species.NitrogenKgPerSecond, species.OxygenKgPerSecond, species.SulfurDioxideKgPerSecond, species.EntrainedAshKgPerSecond);
        // The gas carries released chemical power plus the air enthalpy; a null return means no
        // temperature in the material domain matches that enthalpy.
        var gas = AirGasMaterialStream.FromEnthalpy(species.TotalKgPerSecond, released + preheatPower, composition);
        if (gas is null) return new AirFedCombustionEvaluation(AirFedCombustionStatus.GasTemperatureOutsideDomain, "Gas enthalpy is outside the declared material domain (dry air 200–2500 K; combustion products 298.15–2500 K).", 0.0, 0.0, null);
        double burnerFuel = baseResult.MassFlowKgPerSecond + assistResult.MassFlowKgPerSecond;
        // Total inlet mass, fuel plus both air branches, is compared with the summed product mass
        // in the result's mass residual.
        double actualMass = burnerFuel + actualAir;
        // The result lists per-fuel data in base-then-assist order, per-branch and overall air
        // ratios (null when no air is required), fuel mass passed to gas minus ash, the mass
        // residual and the gap between input enthalpy and the enthalpy the gas stream holds.
        return new AirFedCombustionEvaluation(
            AirFedCombustionStatus.Valid, "",
            baseOxygenDeficit, assistOxygenDeficit,
            new AirFedCombustionResult(
                ImmutableArray.Create(baseResult, assistResult),
                Ratio(input.BaseAir.MassFlowKgPerSecond, baseRequiredAir), Ratio(input.AssistAir.MassFlowKgPerSecond, assistRequiredAir), Ratio(actualAir, baseRequiredAir + assistRequiredAir),
                actualAir, preheatPower,
                baseResult.ChemicalPowerKw + assistResult.ChemicalPowerKw, released,
                baseResult.ChemicalPowerKw + assistResult.ChemicalPowerKw - released,
                CalculateDryOxygenMoleFraction(species), species,
                burnerFuel - species.EntrainedAshKgPerSecond, actualMass - species.TotalKgPerSecond, released + preheatPower - gas.EnthalpyFlowKw, gas));
    }

    /// <summary>
    /// The first tuple element is the base fuel's stoichiometric air and the second the assist
    /// fuel's, in kg/s.
    /// </summary>
    internal (double BagasseAirKgPerSecond, double GasAirKgPerSecond) RequiredStoichiometricAir(AirFedCombustionInput input)
    {
        ValidateAirFedInput(input);
        return (CalculateStoichiometricAir(_configuration.BaseFuel, input.BaseFuelMassFlowKgPerSecond, input.BaseFuelMoistureMassFraction), CalculateStoichiometricAir(_configuration.AssistFuel, input.AssistFuelMassFlowKgPerSecond, input.AssistFuelMoistureMassFraction));
    }

    /// <summary>
    /// Sums, over both fuels, the fuel mass that enters the gas after the moisture-corrected ash is
    /// taken out.
    /// </summary>
    internal double NetFuelGasTransfer(AirFedCombustionInput input)
    {
        ValidateAirFedInput(input);
        return CalculateNetFuelGasTransfer(_configuration.BaseFuel, input.BaseFuelMassFlowKgPerSecond, input.BaseFuelMoistureMassFraction) + CalculateNetFuelGasTransfer(_configuration.AssistFuel, input.AssistFuelMassFlowKgPerSecond, input.AssistFuelMoistureMassFraction);
    }

    /// <summary>
    /// A branch with zero fuel flow requires no air, so its ratio is null instead of a division by
    /// zero.
    /// </summary>
    private static double? Ratio(double actual, double required) => required > 0.0 ? actual / required : null;

    private void ValidateAirFedInput(AirFedCombustionInput input)
    {
        // Any NaN or infinity fails double.IsFinite, so non-finite values are rejected along with
        // negative ones.
        static void NonNegative(double value, string name) { if (!double.IsFinite(value) || value < 0.0) throw new ArgumentOutOfRangeException(name, value, "Value must be finite and non-negative."); }
        NonNegative(input.BaseFuelMassFlowKgPerSecond, nameof(input.BaseFuelMassFlowKgPerSecond));
        NonNegative(input.AssistFuelMassFlowKgPerSecond, nameof(input.AssistFuelMassFlowKgPerSecond));
        // The upper limit is checked after the non-negative check, so a NaN flow is already
        // rejected before this comparison, which NaN would otherwise pass.
        RequireMassFlowWithinLimit(input.BaseFuelMassFlowKgPerSecond, _configuration.BaseFuel.MaximumMassFlowKgPerSecond, nameof(input.BaseFuelMassFlowKgPerSecond));
        RequireMassFlowWithinLimit(input.AssistFuelMassFlowKgPerSecond, _configuration.AssistFuel.MaximumMassFlowKgPerSecond, nameof(input.AssistFuelMassFlowKgPerSecond));
        ValidateMoistureOverride(input.BaseFuelMoistureMassFraction);
        ValidateMoistureOverride(input.AssistFuelMoistureMassFraction);
        NonNegative(input.BaseAir.MassFlowKgPerSecond, nameof(input.BaseAir));
        NonNegative(input.AssistAir.MassFlowKgPerSecond, nameof(input.AssistAir));
        // Two finite air flows can still add up to infinity, so the sum is checked separately.
        NonNegative(input.BaseAir.MassFlowKgPerSecond + input.AssistAir.MassFlowKgPerSecond, "TotalAirMassFlowKgPerSecond");
        RequireCombustionAirTemperature(input.BaseAir.TemperatureKelvin);
        RequireCombustionAirTemperature(input.AssistAir.TemperatureKelvin);
    }

    /// <summary>
    /// Creates a two-fuel combustion source after validating every station-owned air, fuel and efficiency parameter.
    /// </summary>
    /// <param name="configuration">Station-owned validation-only combustion configuration.</param>
    /// <param name="minimumBalanceReferencePowerKw">Finite residual scale greater than zero.</param>
    /// <param name="inactiveHotGasMassFlowKgPerSecond">Non-negative threshold below which product gas is inactive.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="configuration"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Thrown for non-finite or economically impossible control ceilings.</exception>
    /// <exception cref="ArgumentException">Thrown for invalid composition sums or unreleasable fuel definitions.</exception>
    public CombustionSource(
        ZonalCombustionConfiguration configuration,
        double minimumBalanceReferencePowerKw,
        double inactiveHotGasMassFlowKgPerSecond)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // Configuration is checked before any field is assigned, so an invalid configuration
        // leaves no constructed object.
        ValidateConfiguration(configuration);

        // The reference power scales every residual, so zero, negative or non-finite values are
        // refused.
        if (!double.IsFinite(minimumBalanceReferencePowerKw) || minimumBalanceReferencePowerKw <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(minimumBalanceReferencePowerKw), minimumBalanceReferencePowerKw, "Minimum balance reference power must be finite and greater than zero.");
        }

        if (!double.IsFinite(inactiveHotGasMassFlowKgPerSecond) || inactiveHotGasMassFlowKgPerSecond < 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(inactiveHotGasMassFlowKgPerSecond), inactiveHotGasMassFlowKgPerSecond, "Inactive hot-gas mass-flow threshold must be finite and non-negative.");
        }

        // Weighting each mole fraction by its molecular mass gives the average air molar mass;
        // dividing by it yields mass fractions.
        double oxygenMass = configuration.AirOxygenMoleFraction * OxygenMolecularMassKgPerKmol;
        double nitrogenMass = configuration.AirNitrogenMoleFraction * NitrogenMolecularMassKgPerKmol;
        double averageAirMolecularMass = oxygenMass + nitrogenMass;
        _configuration = configuration;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
        _inactiveHotGasMassFlowKgPerSecond = inactiveHotGasMassFlowKgPerSecond;
        // For mole fractions 0.21 and 0.79, oxygen contributes 6.7197 and nitrogen 22.1306 kg/kmol
        // out of 28.8503, so the oxygen mass fraction is about 0.2329 and nitrogen about 0.7671.
        _airOxygenMassFraction = oxygenMass / averageAirMolecularMass;
        _airNitrogenMassFraction = nitrogenMass / averageAirMolecularMass;
        // This composition backs all combustion-air enthalpy calls and the zero-flow product
        // streams.
        _dryAirComposition = new GasComposition(
            waterVaporMassFraction: 0.0,
            carbonDioxideMassFraction: 0.0,
            nitrogenMassFraction: _airNitrogenMassFraction,
            oxygenMassFraction: _airOxygenMassFraction,
            sulfurDioxideMassFraction: 0.0,
            entrainedAshMassFraction: 0.0);
    }

    /// <summary>
    /// Evaluates fixed validation efficiencies and both per-fuel dynamic nominal references for a saved condition.
    /// </summary>
    internal CombustionResult EvaluateNominalReference(CombustionSourceInput input)
        => Evaluate(input, new FuelReleaseEfficiencies(
            _configuration.DynamicReleaseEfficiency.BaseFuel.NominalReleaseEfficiency,
            _configuration.DynamicReleaseEfficiency.AssistFuel.NominalReleaseEfficiency));

    /// <summary>
    /// Calculates product state, released power and combustion-boundary residual for one accepted operating point.
    /// </summary>
    public CombustionResult Evaluate(
        CombustionSourceInput input,
        FuelReleaseEfficiencies releaseEfficiencies)
    {
        // Validation covers air temperatures, fuel ceilings and excess-air ratios before any
        // branch is evaluated.
        ValidateOperatingPoint(input);

        // The base fuel's actual air is its excess-air ratio times its stoichiometric air,
        // computed inside EvaluateFuel.
        FuelCombustionResult baseFuel = EvaluateFuel(
            CombustionFuelId.BaseFuel,
            _configuration.BaseFuel,
            input.BaseFuelMassFlowKgPerSecond,
            input.BaseFuelExcessAirRatio,
            input.BaseFuelMoistureMassFraction,
            releaseEfficiencies.BaseFuel);
        FuelCombustionResult assistFuel = EvaluateFuel(
            CombustionFuelId.AssistFuel,
            _configuration.AssistFuel,
            input.AssistFuelMassFlowKgPerSecond,
            input.AssistFuelExcessAirRatio,
            input.AssistFuelMoistureMassFraction,
            releaseEfficiencies.AssistFuel);

        ImmutableArray<FuelCombustionResult> fuels = ImmutableArray.Create(baseFuel, assistFuel);
        double totalFuelMassFlow = baseFuel.MassFlowKgPerSecond + assistFuel.MassFlowKgPerSecond;
        double totalChemicalPower = baseFuel.ChemicalPowerKw + assistFuel.ChemicalPowerKw;
        double totalReleasedPower = baseFuel.ReleasedPowerKw + assistFuel.ReleasedPowerKw;
        double totalUnreleasedPower = totalChemicalPower - totalReleasedPower;
        double stoichiometricAir = baseFuel.StoichiometricAirMassFlowKgPerSecond + assistFuel.StoichiometricAirMassFlowKgPerSecond;
        double actualAir = baseFuel.ActualAirMassFlowKgPerSecond + assistFuel.ActualAirMassFlowKgPerSecond;
        // When neither fuel needs air, for example both flows zero, the overall ratio is reported
        // as the average of the two requested ratios: 1.2 and 1.4 give 1.3.
        double excessAir = stoichiometricAir > 0.0
            ? actualAir / stoichiometricAir
            : 0.5 * (input.BaseFuelExcessAirRatio + input.AssistFuelExcessAirRatio);

        CombustionSpeciesMassFlows products = baseFuel.Products + assistFuel.Products;
        double totalGasMassFlow = totalFuelMassFlow + actualAir;
        // Inlet mass includes fuel moisture, fuel nitrogen and ash, and the products carry all of
        // them, so this residual measures closure of the species mass bookkeeping.
        double massResidual = totalGasMassFlow - products.TotalKgPerSecond;
        // Released and unreleased power are built to add up to chemical power, so this residual
        // only exposes rounding.
        ThermalResidual boundaryResidual = ThermalResidual.FromPowerTerms(
            totalChemicalPower,
            totalReleasedPower + totalUnreleasedPower,
            _minimumBalanceReferencePowerKw);

        // Preheat is the enthalpy gained by the total actual air between the two given
        // temperatures, zero when they are equal.
        double combustionAirPreheatPower = CalculateCombustionAirPreheatPowerKw(actualAir, input.CombustionAirInletTemperatureKelvin, input.CombustionAirTemperatureKelvin);
        double sensibleInputPower = totalReleasedPower + combustionAirPreheatPower;
        // Only released power and preheat reach the gas; unreleased chemical power does not heat
        // the product stream.
        HotGasStream productStream = CreateProductStream(products, sensibleInputPower);
        double? dryMoleFraction = CalculateDryOxygenMoleFraction(products);
        // The theoretical flame temperature uses full chemical power rather than released power,
        // so it gives the temperature at complete release.
        double? theoreticalTemperature = CalculateTheoreticalAdiabaticFlameTemperatureKelvin(productStream, totalChemicalPower, combustionAirPreheatPower);
        // Compares what was put into the stream with the enthalpy the constructed stream reports,
        // exposing any gap in the temperature solve.
        ThermalResidual observedBoundaryResidual = ThermalResidual.FromPowerTerms(
            sensibleInputPower,
            productStream.EnthalpyFlowKw,
            _minimumBalanceReferencePowerKw);
        // With no chemical power the overall efficiency is reported as zero rather than dividing
        // by zero.
        double overallReleaseEfficiency = totalChemicalPower > 0.0 ? totalReleasedPower / totalChemicalPower : 0.0;

        return new CombustionResult(
            fuels,
            overallReleaseEfficiency,
            totalFuelMassFlow,
            totalChemicalPower,
            totalReleasedPower,
            totalUnreleasedPower,
            input.CombustionAirInletTemperatureKelvin,
            input.CombustionAirTemperatureKelvin,
            combustionAirPreheatPower,
            combustionAirPreheatPower,
            stoichiometricAir,
            actualAir,
            excessAir,
            dryMoleFraction,
            products,
            massResidual,
            boundaryResidual,
            observedBoundaryResidual,
            theoreticalTemperature,
            productStream);
    }

    /// <summary>
    /// Calculates dry-air sensible enthalpy of a combustion-air stream.
    /// </summary>
    /// <param name="airMassFlowKgPerSecond">Finite non-negative mass flow of one combustion-air branch.</param>
    /// <param name="airTemperatureKelvin">Combustion-air temperature within the supported dry-air domain.</param>
    /// <returns>Sensible gas enthalpy in kW.</returns>
    internal double CalculateCombustionAirSensibleEnthalpyPowerKw(double airMassFlowKgPerSecond, double airTemperatureKelvin)
    {
        RequireNonNegativeFinite(airMassFlowKgPerSecond, nameof(airMassFlowKgPerSecond));
        RequireCombustionAirTemperature(airTemperatureKelvin);
        // Power is mass flow times the dry-air specific enthalpy at that temperature from the
        // Shomate mixture model.
        return airMassFlowKgPerSecond * ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(_dryAirComposition, airTemperatureKelvin);
    }

    internal double CalculateCombustionAirSpecificHeatCapacityKjPerKgKelvin(double airTemperatureKelvin)
    {
        RequireCombustionAirTemperature(airTemperatureKelvin);
        // Temperature is validated first, so the Shomate call only receives values from 200 K to
        // 2500 K.
        return ShomateIdealGasThermodynamics.GetMixtureSpecificHeatCapacityKjPerKgKelvin(_dryAirComposition, airTemperatureKelvin);
    }

    /// <summary>
    /// Calculates the sensible enthalpy added to combustion air heated from its inlet to its outlet temperature.
    /// </summary>
    internal double CalculateCombustionAirPreheatPowerKw(
        double airMassFlowKgPerSecond,
        double inletTemperatureKelvin,
        double outletTemperatureKelvin)
    {
        RequireCombustionAirTemperature(inletTemperatureKelvin);
        RequireCombustionAirTemperature(outletTemperatureKelvin);
        // Heating only: an outlet below the inlet throws, and equal temperatures give zero
        // preheat.
        if (outletTemperatureKelvin < inletTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(nameof(outletTemperatureKelvin), outletTemperatureKelvin, "Combustion-air outlet temperature must not be below its inlet temperature.");
        }

        // Both ends use the same mass flow, so the result is flow times the specific enthalpy
        // difference.
        return CalculateCombustionAirSensibleEnthalpyPowerKw(airMassFlowKgPerSecond, outletTemperatureKelvin)
            - CalculateCombustionAirSensibleEnthalpyPowerKw(airMassFlowKgPerSecond, inletTemperatureKelvin);
    }

    /// <summary>
    /// Solves sensible ideal-gas temperature for a positive combustion-air stream.
    /// </summary>
    internal double CalculateCombustionAirTemperatureKelvin(double airMassFlowKgPerSecond, double sensibleEnthalpyPowerKw)
    {
        // The negated condition also rejects NaN, because every comparison with NaN is false.
        if (!(airMassFlowKgPerSecond >= 0 && double.IsFinite(airMassFlowKgPerSecond))) throw new ArgumentOutOfRangeException(nameof(airMassFlowKgPerSecond), airMassFlowKgPerSecond, "Value must be finite and non-negative.");
        if (!double.IsFinite(sensibleEnthalpyPowerKw)) throw new ArgumentOutOfRangeException(nameof(sensibleEnthalpyPowerKw), sensibleEnthalpyPowerKw, "Value must be finite.");
        // Zero flow can only match zero enthalpy, which returns the 298.15 K reference
        // temperature; any other enthalpy throws.
        if (airMassFlowKgPerSecond == 0.0)
        {
            if (sensibleEnthalpyPowerKw == 0.0) return 298.15;
            throw new ArgumentOutOfRangeException(nameof(sensibleEnthalpyPowerKw), sensibleEnthalpyPowerKw, "Zero combustion-air flow cannot carry sensible enthalpy.");
        }

        // The target is specific enthalpy in kJ/kg, found by bisection between 200 K and 2500 K.
        double target = sensibleEnthalpyPowerKw / airMassFlowKgPerSecond;
        double lower = MinimumCombustionAirTemperatureKelvin, upper = 2500.0;
        double lowerEnergy = ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(_dryAirComposition, lower);
        double upperEnergy = ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(_dryAirComposition, upper);
        // Targets outside the endpoint enthalpies throw, so the loop only runs on a bracketed
        // root; bisection relies on enthalpy rising with temperature.
        if (target < lowerEnergy || target > upperEnergy) throw new ArgumentOutOfRangeException(nameof(sensibleEnthalpyPowerKw), sensibleEnthalpyPowerKw, "Combustion-air sensible enthalpy is outside the supported temperature domain.");
        // Sixty-four halvings shrink the 2300 K bracket to about 1.2e-16 K, below double
        // resolution at these temperatures, so the midpoint is fully converged.
        for (int i = 0; i < 64; i++)
        {
            double middle = 0.5 * (lower + upper);
            double middleEnergy = ShomateIdealGasThermodynamics.GetMixtureSpecificEnthalpyKjPerKg(_dryAirComposition, middle);
            if (middleEnergy < target) lower = middle; else upper = middle;
        }
        return 0.5 * (lower + upper);
    }

    /// <summary>
    /// Calculates one fuel's product, air, released-power and branch-energy balance.
    /// </summary>
    private FuelCombustionResult EvaluateFuel(
        CombustionFuelId fuelId,
        ZonalFuelConfiguration fuel,
        double fuelMassFlowKgPerSecond,
        double excessAirRatio,
        double? requestedMoistureMassFraction,
        double releaseEfficiency)
        => EvaluateFuelWithAir(fuelId, fuel, fuelMassFlowKgPerSecond, excessAirRatio * CalculateStoichiometricAir(fuel, fuelMassFlowKgPerSecond, requestedMoistureMassFraction), requestedMoistureMassFraction, releaseEfficiency);
    /// <summary>
    /// Negative net demand, when fuel-bound oxygen exceeds what oxidation needs, is clamped so the
    /// branch requires no air.
    /// </summary>
    private double CalculateStoichiometricAir(ZonalFuelConfiguration fuel, double mass, double? moisture) => Math.Max(0.0, CalculateNetOxygenDemand(fuel, mass, moisture)) / _airOxygenMassFraction;
    private static double CalculateNetOxygenDemand(ZonalFuelConfiguration fuel, double mass, double? moisture)
    {
        // The moisture override rescales the dry constituents: as-received moisture 0.5 with
        // override 0.4 gives (1 - 0.4) / (1 - 0.5) = 1.2, so each kilogram of fuel holds 20% more
        // carbon, hydrogen and sulfur.
        double m = fuel.MoistureMassFractionAsReceived, combustible = (1.0 - (moisture ?? m)) / (1.0 - m);
        double carbon = mass * fuel.CarbonMassFractionAsReceived * combustible;
        double hydrogen = mass * fuel.HydrogenMassFractionAsReceived * combustible;
        double sulfur = mass * fuel.SulfurMassFractionAsReceived * combustible;
        double initialOxygen = mass * fuel.OxygenMassFractionAsReceived * combustible;
        // Each term is product mass minus element mass, i.e. the oxygen taken up: per kg, carbon
        // needs about 2.664 kg, hydrogen about 7.936 kg and sulfur about 0.998 kg, less the oxygen
        // already in the fuel.
        return carbon * CarbonDioxideMolecularMassKgPerKmol / CarbonAtomicMassKgPerKmol - carbon
            + (hydrogen * WaterMolecularMassKgPerKmol / (2.0 * HydrogenAtomicMassKgPerKmol) - hydrogen)
            + (sulfur * SulfurDioxideMolecularMassKgPerKmol / SulfurAtomicMassKgPerKmol - sulfur)
            - initialOxygen;
    }
    /// <summary>Evaluates a branch with independent fuel and air arrival states.</summary>
    private FuelCombustionResult EvaluateFuelWithAir(CombustionFuelId fuelId, ZonalFuelConfiguration fuel, double fuelMassFlowKgPerSecond,
        double actualAirKgPerSecond, double? requestedMoistureMassFraction, double releaseEfficiency)
    {
        // A null override keeps the as-received moisture, making the combustible fraction exactly
        // one.
        double asReceivedMoisture = fuel.MoistureMassFractionAsReceived, moisture = requestedMoistureMassFraction ?? asReceivedMoisture;
        double combustibleFraction = (1.0 - moisture) / (1.0 - asReceivedMoisture);
        double carbon = fuelMassFlowKgPerSecond * fuel.CarbonMassFractionAsReceived * combustibleFraction;
        double hydrogen = fuelMassFlowKgPerSecond * fuel.HydrogenMassFractionAsReceived * combustibleFraction;
        double nitrogen = fuelMassFlowKgPerSecond * fuel.NitrogenMassFractionAsReceived * combustibleFraction;
        double sulfur = fuelMassFlowKgPerSecond * fuel.SulfurMassFractionAsReceived * combustibleFraction;
        // Water is the whole fuel moisture at the effective fraction, not rescaled, and is added
        // to formed water as vapor.
        double water = fuelMassFlowKgPerSecond * moisture;
        // Ash scales with the combustible fraction like the other dry constituents and is carried
        // in the product gas as entrained ash.
        double ash = fuelMassFlowKgPerSecond * fuel.AshMassFractionAsReceived * combustibleFraction;
        double carbonDioxide = carbon * CarbonDioxideMolecularMassKgPerKmol / CarbonAtomicMassKgPerKmol;
        double formedWater = hydrogen * WaterMolecularMassKgPerKmol / (2.0 * HydrogenAtomicMassKgPerKmol);
        double sulfurDioxide = sulfur * SulfurDioxideMolecularMassKgPerKmol / SulfurAtomicMassKgPerKmol;
        // Required oxygen equals the net demand unless that demand is negative, in which case both
        // are zero.
        double stoichiometricAir = CalculateStoichiometricAir(fuel, fuelMassFlowKgPerSecond, requestedMoistureMassFraction);
        double requiredOxygen = stoichiometricAir * _airOxygenMassFraction;
        double actualOxygen = actualAirKgPerSecond * _airOxygenMassFraction;
        double actualNitrogen = actualAirKgPerSecond * _airNitrogenMassFraction;
        // Leftover oxygen uses the unclamped demand, so a fuel with surplus bound oxygen adds that
        // surplus to the products.
        double oxygenBalance = actualOxygen - CalculateNetOxygenDemand(fuel, fuelMassFlowKgPerSecond, requestedMoistureMassFraction);
        // Within 10^-10 kg/s a negative value becomes zero; a larger shortfall throws, which an
        // excess-air ratio of at least one prevents on the Evaluate path.
        oxygenBalance = RemoveNegativeRoundoff(oxygenBalance);

        // Product nitrogen is fuel nitrogen plus air nitrogen; product oxygen is only the cleaned
        // balance.
        var products = new CombustionSpeciesMassFlows(carbonDioxide, formedWater + water, nitrogen + actualNitrogen, oxygenBalance, sulfurDioxide, ash);
        // The heating value is corrected to the effective moisture before release efficiency is
        // applied.
        double refHeating = CalculateEffectiveLowerHeatingValue(fuel.LowerHeatingValueAsReceivedKjPerKg, asReceivedMoisture, moisture);
        double chemicalPower = fuelMassFlowKgPerSecond * refHeating;
        double releasedPower = releaseEfficiency * chemicalPower;
        double unreleasedPower = chemicalPower - releasedPower;
        double inputMass = fuelMassFlowKgPerSecond + actualAirKgPerSecond;
        double massResidual = inputMass - products.TotalKgPerSecond;
        // Released and unreleased power sum to chemical power by construction, so this branch
        // residual only reflects rounding.
        var boundaryResidual = ThermalResidual.FromPowerTerms(chemicalPower, releasedPower + unreleasedPower, _minimumBalanceReferencePowerKw);

        return new FuelCombustionResult(fuelId, fuelMassFlowKgPerSecond, refHeating, fuel.InletTemperatureKelvin, fuel.InletPressureKpaAbsolute, chemicalPower, releasedPower, unreleasedPower, requiredOxygen, stoichiometricAir, actualAirKgPerSecond, products,
            massResidual, boundaryResidual);
    }

    private static double CalculateEffectiveLowerHeatingValue(double referenceLowerHeatingValueKjPerKg, double referenceMoistureMassFraction, double effectiveMoistureMassFraction)
    {
        // Converts as-received LHV to a dry basis by adding back the vaporization of its own
        // moisture: 7,000 kJ/kg at 0.5 moisture gives (7,000 + 1,221) / 0.5 = 16,442 kJ/kg.
        double dryCombustibleHj = (referenceLowerHeatingValueKjPerKg + MoistureVaporizationEnergyKjPerKg * referenceMoistureMassFraction) / (1.0 - referenceMoistureMassFraction);
        // Rewetting 16,442 kJ/kg at moisture 0.4 gives 9,865.2 - 976.8 = 8,888.4 kJ/kg; at the
        // reference moisture it returns the original value, and very wet fuel is floored at zero.
        return Math.Max(0d, dryCombustibleHj * (1.0 - effectiveMoistureMassFraction) - MoistureVaporizationEnergyKjPerKg * effectiveMoistureMassFraction);
    }

    /// <summary>
    /// Creates the product stream, supplying sensible input enthalpy when the ash-inclusive product flow is positive.
    /// </summary>
    private HotGasStream CreateProductStream(CombustionSpeciesMassFlows products, double sensibleInputPowerKw)
    {
        // With no product mass the stream is empty at 298.15 K with dry-air composition, so no
        // composition is built from zero masses.
        if (products.TotalKgPerSecond == 0.0)
        {
            return new HotGasStream(
                massFlowKgPerSecond: 0.0,
                temperatureKelvin: 298.15,
                composition: _dryAirComposition,
                inactiveMassFlowThresholdKgPerSecond: _inactiveHotGasMassFlowKgPerSecond);
        }

        GasComposition composition = GasComposition.FromSpeciesMasses(
            products.CarbonDioxideKgPerSecond,
            products.WaterVaporKgPerSecond,
            products.NitrogenKgPerSecond,
            products.OxygenKgPerSecond,
            products.SulfurDioxideKgPerSecond,
            products.EntrainedAshKgPerSecond);
        // With zero input power the stream stays at the 298.15 K starting temperature and no
        // enthalpy solve is needed.
        if (sensibleInputPowerKw == 0.0)
        {
            return new HotGasStream(
                massFlowKgPerSecond: products.TotalKgPerSecond,
                temperatureKelvin: 298.15,
                composition: composition,
                inactiveMassFlowThresholdKgPerSecond: _inactiveHotGasMassFlowKgPerSecond);
        }

        // A stream is first built at 298.15 K so that WithEnthalpyFlowKw can solve the temperature
        // matching the input power.
        var stagingStream = new HotGasStream(
            massFlowKgPerSecond: products.TotalKgPerSecond,
            temperatureKelvin: 298.15,
            composition: composition,
            inactiveMassFlowThresholdKgPerSecond: _inactiveHotGasMassFlowKgPerSecond);

        try
        {
            return stagingStream.WithEnthalpyFlowKw(sensibleInputPowerKw);
        }
        catch (ArgumentOutOfRangeException exception)
        {
            throw new InvalidOperationException(
                $"Sensible input power {sensibleInputPowerKw:R} kW cannot be represented within the documented " +
                $"product-gas temperature domain ending at {2500.0:R} K. " +
                "No silent temperature clamp is allowed.",
                exception);
        }
    }

    /// <summary>
    /// Solves constant-pressure combustion using chemical fuel power plus induced combustion-air sensible enthalpy.
    /// </summary>
    internal static double? CalculateTheoreticalAdiabaticFlameTemperatureKelvin(
        HotGasStream gasOut,
        double totalChemicalPowerKw,
        double combustionAirSensibleEnthalpyPowerKw)
    {
        // Returns null when gasOut reports itself inactive or no chemical power exists, since
        // either leaves no flame to solve.
        if (!gasOut.IsActive || totalChemicalPowerKw <= 0.0)
            return null;

        double totalEnergyMassFlow = totalChemicalPowerKw + combustionAirSensibleEnthalpyPowerKw;
        // Specific enthalpy is total power over gas mass flow; the solver may still return null if
        // no temperature matches.
        double targetSpecificEnthalpy = totalEnergyMassFlow / gasOut.MassFlowKgPerSecond;
        return ShomateIdealGasThermodynamics.TrySolveMixtureTemperatureKelvin(gasOut.Composition, targetSpecificEnthalpy);
    }

    private static double? CalculateDryOxygenMoleFraction(CombustionSpeciesMassFlows products)
    {
        double oxygenMoles = products.OxygenKgPerSecond / OxygenMolecularMassKgPerKmol;
        // Water vapor and ash are left out of the sum, giving a dry basis; 1 kmol oxygen among 20
        // kmol dry species gives 0.05.
        double drySpeciesMoles =
            products.CarbonDioxideKgPerSecond / CarbonDioxideMolecularMassKgPerKmol +
            products.NitrogenKgPerSecond / NitrogenMolecularMassKgPerKmol +
            oxygenMoles +
            products.SulfurDioxideKgPerSecond / SulfurDioxideMolecularMassKgPerKmol;
        // Null when there are no dry moles, for example an empty product stream.
        return drySpeciesMoles > 0.0 ? oxygenMoles / drySpeciesMoles : null;
    }

    /// <summary>
    /// Rejects impossible or misordered operating points before material state is constructed.
    /// </summary>
    private void ValidateOperatingPoint(CombustionSourceInput input)
    {
        RequireCombustionAirTemperature(input.CombustionAirInletTemperatureKelvin);
        RequireCombustionAirTemperature(input.CombustionAirTemperatureKelvin);
        // Air may be preheated but not cooled between inlet and burner.
        if (input.CombustionAirTemperatureKelvin < input.CombustionAirInletTemperatureKelvin)
        {
            throw new ArgumentOutOfRangeException(nameof(input), input.CombustionAirTemperatureKelvin, "Combustion-air temperature must not be below its inlet temperature.");
        }
        RequireMassFlowWithinLimit(input.BaseFuelMassFlowKgPerSecond, _configuration.BaseFuel.MaximumMassFlowKgPerSecond, nameof(input.BaseFuelMassFlowKgPerSecond));
        RequireMassFlowWithinLimit(input.AssistFuelMassFlowKgPerSecond, _configuration.AssistFuel.MaximumMassFlowKgPerSecond, nameof(input.AssistFuelMassFlowKgPerSecond));
        // Excess-air ratios are checked against configured bounds, whose minimum of at least one
        // keeps complete oxidation from running short of oxygen.
        RequireExcessAirRatioWithinLimits(input.BaseFuelExcessAirRatio, nameof(input.BaseFuelExcessAirRatio));
        RequireExcessAirRatioWithinLimits(input.AssistFuelExcessAirRatio, nameof(input.AssistFuelExcessAirRatio));
    }

    private static void RequireCombustionAirTemperature(double value)
    {
        // Both ends are inclusive: 200 K and 2500 K pass.
        if (!double.IsFinite(value) || value < MinimumCombustionAirTemperatureKelvin || value > 2500.0)
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, $"Combustion-air temperature must be between {MinimumCombustionAirTemperatureKelvin:R} K and {2500.0:R} K.");
        }
    }

    private static void RequireNonNegativeFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite and non-negative.");
        }
    }

    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
            throw new ArgumentOutOfRangeException(parameterName, value, "Value must be finite.");
    }

    private void RequireExcessAirRatioWithinLimits(double value, string parameterName)
    {
        // Bounds are inclusive and come from configuration already checked to have minimum of at
        // least one and maximum no lower than minimum.
        if (value < _configuration.MinimumExcessAirRatio || value > _configuration.MaximumExcessAirRatio)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, $"Excess-air ratio must be between {_configuration.MinimumExcessAirRatio:R} and {_configuration.MaximumExcessAirRatio:R}.");
        }
    }

    private static void ValidateConfiguration(ZonalCombustionConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration.BaseFuel);
        ArgumentNullException.ThrowIfNull(configuration.AssistFuel);

        // Oxygen must be positive because its mass fraction divides oxygen demand into
        // stoichiometric air; nitrogen may be zero.
        RequirePositiveFraction(configuration.AirOxygenMoleFraction, nameof(configuration.AirOxygenMoleFraction));
        RequireClosedFraction(configuration.AirNitrogenMoleFraction, nameof(configuration.AirNitrogenMoleFraction));
        double airMoleSum = configuration.AirOxygenMoleFraction + configuration.AirNitrogenMoleFraction;
        // The sum must be within 10^-9 of one, so the derived mass fractions also close.
        if (!double.IsFinite(airMoleSum) || Math.Abs(airMoleSum - 1.0) > CompositionTolerance)
        {
            throw new ArgumentException("Air oxygen and nitrogen mole fractions must sum to 1.", nameof(configuration));
        }

        // A minimum of one means excess-air air always covers the full stoichiometric oxygen
        // demand on the Evaluate path.
        if (!double.IsFinite(configuration.MinimumExcessAirRatio) || configuration.MinimumExcessAirRatio < 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(configuration.MinimumExcessAirRatio), configuration.MinimumExcessAirRatio, "Complete oxidation requires a minimum excess-air ratio greater than or equal to 1.");
        }

        if (!double.IsFinite(configuration.MaximumExcessAirRatio) || configuration.MaximumExcessAirRatio < configuration.MinimumExcessAirRatio)
        {
            throw new ArgumentOutOfRangeException(nameof(configuration.MaximumExcessAirRatio), configuration.MaximumExcessAirRatio, "Maximum excess-air ratio must be finite and no lower than the minimum.");
        }

        ValidateFuelConfiguration(configuration.BaseFuel, nameof(configuration.BaseFuel));
        ValidateFuelConfiguration(configuration.AssistFuel, nameof(configuration.AssistFuel));
    }

    private static void ValidateFuelConfiguration(ZonalFuelConfiguration fuel, string parameterName)
    {
        // A zero maximum flow is allowed and marks a fuel that can carry no flow.
        if (!double.IsFinite(fuel.MaximumMassFlowKgPerSecond) || fuel.MaximumMassFlowKgPerSecond < 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, "Maximum fuel mass flow must be finite and non-negative.");
        }

        if (!double.IsFinite(fuel.LowerHeatingValueAsReceivedKjPerKg) || fuel.LowerHeatingValueAsReceivedKjPerKg <= 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, "As-received lower heating value must be finite and greater than zero.");
        }

        if (!double.IsFinite(fuel.InletTemperatureKelvin) || fuel.InletTemperatureKelvin <= 0.0)
            throw new ArgumentOutOfRangeException(parameterName, "Fuel inlet temperature must be finite and greater than zero kelvin.");
        if (!double.IsFinite(fuel.InletPressureKpaAbsolute) || fuel.InletPressureKpaAbsolute <= 0.0)
            throw new ArgumentOutOfRangeException(parameterName, "Fuel inlet pressure must be finite and greater than zero absolute pressure.");

        double[] composition =
        {
            fuel.CarbonMassFractionAsReceived,
            fuel.HydrogenMassFractionAsReceived,
            fuel.OxygenMassFractionAsReceived,
            fuel.NitrogenMassFractionAsReceived,
            fuel.SulfurMassFractionAsReceived,
            fuel.MoistureMassFractionAsReceived,
            fuel.AshMassFractionAsReceived
        };

        // Each fraction is checked on its own before the sum, so a negative entry cannot be hidden
        // by others that overshoot.
        foreach (double fraction in composition)
        {
            RequireClosedFraction(fraction, parameterName);
        }

        double compositionSum = composition.Sum();
        if (!double.IsFinite(compositionSum) || Math.Abs(compositionSum - 1.0) > CompositionTolerance)
        {
            throw new ArgumentException("Fuel as-received mass fractions must sum to 1.", parameterName);
        }
        double combustibleFraction = fuel.CarbonMassFractionAsReceived + fuel.HydrogenMassFractionAsReceived + fuel.SulfurMassFractionAsReceived;
        // Only fuels that may carry flow must contain an oxidisable element; a zero-maximum fuel
        // may be fully inert.
        if (fuel.MaximumMassFlowKgPerSecond > 0.0 && combustibleFraction <= 0.0)
        {
            throw new ArgumentException("An enabled fuel must contain carbon, hydrogen or sulfur.", parameterName);
        }
    }

    private static double RemoveNegativeRoundoff(double value)
    {
        // Non-negative values pass unchanged, including exact zero.
        if (value >= 0.0)
        {
            return value;
        }

        if (value >= -RoundoffToleranceKgPerSecond)
        {
            return 0.0;
        }

        throw new InvalidOperationException($"Complete-oxidation products produced a negative oxygen flow of {value:R} kg/s.");
    }

    private static void RequireMassFlowWithinLimit(double value, double maximum, string parameterName)
    {
        // Only the upper bound is checked here; the lower bound is checked by the callers' own
        // rules.
        if (value > maximum)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, $"Fuel mass flow must not exceed the configured maximum of {maximum:R} kg/s.");
        }
    }

    private static void RequireClosedFraction(double value, string parameterName)
    {
        if (!double.IsFinite(value) || value < 0.0 || value > 1.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Fraction must be finite and between 0 and 1.");
        }
    }

    private static void RequirePositiveFraction(double value, string parameterName)
    {
        // Range is checked first, so a value above one fails with the closed-range message before
        // the positivity check.
        RequireClosedFraction(value, parameterName);
        if (value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, value, "Fraction must be greater than zero.");
        }
    }

    /// <summary>
    /// Calculates the chemical power of one fuel flow from its moisture-corrected lower heating value. In kW.
    /// </summary>
    internal static double CalculateChemicalPowerKw(ZonalFuelConfiguration fuel, double mass, double? moisture)
    {
        double effectiveMoisture = moisture ?? fuel.MoistureMassFractionAsReceived;
        // The same moisture correction as in branch evaluation is used, so this power matches a
        // branch's chemical power for equal inputs.
        return mass * CalculateEffectiveLowerHeatingValue(fuel.LowerHeatingValueAsReceivedKjPerKg, fuel.MoistureMassFractionAsReceived, effectiveMoisture);
    }

    /// <summary>
    /// Calculates the part of one fuel flow that passes into the gas, excluding its moisture-corrected ash.
    /// </summary>
    internal static double CalculateNetFuelGasTransfer(ZonalFuelConfiguration fuel, double mass, double? moisture)
    {
        double effectiveMoisture = moisture ?? fuel.MoistureMassFractionAsReceived;
        // Ash is rescaled with the dry fraction: ash 0.02 at as-received moisture 0.5 with
        // override 0.4 becomes 0.024, so 97.6% of the fuel mass enters the gas.
        return mass * (1.0 - fuel.AshMassFractionAsReceived * (1.0 - effectiveMoisture) / (1.0 - fuel.MoistureMassFractionAsReceived));
    }

    /// <summary>
    /// Rejects a supplied fuel moisture override outside zero to 0.95.
    /// </summary>
    internal static void ValidateMoistureOverride(double? value)
    {
        // A null override passes; the 0.95 ceiling keeps at least 5% of each kilogram of fuel as
        // dry matter.
        if (value.HasValue && (!double.IsFinite(value.Value) || value.Value < 0.0 || value.Value > 0.95))
        {
            throw new ArgumentOutOfRangeException("input", "Fuel moisture must be between zero and 0.95.");
        }
    }
}
