/*
 * Advances the drum-metal temperature by one backward-Euler step, in which the metal exchanges
 * heat with a fluid inventory and with an ambient boundary through fixed conductances. The kernel
 * reads its heat capacity and conductances from the configuration once, at construction. Evaluate
 * then validates an input, solves the single-node equation in closed form, derives the three power
 * terms from the new temperature, checks their balance and packages everything in a result. The
 * result's CreateDrumMetalNodeOut supplies the next step's MetalNodeIn, so a chain started from
 * CreateInitialState keeps passing the heat-capacity check. Failures surface as exceptions rather
 * than clamped values.
 */
using System;
using Sollania.Contracts.Thermal;
using Sollania.Contracts.Zonal;
using Sollania.Engine.Simulation.Zonal.State;

namespace Sollania.Engine.Simulation.Zonal.Coupling;

/// <summary>
/// Inputs for one implicit single-thermal-body drum-metal closure.
///
/// The metal node participates through its own heat capacity.
/// </summary>
internal readonly record struct DrumMetalCouplingInput(
    double StepSeconds,
    double InventoryTemperatureKelvin,
    double AmbientTemperatureKelvin,
    ThermalNodeState MetalNodeIn,
    bool VaporIsRepresentable,
    double? LatentHeatOfVaporizationKjPerKilogram);

/// <summary>
/// An evaluated drum-metal candidate and its single resulting ThermalNodeState.
/// </summary>
internal readonly record struct DrumMetalCouplingResult
{
    /// <summary>
    /// Stores values that Evaluate has already solved, without recomputing them; the split
    /// magnitudes below are derived on read from the two signed powers.
    /// </summary>
    internal DrumMetalCouplingResult(
        DrumMetalCouplingInput input,
        double metalTemperatureKelvin,
        double inventoryToMetalPowerKw,
        double metalToEnvironmentPowerKw,
        double metalStorageRateKw,
        double? wallCondensationEquivalentMassFlowKgPerSecond,
        ThermalResidual metalBalanceResidual)
    {
        Input = input;
        DrumMetalTemperatureKelvin = metalTemperatureKelvin;
        InventoryToDrumMetalPowerKw = inventoryToMetalPowerKw;
        DrumMetalToEnvironmentPowerKw = metalToEnvironmentPowerKw;
        DrumMetalStorageRateKw = metalStorageRateKw;
        DrumWallCondensationEquivalentMassFlowKgPerSecond =
            wallCondensationEquivalentMassFlowKgPerSecond;
        DrumMetalBalanceResidual = metalBalanceResidual;
    }

    public DrumMetalCouplingInput Input { get; }

    public ThermalNodeId NodeId => ThermalNodeId.DrumMetal;

    public double DrumMetalTemperatureKelvin { get; }

    /// <summary>
    /// Energy is measured from the node's own reference temperature; with the 0 K reference set by
    /// CreateInitialState, C = 100 kJ/K and T = 331.6 K give 33160 kJ.
    /// </summary>
    public double DrumMetalStoredEnergyKj =>
        Input.MetalNodeIn.HeatCapacityKjPerKelvin
        * (DrumMetalTemperatureKelvin - Input.MetalNodeIn.EnergyReferenceTemperatureKelvin);

    /// <summary>
    /// Positive when the metal node absorbs power from the inventory body.
    /// </summary>
    public double InventoryToDrumMetalPowerKw { get; }

    /// <summary>
    /// Positive when the metal node loses power to its ambient boundary.
    /// </summary>
    public double DrumMetalToEnvironmentPowerKw { get; }

    /// <summary>
    /// Power going into sensible storage, C/dt times the step's temperature change; it is negative
    /// when the metal cools.
    /// </summary>
    public double DrumMetalStorageRateKw { get; }

    /// <summary>
    /// A unique non-negative magnitude for drum power entering the metal body.
    /// </summary>
    public double DrumWallCoolingPowerKw =>
        Math.Max(InventoryToDrumMetalPowerKw, 0d);

    /// <summary>
    /// A unique non-negative magnitude for power leaving the metal body to the
    /// fluid inventory. The contact it represents is separate from wall cooling.
    /// </summary>
    public double DrumMetalReturnPowerKw =>
        Math.Max(-InventoryToDrumMetalPowerKw, 0d);

    /// <summary>
    /// This and the heat-gain property split the signed environment power, so at most one of the
    /// two is nonzero for any result.
    /// </summary>
    public double DrumMetalEnvironmentLossPowerKw =>
        Math.Max(DrumMetalToEnvironmentPowerKw, 0d);

    public double DrumMetalEnvironmentHeatGainPowerKw =>
        Math.Max(-DrumMetalToEnvironmentPowerKw, 0d);

    /// <summary>
    /// Equivalent condensation rate from the drum-cooling branch when vapor is
    /// representable. Only positive drum cooling contributes, whereas
    /// metal returning power does not.
    /// </summary>
    public double? DrumWallCondensationEquivalentMassFlowKgPerSecond { get; }

    /// <summary>
    /// Computed by ThermalResidual.FromPowerTerms with the contact power as input and environment
    /// plus storage as accounted power; Evaluate has already rejected any result whose PowerKw
    /// magnitude exceeds the tolerance.
    /// </summary>
    public ThermalResidual DrumMetalBalanceResidual { get; }

    /// <summary>
    /// Keeps the input node's heat capacity and reference temperature and replaces only the
    /// temperature, so the returned state passes Validate on the next step with the same kernel.
    /// </summary>
    public ThermalNodeState CreateDrumMetalNodeOut() => new(
        ThermalNodeId.DrumMetal,
        Input.MetalNodeIn.HeatCapacityKjPerKelvin,
        Input.MetalNodeIn.EnergyReferenceTemperatureKelvin,
        DrumMetalTemperatureKelvin);
}

/// <summary>
/// Calculates the one-step drum-metal storage/contact/environment balance.
/// </summary>
internal sealed class DrumMetalCouplingKernel
{
    /// <summary>
    /// Set once from configuration; Validate requires each input node to carry this same value
    /// within a tolerance of 1e-12 relative.
    /// </summary>
    private readonly double _metalHeatCapacityKjPerKelvin;
    private readonly double _inventoryToMetalConductanceKwPerKelvin;
    private readonly double _metalToEnvironmentConductanceKwPerKelvin;
    private readonly double _unitBalanceAbsoluteToleranceKw;
    private readonly double _minimumBalanceReferencePowerKw;

    /// <summary>
    /// Every value is checked before any field is stored. Zero conductances are allowed and simply
    /// remove that coupling path, but heat capacity must be positive because it becomes the storage
    /// conductance.
    /// </summary>
    public DrumMetalCouplingKernel(
        ZonalSteamWaterSystemConfiguration configuration,
        double unitBalanceAbsoluteToleranceKw,
        double minimumBalanceReferencePowerKw)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        RequirePositiveFinite(
            configuration.DrumMetalHeatCapacityKjPerKelvin,
            nameof(ZonalSteamWaterSystemConfiguration.DrumMetalHeatCapacityKjPerKelvin));
        RequireNonNegativeFinite(
            configuration.InventoryToDrumMetalConductanceKwPerKelvin,
            nameof(ZonalSteamWaterSystemConfiguration.InventoryToDrumMetalConductanceKwPerKelvin));
        RequireNonNegativeFinite(
            configuration.DrumMetalEnvironmentLossConductanceKwPerKelvin,
            nameof(ZonalSteamWaterSystemConfiguration.DrumMetalEnvironmentLossConductanceKwPerKelvin));
        RequirePositiveFinite(
            unitBalanceAbsoluteToleranceKw,
            nameof(unitBalanceAbsoluteToleranceKw));
        RequirePositiveFinite(
            minimumBalanceReferencePowerKw,
            nameof(minimumBalanceReferencePowerKw));

        _metalHeatCapacityKjPerKelvin =
            configuration.DrumMetalHeatCapacityKjPerKelvin;
        _inventoryToMetalConductanceKwPerKelvin =
            configuration.InventoryToDrumMetalConductanceKwPerKelvin;
        _metalToEnvironmentConductanceKwPerKelvin =
            configuration.DrumMetalEnvironmentLossConductanceKwPerKelvin;
        _unitBalanceAbsoluteToleranceKw = unitBalanceAbsoluteToleranceKw;
        _minimumBalanceReferencePowerKw = minimumBalanceReferencePowerKw;
    }

    /// <summary>
    /// The configured metal is isolated and at its configured ambient boundary.
    /// </summary>
    public ThermalNodeState CreateInitialState(double ambientTemperatureKelvin)
    {
        // A reference temperature of 0 makes stored energy equal to C times the absolute
        // temperature.
        RequirePositiveFinite(
            ambientTemperatureKelvin,
            nameof(ambientTemperatureKelvin));

        return new ThermalNodeState(
            ThermalNodeId.DrumMetal,
            _metalHeatCapacityKjPerKelvin,
            energyReferenceTemperatureKelvin: 0d,
            temperatureKelvin: ambientTemperatureKelvin);
    }

    /// <summary>
    /// Solves the single-node implicit temperature. No intermediate temperature
    /// is exposed or committed independently.
    /// </summary>
    public DrumMetalCouplingResult Evaluate(DrumMetalCouplingInput input)
    {
        // Bad input throws ArgumentException or ArgumentOutOfRangeException before any arithmetic
        // runs.
        Validate(input);

        // C/dt expresses storage as a conductance; for example, 100 kJ/K over 10 s gives 10 kW/K.
        double storageConductanceKwPerKelvin =
            _metalHeatCapacityKjPerKelvin / input.StepSeconds;
        double totalConductanceKwPerKelvin =
            storageConductanceKwPerKelvin
            + _inventoryToMetalConductanceKwPerKelvin
            + _metalToEnvironmentConductanceKwPerKelvin;

        // Backward Euler: C/dt·(T1−T0) = Gi·(Tinv−T1) + Ge·(Tamb−T1), solved for T1−T0. With
        // storage 10, Gi 2, Ge 0.5, T0 300, Tinv 500 and Tamb 290, this gives (2·200 + 0.5·(−10))
        // / 12.5 = 31.6 K, so T1 = 331.6 K. The denominator is positive because the storage
        // conductance is positive.
        double temperatureChangeKelvin =
            (_inventoryToMetalConductanceKwPerKelvin
                * (input.InventoryTemperatureKelvin - input.MetalNodeIn.TemperatureKelvin)
             + _metalToEnvironmentConductanceKwPerKelvin
                * (input.AmbientTemperatureKelvin - input.MetalNodeIn.TemperatureKelvin))
            / totalConductanceKwPerKelvin;

        double metalTemperatureKelvin =
            input.MetalNodeIn.TemperatureKelvin + temperatureChangeKelvin;
        if (!double.IsFinite(metalTemperatureKelvin))
        {
            throw new InvalidOperationException(
                "The implicit drum-metal temperature must remain finite.");
        }

        // T1 is a weighted average of T0, Tinv and Tamb with non-negative weights, so it must lie
        // within their range; a value outside that range signals numeric breakdown.
        double temperatureLowerBoundKelvin = Math.Min(
            input.MetalNodeIn.TemperatureKelvin,
            Math.Min(input.InventoryTemperatureKelvin, input.AmbientTemperatureKelvin));
        double temperatureUpperBoundKelvin = Math.Max(
            input.MetalNodeIn.TemperatureKelvin,
            Math.Max(input.InventoryTemperatureKelvin, input.AmbientTemperatureKelvin));
        // The slack is 1e-12 of the larger bound, and at least 1e-12 K; for an upper bound of 500
        // K it is 5e-10 K, which absorbs rounding in the division.
        double boundComparisonToleranceKelvin =
            1e-12 * Math.Max(1d, temperatureUpperBoundKelvin);
        if (metalTemperatureKelvin
            < temperatureLowerBoundKelvin - boundComparisonToleranceKelvin
            || metalTemperatureKelvin
            > temperatureUpperBoundKelvin + boundComparisonToleranceKelvin)
        {
            throw new InvalidOperationException(
                "The implicit drum-metal temperature left its bounded input interval.");
        }

        // The powers come from the solved T1, not T0, which is what makes the step implicit. In
        // the example, contact power is 2·(500−331.6) = 336.8 kW and environment power is
        // 0.5·(331.6−290) = 20.8 kW.
        double inventoryToMetalPowerKw =
            _inventoryToMetalConductanceKwPerKelvin
            * (input.InventoryTemperatureKelvin - metalTemperatureKelvin);
        double metalToEnvironmentPowerKw =
            _metalToEnvironmentConductanceKwPerKelvin
            * (metalTemperatureKelvin - input.AmbientTemperatureKelvin);
        // In the example this is 10·31.6 = 316 kW, and 20.8 + 316 = 336.8 kW matches the contact
        // power, so the residual is only rounding.
        double metalStorageRateKw =
            storageConductanceKwPerKelvin * temperatureChangeKelvin;

        RequireCalculatedFinite(inventoryToMetalPowerKw, "inventory-to-metal power");
        RequireCalculatedFinite(
            metalToEnvironmentPowerKw,
            "metal-to-environment power");
        RequireCalculatedFinite(metalStorageRateKw, "metal storage rate");

        ThermalResidual metalBalanceResidual = ThermalResidual.FromPowerTerms(
            inputPowerKw: inventoryToMetalPowerKw,
            accountedPowerKw: metalToEnvironmentPowerKw + metalStorageRateKw,
            _minimumBalanceReferencePowerKw);
        // Only the absolute power residual is compared here; the reference power passed above does
        // not enter this test.
        if (Math.Abs(metalBalanceResidual.PowerKw) > _unitBalanceAbsoluteToleranceKw)
        {
            throw new InvalidOperationException(
                "The drum-metal closure exceeded its configured balance tolerance.");
        }

        // Only the positive part counts, so when the metal returns heat to the inventory the
        // condensation-equivalent flow is zero rather than negative.
        double? drumWallCondensationEquivalentMassFlowKgPerSecond =
            CalculateCondensationEquivalentMassFlowKgPerSecond(
                input,
                Math.Max(inventoryToMetalPowerKw, 0d));

        return new DrumMetalCouplingResult(
            input,
            metalTemperatureKelvin,
            inventoryToMetalPowerKw,
            metalToEnvironmentPowerKw,
            metalStorageRateKw,
            drumWallCondensationEquivalentMassFlowKgPerSecond,
            metalBalanceResidual);
    }

    private static double? CalculateCondensationEquivalentMassFlowKgPerSecond(
        DrumMetalCouplingInput input,
        double wallCoolingPowerKw)
    {
        // Null means no condensation figure applies: vapor is not representable, or the latent
        // heat is missing, non-finite or not positive. A wall cooling power of zero still yields
        // 0, not null.
        if (!input.VaporIsRepresentable
            || input.LatentHeatOfVaporizationKjPerKilogram is not { } latentHeat
            || !double.IsFinite(latentHeat)
            || latentHeat <= 0d)
        {
            return null;
        }

        // For example, 336.8 kW over 2000 kJ/kg gives 0.1684 kg/s.
        double equivalentMassFlow = wallCoolingPowerKw / latentHeat;
        // The quotient can still overflow when the latent heat is tiny; in that case null is
        // returned instead of an infinite flow.
        return double.IsFinite(equivalentMassFlow) ? equivalentMassFlow : null;
    }

    private void Validate(DrumMetalCouplingInput input)
    {
        ArgumentNullException.ThrowIfNull(input.MetalNodeIn);
        RequirePositiveFinite(input.StepSeconds, nameof(input.StepSeconds));
        RequirePositiveFinite(
            input.InventoryTemperatureKelvin,
            nameof(input.InventoryTemperatureKelvin));
        RequirePositiveFinite(
            input.AmbientTemperatureKelvin,
            nameof(input.AmbientTemperatureKelvin));
        // Only the drum node is accepted, because the result always writes back as
        // ThermalNodeId.DrumMetal.
        if (input.MetalNodeIn.NodeId != ThermalNodeId.DrumMetal)
        {
            throw new ArgumentException(
                "The isolated drum-metal kernel requires its dedicated thermal node.",
                nameof(input));
        }

        // The tolerance is 1e-12 relative to the configured capacity, with a floor of 1e-12 kJ/K.
        // Values that differ only by rounding are accepted, while a node carrying a different
        // capacity is rejected.
        double heatCapacityComparisonToleranceKjPerKelvin = Math.Max(
            1e-12,
            1e-12 * _metalHeatCapacityKjPerKelvin);
        if (Math.Abs(
                input.MetalNodeIn.HeatCapacityKjPerKelvin
                - _metalHeatCapacityKjPerKelvin)
            > heatCapacityComparisonToleranceKjPerKelvin)
        {
            throw new ArgumentException(
                "The drum-metal node heat capacity does not match configuration.",
                nameof(input));
        }
    }

    /// <summary>
    /// Used for derived quantities, so a breach throws InvalidOperationException, unlike the
    /// argument checks below, which name a parameter.
    /// </summary>
    private static void RequireCalculatedFinite(double value, string quantity)
    {
        if (!double.IsFinite(value))
        {
            throw new InvalidOperationException(
                $"The {quantity} must remain finite.");
        }
    }

    private static void RequireNonNegativeFinite(
        double value,
        string parameterName)
    {
        // NaN fails IsFinite and is rejected here, before the sign comparison, which NaN would
        // otherwise pass.
        if (!double.IsFinite(value) || value < 0d)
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
        // Unlike the check above, this one also rejects zero, which matters for the time step
        // because it divides the heat capacity in Evaluate.
        if (!double.IsFinite(value) || value <= 0d)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                value,
                "Value must be finite and greater than zero.");
        }
    }
}
