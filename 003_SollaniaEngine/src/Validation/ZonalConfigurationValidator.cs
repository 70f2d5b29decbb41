/*
 * Checks a zonal boiler plant configuration and returns every problem it finds, each with an error
 * code, a dotted property path and a message, instead of stopping at the first. Validate works
 * through the sections in a fixed order: it reports missing sections, applies per-field numeric
 * rules and cross-field rules, and builds simulation parameter and kernel objects on trial so that
 * their ArgumentExceptions become errors. A reflection pass reports non-finite doubles down to a
 * fixed depth, so the numeric Require helpers skip NaN and infinity and leave that case to it.
 * ValidateForRuntime runs Validate and then adds saturation-property and pressure-relationship
 * checks, which need a steam-water section. One builder is handed down to every helper, and errors
 * reach it only through Add and its three wrappers, each of which fixes the error code.
 */
using System.Collections.Immutable;
using Sollania.Contracts.Zonal;

namespace Sollania.Engine.Validation;

/// <summary>
/// Holds only constants and static methods, so each call builds its own error list and calls share
/// no mutable state.
/// </summary>
public static class ZonalConfigurationValidator
{
    /// <summary>
    /// Absolute tolerance for sums and equalities. RequireSum accepts 0.9999999995 against an
    /// expected 1.0, a gap of 5e-10, but rejects 0.999. The same value pads the
    /// header-to-atmosphere pressure equality and the safety-valve margin comparison.
    /// </summary>
    private const double CompositionTolerance = 1.0E-9;
    /// <summary>
    /// Lower bound for Numerics.MacroStepSeconds in ValidateNumerics. The check is inclusive, so
    /// 0.005 passes and 0.004 fails.
    /// </summary>
    private const double MinimumCampaignMacroStepSeconds = 0.005;
    /// <summary>
    /// Upper bound for Numerics.MacroStepSeconds, also inclusive: 0.020 passes and 0.025 fails. It
    /// is also the lower limit for each fuel's ResponseTimeConstantSeconds, so no release time
    /// constant may be shorter than the largest allowed macro step.
    /// </summary>
    private const double MaximumProductionMacroStepSeconds = 0.020;
    /// <summary>
    /// Returns an empty array only when no rule fires. Errors keep the order in which the checks
    /// ran, so the same input always yields the same sequence. A null configuration yields a single
    /// ConfigurationRequired error with an empty path, and nothing else is checked.
    /// </summary>
    public static ImmutableArray<ZonalConfigurationValidationError> Validate(
        ZonalPlantConfiguration? configuration)
    {
        // Every helper below appends to this one builder. It is frozen into the returned array
        // only at the end.
        var errors = ImmutableArray.CreateBuilder<ZonalConfigurationValidationError>();
        if (configuration is null)
        {
            Add(errors, ZonalConfigurationErrorCode.ConfigurationRequired,
                string.Empty,
                $"{nameof(ZonalPlantConfiguration)} is required.");
            return errors.ToImmutable();
        }

        // A missing attemperator is reported here, and it is reported again below as a missing
        // Attemperator.SprayBranch, because that later check reaches through a null-conditional
        // access.
        if (configuration.Attemperator is null)
            AddRequired(errors, nameof(configuration.Attemperator));
        else
        {
            // The first ArgumentException thrown in this block skips every later call in it. At
            // most one attemperator parameter error is therefore reported per call, under the
            // plain Attemperator path, with the exception's message as its text.
            try
            {
                // Builds the parameter object and runs its own Validate. The result is discarded;
                // only whether these calls throw matters here.
                Engine.Simulation.Zonal.Attemperation.AttemperatorParameters
                    .FromConfiguration(configuration.Attemperator)
                    .Validate();
                // Checks individual attemperator fields one by one, each against an explicit lower
                // and upper bound and with the field name for the message. The setpoint, for
                // example, is held to 273.15 to 1073.15.
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters.Range(
                    configuration.Attemperator.TemperatureSetpointKelvin, 273.15,
                    1073.15, nameof(
                        configuration.Attemperator.TemperatureSetpointKelvin));
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters.Range(
                    configuration.Attemperator.ActuatorTimeConstantSeconds, 0.001,
                    60.0, nameof(
                        configuration.Attemperator.ActuatorTimeConstantSeconds));
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters.Range(
                    configuration.Attemperator.MaximumActuatorRatePerSecond,
                    0.001, 100.0, nameof(
                        configuration.Attemperator.MaximumActuatorRatePerSecond));
                // The filter time constant, and the three gains after it, are given a lower bound
                // of 0.0 rather than the 0.001 used for the actuator time constant, the rate limit
                // and the tracking gain.
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters.Range(
                    configuration.Attemperator
                        .MeasurementFilterTimeConstantSeconds, 0.0, 60.0, nameof(
                            configuration.Attemperator
                                .MeasurementFilterTimeConstantSeconds));
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters.Range(
                    configuration.Attemperator.ProportionalGainPerKelvin, 0.0,
                    10.0, nameof(
                        configuration.Attemperator.ProportionalGainPerKelvin));
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters.Range(
                    configuration.Attemperator.IntegralGainPerKelvinSecond,
                    0.0, 10.0, nameof(
                        configuration.Attemperator.IntegralGainPerKelvinSecond));
                // The derivative gain gets an upper bound of 100.0, where the proportional and
                // integral gains get 10.0.
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters.Range(
                    configuration.Attemperator.DerivativeGainSecondsPerKelvin,
                    0.0, 100.0, nameof(
                        configuration.Attemperator
                            .DerivativeGainSecondsPerKelvin));
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters.Range(
                    configuration.Attemperator.TrackingGainPerSecond, 0.001,
                    100.0, nameof(
                        configuration.Attemperator.TrackingGainPerSecond));
            }
            catch (ArgumentException exception)
            {
                // Any range or parameter failure from the block above is reported once under the
                // plain Attemperator path.
                AddCombination(
                    errors, nameof(configuration.Attemperator), exception.Message);
            }
        }

        if (configuration.Attemperator?.SprayBranch is null)
            AddRequired(
                errors, "Attemperator.SprayBranch");
        else
        {
            // The spray branch has its own try. A spray-branch error is still reported even when
            // the attemperator parameters above already failed.
            try
            {
                Engine.Simulation.Zonal.Feedwater
                    .FeedwaterSprayBranchParameters.FromConfiguration(
                        configuration.Attemperator.SprayBranch).Validate();
            }
            catch (ArgumentException exception)
            {
                AddCombination(
                    errors, "Attemperator.SprayBranch",
                    exception.Message);
            }
        }

        // ValidateSupplyRanges returns at once for a null sub-block. A missing condenser or
        // pressurization section therefore produces only the required error added further down,
        // not a range error.
        var attemperator = configuration.Attemperator;
        if (attemperator is not null)
        {
            ValidateSupplyRanges(
                attemperator.SweetwaterCondenser,
                "Attemperator.SweetwaterCondenser", errors);
            ValidateSupplyRanges(
                attemperator.CondensatePressurization,
                "Attemperator.CondensatePressurization", errors);
            // Enum.IsDefined rejects an integer cast into the enum that matches none of its named
            // members.
            if (!Enum.IsDefined(
                    attemperator.WaterSupplySource))
                AddCombination(
                    errors,
                    "Attemperator.WaterSupplySource",
                    "Unknown attemperator water supply source.");
            // The condenser kernel is built from its parameters purely as a check; constructing it
            // is the validation.
            if (attemperator.SweetwaterCondenser is null)
                AddRequired(
                    errors, "Attemperator.SweetwaterCondenser");
            else
            {
                try
                {
                    // The kernel instance is discarded. Any ArgumentException from building its
                    // parameters or the kernel itself becomes an error on the condenser path.
                    _ = new Engine.Simulation.Zonal.Attemperation
                        .SweetwaterCondenserKernel(
                            Engine.Simulation.Zonal.Attemperation
                                .SweetwaterCondenserParameters.FromConfiguration(
                                    attemperator.SweetwaterCondenser));
                }
                catch (ArgumentException exception)
                {
                    AddCombination(
                        errors,
                        "Attemperator.SweetwaterCondenser",
                        exception.Message);
                }
            }

            // The pressurization kernel needs both its own parameters and the spray branch's, so
            // it is built only when the spray branch exists. A missing spray branch was already
            // reported above, and in that case this kernel check is skipped without a further
            // error.
            if (attemperator.CondensatePressurization is null)
                AddRequired(
                    errors,
                    "Attemperator.CondensatePressurization");
            else if (attemperator.SprayBranch is not null)
            {
                try
                {
                    _ = new Engine.Simulation.Zonal.Attemperation
                        .CondensatePressurizationKernel(
                            Engine.Simulation.Zonal.Attemperation
                                .CondensatePressurizationParameters
                                .FromConfiguration(
                                    attemperator.CondensatePressurization),
                            Engine.Simulation.Zonal.Feedwater
                                .FeedwaterSprayBranchParameters.FromConfiguration(
                                    attemperator.SprayBranch));
                }
                catch (ArgumentException exception)
                {
                    // Failures are reported against the pressurization section, even when the
                    // spray-branch parameters are what threw.
                    AddCombination(
                        errors,
                        "Attemperator.CondensatePressurization",
                        exception.Message);
                }
            }
        }

        // Applies only when the water source is DrumSteamCondenser and both the condenser and the
        // feedwater pumping sections are present. The economizer resistance and the condenser
        // cold-side resistance are summed: 600000 + 500000 = 1.1e6 exceeds 1.0E6 and reports an
        // error on the cold-side field. A NaN sum compares false and adds nothing here.
        if (configuration.Attemperator is
                {
                    WaterSupplySource: AttemperatorWaterSupplySource.DrumSteamCondenser
                } attSdkT1 &&
            attSdkT1.SweetwaterCondenser is { } swcSdkT1 &&
            configuration.FeedwaterPumping is { } fpSdkT1 &&
            fpSdkT1.EconomizerResistanceKpaPerMassFlowSquared +
                swcSdkT1.ColdSideResistanceKpaPerMassFlowSquared > 1.0E6)
            AddCombination(
                errors,
                nameof(configuration.Attemperator) + "." +
                nameof(configuration.Attemperator.SweetwaterCondenser) + "." +
                nameof(configuration.Attemperator.SweetwaterCondenser
                    .ColdSideResistanceKpaPerMassFlowSquared),
                "Combined feedwater resistance exceeds the hydraulic model range.");

        // Ranges on the top-level AirGas fields are checked first, then every nested
        // reference-type block.
        if (configuration.AirGas is null)
            AddRequired(
                errors,
                nameof(configuration.AirGas));
        else
        {
            var airGas = configuration.AirGas;
            ValidateSupplyRanges(
                airGas,
                nameof(configuration.AirGas), errors);
            // Reflection visits every reference-type property of the air-gas type, strings
            // included. A null property is reported as required under "AirGas.<name>", and a
            // non-null one is range-checked through its field attributes. A reference-type
            // property added to that type therefore becomes mandatory without any change here.
            foreach (var property in typeof(ZonalAirGasConfiguration)
                         .GetProperties()
                         .Where(property => !property.PropertyType.IsValueType))
            {
                var value = property.GetValue(airGas);
                if (value is null)
                    AddRequired(
                        errors,
                        nameof(configuration.AirGas) + "." + property.Name);
                else
                    ValidateSupplyRanges(
                        value,
                        nameof(configuration.AirGas) + "." + property.Name,
                        errors);
            }

            // Parameters receives the whole configuration, not just the air-gas block. Both
            // adapter calls run only for the exceptions they may throw.
            try
            {
                _ = Engine.Simulation.Zonal.AirGasNetwork
                    .AirGasConfigurationAdapter.Parameters(configuration);
                Engine.Simulation.Zonal.AirGasNetwork.AirGasConfigurationAdapter
                    .Coupling(airGas).Validate();
                // The fan check sits inside the same try. If an adapter call throws first, neither
                // fan is checked.
                var fans = new[]
                {
                    configuration.AirGas.ForcedDraft,
                    configuration.AirGas.InducedDraft
                };
                foreach (var fan in fans)
                {
                    // The automatic minimum must lie within the range from the minimum running
                    // speed to the maximum speed, bounds included. With a running minimum of 0.3
                    // and a maximum of 1.0, values of 0.25 and 1.05 fail and 0.3 passes. Both fans
                    // report the same path, so the error does not name the fan.
                    if (fan.MinimumAutomaticSpeedRatio <
                            fan.MinimumRunningSpeedRatio ||
                        fan.MinimumAutomaticSpeedRatio > fan.MaximumSpeedRatio)
                        AddCombination(
                            errors,
                            "AirGas.MinimumAutomaticSpeedRatio",
                            "Automatic minimum must lie inside the characterized running speed range.");
                }
            }
            catch (ArgumentException exception)
            {
                AddCombination(
                    errors, nameof(configuration.AirGas), exception.Message);
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException raised anywhere in this try becomes one required error
                // with the path "AirGas components" rather than escaping Validate.
                AddRequired(
                    errors, nameof(configuration.AirGas) + " components");
            }
        }

        // Calibration and Operational take nullable input and report their own missing section.
        // The sections further down have their null check here, in Validate.
        ValidateCalibration(configuration.Calibration, errors);
        ValidateOperational(configuration.Operational, errors);
        if (configuration.LocalFeedwater is null)
            AddRequired(errors, "LocalFeedwater");
        else
        {
            try
            {
                // The local-feedwater rules live in the kernel's static Validate. Its
                // ArgumentException becomes an error on LocalFeedwater.
                Engine.Simulation.Zonal.Feedwater.LocalFeedwaterSourceKernel.Validate(
                    configuration.LocalFeedwater);
            }
            catch (ArgumentException exception)
            {
                AddCombination(errors, "LocalFeedwater", exception.Message);
            }
        }

        // A missing value is not checked at all. Unlike the Require helpers, this check rejects
        // NaN and infinity explicitly, together with values outside 0 to 100000 ppm.
        if (configuration.Operational?.Tds?.InitialDrumSolidsPpm is { } initialSolids &&
            (double.IsNaN(initialSolids) || double.IsInfinity(initialSolids) || initialSolids < 0.0 ||
             initialSolids > 100000.0))
            AddCombination(
                errors,
                "Operational.Tds.InitialDrumSolidsPpm",
                "Initial drum solids must be finite and between 0 and 100000 ppm.");

        if (configuration.FeedwaterTank is null)
            AddRequired(
                errors, nameof(configuration.FeedwaterTank));
        else
        {
            try
            {
                // The tank rules also live in a kernel's static Validate. Only ArgumentException
                // is turned into an error.
                Engine.Simulation.Zonal.Feedwater.FeedwaterTankKernel.Validate(
                    configuration.FeedwaterTank);
            }
            catch (ArgumentException exception)
            {
                AddCombination(
                    errors, nameof(configuration.FeedwaterTank), exception.Message);
            }
        }

        if (configuration.FeedwaterPumping is null)
            AddRequired(
                errors, nameof(configuration.FeedwaterPumping));
        else
        {
            try
            {
                // The same parameters type supplied the Range checks used for the attemperator.
                // Here it is built from the pumping section and validated as a whole.
                Engine.Simulation.Zonal.Feedwater.FeedwaterPumpingParameters
                    .FromConfiguration(configuration.FeedwaterPumping).Validate();
            }
            catch (ArgumentException exception)
            {
                AddCombination(
                    errors, nameof(configuration.FeedwaterPumping), exception.Message);
            }
        }

        // Runs only when Operational.Feedwater exists. A missing block is reported by
        // ValidateOperational.
        if (configuration.Operational?.Feedwater is { } operationalFeedwater)
            RequireNonNegative(
                operationalFeedwater.MaximumCommandMassFlowKgPerSecond,
                "Operational.Feedwater.MaximumCommandMassFlowKgPerSecond",
                errors);

        // Walks the whole configuration by reflection and flags each non-finite double with
        // ConfigurationValueNonFinite. This is where NaN and infinity in most fields get reported,
        // because the Require helpers ignore non-finite input. The empty prefix makes top-level
        // paths bare property names.
        ValidateFiniteTree(configuration, string.Empty, errors, 0);

        // The alarm threshold must not be below the economizer subcooling margin: a margin of 5 K
        // with an alarm of 3 K fails, and an alarm of 5 K passes. The rule is skipped when either
        // section is missing or either value is non-finite.
        if (configuration.Operational?.Alarms is not null &&
            configuration.HeatRecovery is not null &&
            double.IsFinite(configuration.Operational.Alarms
                .EconomizerLowSubcoolingAlarmKelvin) &&
            double.IsFinite(configuration.HeatRecovery
                .EconomizerSaturationSubcoolingMarginKelvin) &&
            configuration.Operational.Alarms
                .EconomizerLowSubcoolingAlarmKelvin <
                configuration.HeatRecovery
                    .EconomizerSaturationSubcoolingMarginKelvin)
        {
            AddCombination(
                errors,
                "Operational.Alarms.EconomizerLowSubcoolingAlarmKelvin",
                "The economizer low-subcooling warning must be greater than or equal to the physical saturation-subcooling margin.");
        }

        // Each remaining section is either validated field by field or reported as required. The
        // order of these blocks sets the order of the errors.
        if (configuration.Combustion is not null)
            ValidateCombustion(configuration.Combustion, errors);
        else
            AddRequired(errors, nameof(configuration.Combustion));
        if (configuration.FurnaceZone is not null)
            ValidateFurnaceZone(configuration.FurnaceZone, errors);
        else
            AddRequired(errors, nameof(configuration.FurnaceZone));
        if (configuration.ConvectivePass is not null)
            ValidateConvectivePass(configuration.ConvectivePass, errors);
        else
            AddRequired(errors, nameof(configuration.ConvectivePass));
        if (configuration.SuperheaterTrain is not null)
            ValidateSuperheaterTrain(configuration.SuperheaterTrain, errors);
        else
            AddRequired(errors, nameof(configuration.SuperheaterTrain));
        if (configuration.SteamWaterSystem is not null)
            ValidateSteamWaterSystem(configuration.SteamWaterSystem, errors);
        else
            AddRequired(errors, nameof(configuration.SteamWaterSystem));
        if (configuration.AuxiliaryEquipment is not null)
            ValidateAuxiliaryEquipment(
                configuration.AuxiliaryEquipment, errors);
        else
            AddRequired(errors, nameof(configuration.AuxiliaryEquipment));
        if (configuration.ControlDynamics is not null)
            ValidateControlDynamics(
                configuration.ControlDynamics, errors);
        else
            AddRequired(errors, nameof(configuration.ControlDynamics));
        if (configuration.Instrumentation is not null)
            ValidateInstrumentation(
                configuration.Instrumentation, errors);
        else
            AddRequired(errors, nameof(configuration.Instrumentation));
        if (configuration.HeatRecovery is not null)
            ValidateHeatRecovery(configuration.HeatRecovery, errors);
        else
            AddRequired(errors, nameof(configuration.HeatRecovery));
        if (configuration.Stack is not null)
            ValidateStack(configuration.Stack, errors);
        else
            AddRequired(errors, nameof(configuration.Stack));
        if (configuration.Environment is not null)
            ValidateEnvironment(configuration.Environment, errors);
        else
            AddRequired(errors, nameof(configuration.Environment));
        // Cold start needs the preheater limit at or above ambient. Ambient 303 K against a limit
        // of 293 K fails; equal values pass.
        if (configuration.HeatRecovery is not null &&
            configuration.Environment is not null &&
            double.IsFinite(configuration.Environment.AmbientTemperatureKelvin) &&
            double.IsFinite(configuration.HeatRecovery
                .AirPreheaterMaximumOutletTemperatureKelvin) &&
            configuration.Environment.AmbientTemperatureKelvin >
                configuration.HeatRecovery.AirPreheaterMaximumOutletTemperatureKelvin)
        {
            AddCombination(
                errors,
                "HeatRecovery.AirPreheaterMaximumOutletTemperatureKelvin",
                "AirPreheaterMaximumOutletTemperatureKelvin must not be below the ambient cold-start temperature.");
        }
        if (configuration.Numerics is not null)
            ValidateNumerics(configuration.Numerics, errors);
        else
            AddRequired(errors, nameof(configuration.Numerics));
        // Runs last because it relies on Environment, Numerics and SteamWaterSystem, whose absence
        // has already been reported above.
        ValidateIntegratedSteamPathSections(configuration, errors);
        return errors.ToImmutable();
    }

    /// <summary>
    /// Checks the direct properties of one object against the ranges declared by
    /// ZonalConfigurationFieldAttribute. With a declared range of 0 to 10, a value of 12 reports an
    /// error at path plus the property name. NaN is reported here too, because the finiteness test
    /// comes first. A null block adds nothing.
    /// </summary>
    private static void ValidateSupplyRanges(
        object? block,
        string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (block is null)
            return;
        foreach (var property in block.GetType().GetProperties())
        {
            // Each property may carry at most one field attribute; SingleOrDefault throws
            // InvalidOperationException if there are more.
            var field = property
                .GetCustomAttributes(typeof(ZonalConfigurationFieldAttribute), true)
                .OfType<ZonalConfigurationFieldAttribute>()
                .SingleOrDefault();
            // Short-circuit order matters: GetValue runs only for properties that declare a range.
            // Null values and values of a type other than double are skipped.
            if (field is null || !field.HasExpectedRange ||
                property.GetValue(block) is not double value)
                continue;
            // The declared minimum and maximum are inclusive bounds.
            if (!double.IsFinite(value) || value < field.ExpectedMinimum ||
                value > field.ExpectedMaximum)
                AddCombination(
                    errors,
                    path + "." + property.Name,
                    "Value is outside the declared finite engineering range.");
        }
    }

    /// <summary>
    /// Reports missing steam-path sections first. Only when all nine null checks below pass does it
    /// build the separation, inventory, drum-level, safety, outlet and flue-gas parameter objects
    /// to see whether they throw.
    /// </summary>
    private static void ValidateIntegratedSteamPathSections(
        ZonalPlantConfiguration configuration,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (configuration.SteamSeparation is null)
            AddRequired(errors, nameof(configuration.SteamSeparation));
        if (configuration.DrumLevelDynamics is null)
            AddRequired(errors, nameof(configuration.DrumLevelDynamics));
        if (configuration.SteamOutletSystem is null)
            AddRequired(errors, nameof(configuration.SteamOutletSystem));
        else
        {
            // The valves are checked only when the outlet system exists. Otherwise the single
            // missing-outlet error covers them.
            if (configuration.SteamOutletSystem.DrumSafetyValve is null)
                AddRequired(
                    errors,
                    nameof(configuration.SteamOutletSystem) + "." +
                    nameof(configuration.SteamOutletSystem.DrumSafetyValve));
            if (configuration.SteamOutletSystem.SuperheaterSafetyValve is null)
                AddRequired(
                    errors,
                    nameof(configuration.SteamOutletSystem) + "." +
                    nameof(configuration.SteamOutletSystem
                        .SuperheaterSafetyValve));
        }
        if (configuration.FlueGasMeasurement is null)
            AddRequired(errors, nameof(configuration.FlueGasMeasurement));

        // Environment, Numerics and SteamWaterSystem are needed here but are not reported again,
        // since Validate already reported them.
        if (configuration.SteamSeparation is null ||
            configuration.DrumLevelDynamics is null ||
            configuration.SteamOutletSystem is null ||
            configuration.SteamOutletSystem.DrumSafetyValve is null ||
            configuration.SteamOutletSystem.SuperheaterSafetyValve is null ||
            configuration.FlueGasMeasurement is null ||
            configuration.Environment is null ||
            configuration.Numerics is null ||
            configuration.SteamWaterSystem is null)
            return;
        // The geometry check runs before the try, so its error appears even when a parameter
        // object below throws.
        ValidateColdAndDarkLevelDatum(configuration.DrumLevelDynamics, errors);
        // The first ArgumentException skips the remaining constructions, and its message is
        // prefixed into a single IntegratedSteamPath error. Other exception types are not caught
        // here.
        try
        {
            _ = Engine.Simulation.Zonal.Separation.SteamSeparationParameters
                .FromConfiguration(configuration.SteamSeparation);
            // The inventory state is derived from the whole configuration and feeds
            // DrumLevelDynamicsParameters, so it must be built before that call.
            var inventory = new Engine.Simulation.Zonal.Coupling
                .SteamWaterInventory(configuration).State;
            _ = Engine.Simulation.Zonal.DrumLevel
                .DrumLevelDynamicsParameters.FromConfiguration(
                    configuration, inventory);
            // The null-forgiving operators rest on the checks above, which have already ruled out
            // null valves and a null flue-gas section.
            _ = Engine.Simulation.Zonal.Safety.SafetyBoundaryParameters
                .FromConfiguration(
                    configuration.SteamOutletSystem.DrumSafetyValve!);
            _ = Engine.Simulation.Zonal.Safety.SafetyBoundaryParameters
                .FromConfiguration(
                    configuration.SteamOutletSystem.SuperheaterSafetyValve!);
            _ = Engine.Simulation.Zonal.SteamOutlet.SteamOutletParameters
                .FromConfiguration(configuration);
            _ = Engine.Simulation.Zonal.FlueGasMeasurement
                .FlueGasMeasurementParameters.FromConfiguration(
                    configuration.FlueGasMeasurement!);
        }
        catch (ArgumentException exception)
        {
            AddCombination(
                errors,
                "IntegratedSteamPath",
                "Unified C1-C5 configuration contract is invalid: " +
                exception.Message);
        }
    }

    /// <summary>
    /// Places the cold-and-dark level inside the dome. The dome height is volume divided by area,
    /// and the level is CenterLevelFraction times that height plus the offset converted from
    /// millimetres to metres. The method returns silently when the geometry or offset is unusable,
    /// since other checks report those fields.
    /// </summary>
    private static void ValidateColdAndDarkLevelDatum(
        ZonalDrumLevelDynamicsConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (!(double.IsFinite(value.DomeVolumeCubicMetres) &&
              value.DomeVolumeCubicMetres > 0.0 &&
              double.IsFinite(value.DomeAreaSquareMetres) &&
              value.DomeAreaSquareMetres > 0.0 &&
              double.IsFinite(value.CenterLevelFraction)) ||
            !double.IsFinite(
                value.ColdAndDarkLevelOffsetMillimetres))
            return;
        // Worked example: 2.0 m³ over 4.0 m² gives a 0.5 m dome. With a fraction of 0.5 and an
        // offset of -100 mm, the level is 0.25 - 0.1 = 0.15 m, which passes. An offset of -300 mm
        // gives -0.05 m and fails.
        var domeHeight = value.DomeVolumeCubicMetres /
            value.DomeAreaSquareMetres;
        var coldAndDarkLevel = value.CenterLevelFraction * domeHeight +
            value.ColdAndDarkLevelOffsetMillimetres / 1000.0;
        // Both bounds are inclusive. The message reports the allowed span and the computed level
        // in millimetres, using round-trip formatting.
        if (coldAndDarkLevel < 0.0 || coldAndDarkLevel > domeHeight)
            AddCombination(
                errors,
                nameof(ZonalPlantConfiguration.DrumLevelDynamics) + "." +
                nameof(ZonalDrumLevelDynamicsConfiguration
                    .ColdAndDarkLevelOffsetMillimetres),
                "The cold-and-dark level datum must remain inside the configured " +
                $"dome geometry [0, {domeHeight * 1000.0:R}] mm; " +
                $"calculated level={coldAndDarkLevel * 1000.0:R} mm.");
    }

    /// <summary>
    /// A stricter check for starting a simulation. It returns Validate's result unchanged when the
    /// configuration or its SteamWaterSystem is null, and otherwise appends its own errors after
    /// Validate's.
    /// </summary>
    public static ImmutableArray<ZonalConfigurationValidationError>
        ValidateForRuntime(
            ZonalPlantConfiguration? configuration)
    {
        var errors = Validate(configuration);
        if (configuration?.SteamWaterSystem is null)
            return errors;

        // Copying into a new builder keeps Validate's errors first and adds the runtime checks
        // after them.
        var builder = errors.ToBuilder();
        ValidateReferenceInventoryEnvelope(
            configuration.SteamWaterSystem, builder);
        // Runs even when Validate already found errors, so one call can report both kinds.
        ValidatePhysicalConfigurationRelationships(configuration, builder);
        return builder.ToImmutable();
    }

    /// <summary>
    /// The three text fields must be non-blank, and the status must be a named enum member. A
    /// missing block yields one required error and nothing more.
    /// </summary>
    private static void ValidateCalibration(
        ZonalCalibrationMetadata? calibration,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (calibration is null)
        {
            AddRequired(errors, "Calibration");
            return;
        }

        RequireText(calibration.ProfileId,
            $"Calibration.{nameof(calibration.ProfileId)}", errors);
        RequireText(calibration.EvidenceSource,
            $"Calibration.{nameof(calibration.EvidenceSource)}", errors);
        RequireText(calibration.Limitations,
            $"Calibration.{nameof(calibration.Limitations)}", errors);
        if (!Enum.IsDefined(calibration.Status))
            AddRange(errors,
                $"Calibration.{nameof(calibration.Status)}",
                "Calibration status is not defined.");
    }

    /// <summary>
    /// Requires the Information block and eight sub-blocks. Of these, only AutomaticScenarios and
    /// Alarms get field rules in this method.
    /// </summary>
    private static void ValidateOperational(
        ZonalOperationalConfiguration? operational,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (operational is null)
        {
            AddRequired(errors, "Operational");
            return;
        }

        if (operational.Information is null)
            AddRequired(errors, "Operational.Information");
        else
        {
            RequireText(operational.Information.CustomerName,
                "Operational.Information.CustomerName", errors);
            RequireText(operational.Information.BoilerId,
                "Operational.Information.BoilerId", errors);
            RequireText(operational.Information.CreationDate,
                "Operational.Information.CreationDate", errors);
            // DateOnly.TryParse reads the current culture's date formats. A blank date therefore
            // gets both a required error and this range error.
            if (!DateOnly.TryParse(operational.Information.CreationDate,
                    out _))
                AddRange(errors,
                    "Operational.Information.CreationDate",
                    "CreationDate must use a valid calendar date.");
        }

        if (operational.BaseFuel is null)
            AddRequired(errors, "Operational.BaseFuel");
        if (operational.AssistFuel is null)
            AddRequired(errors, "Operational.AssistFuel");
        if (operational.Feedwater is null)
            AddRequired(errors, "Operational.Feedwater");
        if (operational.Controllers is null)
            AddRequired(errors, "Operational.Controllers");
        if (operational.Tds is null)
            AddRequired(errors, "Operational.Tds");
        if (operational.AutomaticScenarios is null)
            AddRequired(errors, "Operational.AutomaticScenarios");
        if (operational.Alarms is null)
            AddRequired(errors, "Operational.Alarms");
        if (operational.StartupControls is null)
            AddRequired(errors, "Operational.StartupControls");

        if (operational.AutomaticScenarios is { } automaticScenarios)
        {
            ValidateAutomaticRange(automaticScenarios.SteamConsumption,
                "Operational.AutomaticScenarios.SteamConsumption", errors);
            ValidateAutomaticRange(
                automaticScenarios.FuelMoistureVariationPercent,
                "Operational.AutomaticScenarios.FuelMoistureVariationPercent",
                errors);
        }

        if (operational.Alarms is { } alarms)
        {
            // Ordered ranges need the minimum strictly below the maximum: -100 to 100 mm passes,
            // while 50 to 50 fails.
            RequireOrderedRange(
                alarms.WaterLevelMinimumMillimetres,
                alarms.WaterLevelMaximumMillimetres,
                "Operational.Alarms.WaterLevel",
                errors);
            RequireOrderedRange(
                alarms.PressureMinimumBarGauge,
                alarms.PressureMaximumBarGauge,
                "Operational.Alarms.Pressure",
                errors);
            // The low-superheat, subcooling, temperature-rise and hysteresis values may be zero
            // but not negative. NaN and infinity are left to the finite-tree pass.
            RequireNonNegative(
                alarms.SuperheaterLowSuperheatAlarmKelvin,
                "Operational.Alarms.SuperheaterLowSuperheatAlarmKelvin",
                errors);
            RequireNonNegative(
                alarms.EconomizerLowSubcoolingAlarmKelvin,
                "Operational.Alarms.EconomizerLowSubcoolingAlarmKelvin",
                errors);
            RequireNonNegative(
                alarms.EconomizerMinimumTemperatureRiseAlarmKelvin,
                "Operational.Alarms.EconomizerMinimumTemperatureRiseAlarmKelvin",
                errors);
            RequireNonNegative(
                alarms.AirPreheaterMinimumTemperatureRiseAlarmKelvin,
                "Operational.Alarms.AirPreheaterMinimumTemperatureRiseAlarmKelvin",
                errors);
            // The low-temperature alarm must lie in 1 to 2000 K inclusive.
            RequireRange(
                alarms.LowTemperatureAlarmKelvin,
                1.0,
                2000.0,
                "Operational.Alarms.LowTemperatureAlarmKelvin",
                errors);
            RequireNonNegative(
                alarms.TemperatureAlarmHysteresisKelvin,
                "Operational.Alarms.TemperatureAlarmHysteresisKelvin",
                errors);
        }
    }

    /// <summary>
    /// A missing range block is reported as required at its own path. Otherwise both the value
    /// range and the segment-duration range must be strictly ordered.
    /// </summary>
    private static void ValidateAutomaticRange(
        ZonalAutomaticRangeConfiguration? range,
        string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (range is null)
        {
            AddRequired(errors, path);
            return;
        }

        RequireOrderedRange(range.MinimumValue, range.MaximumValue,
            path + ".Value", errors);
        RequireOrderedRange(
            range.MinimumSegmentSeconds,
            range.MaximumSegmentSeconds,
            path + ".SegmentSeconds",
            errors);
    }

    /// <summary>
    /// Checks both fuels, their release-efficiency settings, the air composition and the excess-air
    /// limits.
    /// </summary>
    private static void ValidateCombustion(
        ZonalCombustionConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (value.BaseFuel is null)
            AddRequired(errors, "Combustion.BaseFuel");
        else
            ValidateFuel(value.BaseFuel, "Combustion.BaseFuel", errors);
        if (value.AssistFuel is null)
            AddRequired(errors, "Combustion.AssistFuel");
        else
            ValidateFuel(value.AssistFuel, "Combustion.AssistFuel", errors);
        // The fuel blocks are passed in even when null. The per-fuel stable-flow comparison is
        // then skipped for the missing one.
        ValidateDynamicReleaseEfficiency(
            value.DynamicReleaseEfficiency,
            value.BaseFuel,
            value.AssistFuel,
            errors);

        // Oxygen must lie in (0, 1], nitrogen in [0, 1], and the two must sum to 1 within 1e-9;
        // 0.21 and 0.79 pass.
        RequirePositiveClosedFraction(value.AirOxygenMoleFraction,
            "Combustion.AirOxygenMoleFraction", errors);
        RequireClosedFraction(value.AirNitrogenMoleFraction,
            "Combustion.AirNitrogenMoleFraction", errors);
        RequireSum(value.AirOxygenMoleFraction + value.AirNitrogenMoleFraction,
            1.0, "Combustion.AirMoleFractions", errors);
        RequirePositive(value.MinimumExcessAirRatio,
            "Combustion.MinimumExcessAirRatio", errors);
        RequirePositive(value.MaximumExcessAirRatio,
            "Combustion.MaximumExcessAirRatio", errors);
        // A value of 0.5 passes the positivity test but gets this error. A value of 0 gets both
        // the positivity error and this one.
        if (double.IsFinite(value.MinimumExcessAirRatio) &&
            value.MinimumExcessAirRatio < 1.0)
            AddRange(errors, "Combustion.MinimumExcessAirRatio",
                "MinimumExcessAirRatio must be at least 1 for the complete-oxidation model.");
        // A maximum equal to the minimum is allowed; only a smaller maximum fails.
        if (double.IsFinite(value.MinimumExcessAirRatio) &&
            double.IsFinite(value.MaximumExcessAirRatio) &&
            value.MaximumExcessAirRatio < value.MinimumExcessAirRatio)
            AddCombination(errors, "Combustion.MaximumExcessAirRatio",
                "MaximumExcessAirRatio must not be below MinimumExcessAirRatio.");
    }

    /// <summary>
    /// Both per-fuel release blocks are required. Each is checked together with the matching fuel
    /// so that the stable-flow floor can be compared.
    /// </summary>
    private static void ValidateDynamicReleaseEfficiency(
        ZonalDynamicReleaseEfficiencyConfiguration? value,
        ZonalFuelConfiguration? baseFuel,
        ZonalFuelConfiguration? assistFuel,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (value is null)
        {
            AddRequired(errors, "Combustion.DynamicReleaseEfficiency");
            return;
        }

        if (value.BaseFuel is null)
            AddRequired(errors, "Combustion.DynamicReleaseEfficiency.BaseFuel");
        else
            ValidateFuelDynamicReleaseEfficiency(
                value.BaseFuel,
                baseFuel,
                "Combustion.DynamicReleaseEfficiency.BaseFuel",
                errors);
        if (value.AssistFuel is null)
            AddRequired(errors, "Combustion.DynamicReleaseEfficiency.AssistFuel");
        else
            ValidateFuelDynamicReleaseEfficiency(
                value.AssistFuel,
                assistFuel,
                "Combustion.DynamicReleaseEfficiency.AssistFuel",
                errors);
    }

    /// <summary>
    /// Release efficiencies must satisfy minimum ≤ nominal ≤ maximum, with equality allowed. The
    /// load-transition and thermal-readiness pairs must be strictly ordered. The time constant must
    /// lie within 0.020 to 300 s.
    /// </summary>
    private static void ValidateFuelDynamicReleaseEfficiency(
        ZonalFuelDynamicReleaseEfficiencyConfiguration value,
        ZonalFuelConfiguration? fuel,
        string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequireClosedFraction(value.NominalReleaseEfficiency,
            path + ".NominalReleaseEfficiency", errors);
        RequireClosedFraction(value.MinimumReleaseEfficiency,
            path + ".MinimumReleaseEfficiency", errors);
        RequireClosedFraction(value.MaximumReleaseEfficiency,
            path + ".MaximumReleaseEfficiency", errors);
        RequireRange(
            value.ResponseTimeConstantSeconds,
            MaximumProductionMacroStepSeconds,
            300.0,
            path + ".ResponseTimeConstantSeconds",
            errors);
        RequireClosedFraction(value.LowLoadTransitionStartFraction,
            path + ".LowLoadTransitionStartFraction", errors);
        RequireClosedFraction(value.LowLoadTransitionEndFraction,
            path + ".LowLoadTransitionEndFraction", errors);
        // Both readiness temperatures are held to 273.15 to 2500 K inclusive before their ordering
        // is checked below.
        RequireRange(
            value.ThermalReadinessStartTemperatureKelvin,
            273.15,
            2500.0,
            path + ".ThermalReadinessStartTemperatureKelvin",
            errors);
        RequireRange(
            value.ThermalReadinessFullTemperatureKelvin,
            273.15,
            2500.0,
            path + ".ThermalReadinessFullTemperatureKelvin",
            errors);

        // With minimum 0.6, nominal 0.9 and maximum 0.95, all checks pass. A nominal of 0.5 fails
        // this check, and a maximum of 0.85 fails the next.
        if (double.IsFinite(value.MinimumReleaseEfficiency) &&
            double.IsFinite(value.NominalReleaseEfficiency) &&
            value.NominalReleaseEfficiency < value.MinimumReleaseEfficiency)
            AddCombination(errors, path + ".NominalReleaseEfficiency",
                "NominalReleaseEfficiency must not be below MinimumReleaseEfficiency.");
        if (double.IsFinite(value.NominalReleaseEfficiency) &&
            double.IsFinite(value.MaximumReleaseEfficiency) &&
            value.MaximumReleaseEfficiency < value.NominalReleaseEfficiency)
            AddCombination(errors, path + ".MaximumReleaseEfficiency",
                "MaximumReleaseEfficiency must not be below NominalReleaseEfficiency.");
        // The transition start and end must differ: a start of 0.2 with an end of 0.2 fails.
        RequireOrderedRange(
            value.LowLoadTransitionStartFraction,
            value.LowLoadTransitionEndFraction,
            path + ".LowLoadTransitionFraction",
            errors);
        RequireOrderedRange(
            value.ThermalReadinessStartTemperatureKelvin,
            value.ThermalReadinessFullTemperatureKelvin,
            path + ".ThermalReadinessTemperatureKelvin",
            errors);
        // The low-load transition cannot begin below the fuel's stable-flow floor. A floor of 0.15
        // with a start of 0.10 fails. The check is skipped when the fuel block is missing.
        if (fuel is not null &&
            double.IsFinite(fuel.MinimumStableFlowFraction) &&
            double.IsFinite(value.LowLoadTransitionStartFraction) &&
            value.LowLoadTransitionStartFraction < fuel.MinimumStableFlowFraction)
            AddCombination(errors,
                path + ".LowLoadTransitionStartFraction",
                "LowLoadTransitionStartFraction must not be below the fuel MinimumStableFlowFraction.");
    }

    /// <summary>
    /// Checks flow limits, heating value, the as-received composition and the inlet state of one
    /// fuel.
    /// </summary>
    private static void ValidateFuel(
        ZonalFuelConfiguration value,
        string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequireNonNegative(value.MaximumMassFlowKgPerSecond,
            path + ".MaximumMassFlowKgPerSecond", errors);
        // The stable-flow fraction is held to 0 through 0.25 inclusive.
        RequireRange(value.MinimumStableFlowFraction, 0.0, 0.25,
            path + ".MinimumStableFlowFraction", errors);
        RequirePositive(value.LowerHeatingValueAsReceivedKjPerKg,
            path + ".LowerHeatingValueAsReceivedKjPerKg", errors);
        // This array and fractionNames below are parallel: index i of one labels index i of the
        // other. They must keep the same length and order.
        var elementalFractions = new[]
        {
            value.CarbonMassFractionAsReceived,
            value.HydrogenMassFractionAsReceived,
            value.OxygenMassFractionAsReceived,
            value.NitrogenMassFractionAsReceived,
            value.SulfurMassFractionAsReceived,
            value.MoistureMassFractionAsReceived,
            value.AshMassFractionAsReceived
        };
        var fractionNames = new[]
        {
            nameof(ZonalFuelConfiguration.CarbonMassFractionAsReceived),
            nameof(ZonalFuelConfiguration.HydrogenMassFractionAsReceived),
            nameof(ZonalFuelConfiguration.OxygenMassFractionAsReceived),
            nameof(ZonalFuelConfiguration.NitrogenMassFractionAsReceived),
            nameof(ZonalFuelConfiguration.SulfurMassFractionAsReceived),
            nameof(ZonalFuelConfiguration.MoistureMassFractionAsReceived),
            nameof(ZonalFuelConfiguration.AshMassFractionAsReceived)
        };
        for (var index = 0;
             index < elementalFractions.Length;
             index++)
            RequireClosedFraction(
                elementalFractions[index],
                path + "." + fractionNames[index],
                errors);
        // The sum includes all seven fractions, even ones already reported as out of range. A
        // non-finite sum is skipped.
        RequireSum(
            elementalFractions.Sum(),
            1.0,
            path + ".MassFractionsAsReceived",
            errors);
        // A fuel with a positive maximum flow needs some combustible mass. Moisture 0.6 plus ash
        // 0.4 with a flow of 2 kg/s fails; the same fuel with a maximum flow of 0 passes.
        var combustibleMass = value.CarbonMassFractionAsReceived +
            value.HydrogenMassFractionAsReceived +
            value.SulfurMassFractionAsReceived;
        if (double.IsFinite(value.MaximumMassFlowKgPerSecond) &&
            value.MaximumMassFlowKgPerSecond > 0.0 &&
            double.IsFinite(combustibleMass) && combustibleMass <= 0.0)
            AddCombination(errors, path + ".MassFractionsAsReceived",
                $"{path} must contain carbon, hydrogen or sulfur when its maximum mass flow is positive.");
        RequirePositive(value.InletTemperatureKelvin,
            path + ".InletTemperatureKelvin", errors);
        RequirePositive(value.InletPressureKpaAbsolute,
            path + ".InletPressureKpaAbsolute", errors);
    }

    /// <summary>
    /// Exchange areas, convective and loss conductances and the approach may be zero. Heat
    /// capacities and the metal-to-water conductance must be strictly positive.
    /// </summary>
    private static void ValidateFurnaceZone(
        ZonalFurnaceZoneConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequireNonNegative(value.WaterwallsEffectiveRadiativeExchangeAreaSquareMetres,
            "FurnaceZone.WaterwallsEffectiveRadiativeExchangeAreaSquareMetres", errors);
        RequireNonNegative(value.EnvelopeEffectiveRadiativeExchangeAreaSquareMetres,
            "FurnaceZone.EnvelopeEffectiveRadiativeExchangeAreaSquareMetres", errors);
        RequireNonNegative(value.WaterwallsGasConvectiveConductanceKwPerKelvin,
            "FurnaceZone.WaterwallsGasConvectiveConductanceKwPerKelvin", errors);
        RequireNonNegative(value.WaterwallsMinimumApproachKelvin,
            "FurnaceZone.WaterwallsMinimumApproachKelvin", errors);
        RequirePositive(value.EnvelopeHeatCapacityKjPerKelvin,
            "FurnaceZone.EnvelopeHeatCapacityKjPerKelvin", errors);
        RequireNonNegative(value.EnvelopeGasConvectiveConductanceKwPerKelvin,
            "FurnaceZone.EnvelopeGasConvectiveConductanceKwPerKelvin", errors);
        RequireNonNegative(value.EnvelopeLossConductanceKwPerKelvin,
            "FurnaceZone.EnvelopeLossConductanceKwPerKelvin", errors);
        RequirePositive(value.WaterwallsMetalHeatCapacityKjPerKelvin,
            "FurnaceZone.WaterwallsMetalHeatCapacityKjPerKelvin", errors);
        RequirePositive(value.WaterwallsMetalToWaterConductanceKwPerKelvin,
            "FurnaceZone.WaterwallsMetalToWaterConductanceKwPerKelvin", errors);
    }

    /// <summary>
    /// Unlike in the furnace, the evaporator metal-to-water conductance here may be zero; only the
    /// heat capacities must be strictly positive.
    /// </summary>
    private static void ValidateConvectivePass(
        ZonalConvectivePassConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequireNonNegative(value.Evaporator2ConductanceKwPerKelvin,
            "ConvectivePass.Evaporator2ConductanceKwPerKelvin", errors);
        RequireNonNegative(value.Evaporator2MinimumApproachKelvin,
            "ConvectivePass.Evaporator2MinimumApproachKelvin", errors);
        RequirePositive(value.Evaporator2MetalHeatCapacityKjPerKelvin,
            "ConvectivePass.Evaporator2MetalHeatCapacityKjPerKelvin", errors);
        RequireNonNegative(
            value.Evaporator2MetalToWaterConductanceKwPerKelvin,
            "ConvectivePass.Evaporator2MetalToWaterConductanceKwPerKelvin", errors);
        RequirePositive(value.EnvelopeHeatCapacityKjPerKelvin,
            "ConvectivePass.EnvelopeHeatCapacityKjPerKelvin", errors);
        RequireNonNegative(value.GasToEnvelopeConductanceKwPerKelvin,
            "ConvectivePass.GasToEnvelopeConductanceKwPerKelvin", errors);
        RequireNonNegative(value.EnvelopeLossConductanceKwPerKelvin,
            "ConvectivePass.EnvelopeLossConductanceKwPerKelvin", errors);
    }

    /// <summary>
    /// Both stages are required. When both are present, their outlet limits are also compared.
    /// </summary>
    private static void ValidateSuperheaterTrain(
        ZonalSuperheaterTrainConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (value.PrimarySuperheater is not null)
            ValidateSuperheaterStage(
                value.PrimarySuperheater,
                "SuperheaterTrain.PrimarySuperheater",
                errors);
        else
            AddRequired(errors, "SuperheaterTrain.PrimarySuperheater");
        if (value.FinalSuperheater is not null)
            ValidateSuperheaterStage(
                value.FinalSuperheater,
                "SuperheaterTrain.FinalSuperheater",
                errors);
        else
            AddRequired(errors, "SuperheaterTrain.FinalSuperheater");
        // A primary limit of 750 K with a final limit of 720 K fails. Equal limits pass.
        if (value.PrimarySuperheater is not null &&
            value.FinalSuperheater is not null &&
            double.IsFinite(value.PrimarySuperheater
                .MaximumSteamOutletTemperatureKelvin) &&
            double.IsFinite(value.FinalSuperheater
                .MaximumSteamOutletTemperatureKelvin) &&
            value.PrimarySuperheater.MaximumSteamOutletTemperatureKelvin >
                value.FinalSuperheater.MaximumSteamOutletTemperatureKelvin)
            AddCombination(errors,
                "SuperheaterTrain.PrimarySuperheater.MaximumSteamOutletTemperatureKelvin",
                "The primary steam outlet-temperature limit must not exceed the final limit: " +
                "with spray unavailable, the final bank cannot cool incoming steam.");
    }

    /// <summary>
    /// Conductances and the approach may be zero. Heat capacities, temperature limits and the wet
    /// exponent must be positive, and quality and conductance fractions must lie in [0, 1].
    /// </summary>
    private static void ValidateSuperheaterStage(
        ZonalSuperheaterStageConfiguration value,
        string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequireNonNegative(value.GasToMetalConductanceKwPerKelvin,
            path + ".GasToMetalConductanceKwPerKelvin", errors);
        RequireNonNegative(value.MetalToSteamConductanceKwPerKelvin,
            path + ".MetalToSteamConductanceKwPerKelvin", errors);
        RequirePositive(value.MetalHeatCapacityKjPerKelvin,
            path + ".MetalHeatCapacityKjPerKelvin", errors);
        RequireNonNegative(value.MinimumApproachKelvin,
            path + ".MinimumApproachKelvin", errors);
        RequirePositive(value.MaximumSteamOutletTemperatureKelvin,
            path + ".MaximumSteamOutletTemperatureKelvin", errors);
        RequirePositive(value.MaximumMetalTemperatureKelvin,
            path + ".MaximumMetalTemperatureKelvin", errors);
        RequireClosedFraction(value.MinimumInletVaporQuality,
            path + ".MinimumInletVaporQuality", errors);
        RequirePositive(value.WetConductanceExponent,
            path + ".WetConductanceExponent", errors);
        RequireClosedFraction(value.MinimumConductanceFraction,
            path + ".MinimumConductanceFraction", errors);
        // The metal limit must be at or above the steam outlet limit: metal 700 K with steam 720 K
        // fails.
        if (double.IsFinite(value.MaximumMetalTemperatureKelvin) &&
            double.IsFinite(value.MaximumSteamOutletTemperatureKelvin) &&
            value.MaximumMetalTemperatureKelvin <
                value.MaximumSteamOutletTemperatureKelvin)
            AddCombination(errors,
                path + ".MaximumMetalTemperatureKelvin",
                "The metal-temperature limit must not be below the steam outlet-temperature limit.");
    }

    /// <summary>
    /// Beyond the sign rules, the maximum pressure must exceed the initial pressure, and the
    /// inventory floor must stay below the initial mass, both strictly.
    /// </summary>
    private static void ValidateSteamWaterSystem(
        ZonalSteamWaterSystemConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequirePositive(value.InitialWaterMassKg,
            "SteamWaterSystem.InitialWaterMassKg", errors);
        RequirePositive(value.InitialPressureKpaAbsolute,
            "SteamWaterSystem.InitialPressureKpaAbsolute", errors);
        RequirePositive(value.DrumVolumeCubicMetres,
            "SteamWaterSystem.DrumVolumeCubicMetres", errors);
        RequirePositive(value.MaximumPressureKpaAbsolute,
            "SteamWaterSystem.MaximumPressureKpaAbsolute", errors);
        RequireNonNegative(value.MinimumWaterInventoryKg,
            "SteamWaterSystem.MinimumWaterInventoryKg", errors);
        RequirePositive(value.DrumMetalHeatCapacityKjPerKelvin,
            "SteamWaterSystem.DrumMetalHeatCapacityKjPerKelvin", errors);
        RequireNonNegative(value.InventoryToDrumMetalConductanceKwPerKelvin,
            "SteamWaterSystem.InventoryToDrumMetalConductanceKwPerKelvin", errors);
        RequireNonNegative(value.DrumMetalEnvironmentLossConductanceKwPerKelvin,
            "SteamWaterSystem.DrumMetalEnvironmentLossConductanceKwPerKelvin", errors);
        if (double.IsFinite(value.MaximumPressureKpaAbsolute) &&
            double.IsFinite(value.InitialPressureKpaAbsolute) &&
            value.MaximumPressureKpaAbsolute <= value.InitialPressureKpaAbsolute)
            AddCombination(errors, "SteamWaterSystem.MaximumPressureKpaAbsolute",
                "MaximumPressureKpaAbsolute must be above InitialPressureKpaAbsolute.");
        // An inventory floor equal to the initial mass already fails, because the comparison is
        // >=.
        if (double.IsFinite(value.MinimumWaterInventoryKg) &&
            double.IsFinite(value.InitialWaterMassKg) &&
            value.MinimumWaterInventoryKg >= value.InitialWaterMassKg)
            AddCombination(
                errors,
                "SteamWaterSystem." + nameof(value.MinimumWaterInventoryKg),
                $"{nameof(value.MinimumWaterInventoryKg)} must be below {nameof(value.InitialWaterMassKg)}.");
    }

    /// <summary>
    /// Only the blowdown valve flow limit is checked, and zero is allowed.
    /// </summary>
    private static void ValidateAuxiliaryEquipment(
        ZonalAuxiliaryEquipmentConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequireNonNegative(value.BlowdownValveMaximumMassFlowKgPerSecond,
            "AuxiliaryEquipment.BlowdownValveMaximumMassFlowKgPerSecond", errors);
    }

    /// <summary>
    /// The tracking time constant must be positive, and the level span fraction must lie in (0, 1].
    /// </summary>
    private static void ValidateControlDynamics(
        ZonalControlDynamicsConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequirePositive(value.PressureSetpointTrackingTimeConstantSeconds,
            "ControlDynamics.PressureSetpointTrackingTimeConstantSeconds", errors);
        RequirePositiveClosedFraction(value.WaterLevelControlSpanFraction,
            "ControlDynamics.WaterLevelControlSpanFraction", errors);
    }

    /// <summary>
    /// Checks instrument ranges, gauge bands and tick counts, and keeps each coloured band inside
    /// the display range.
    /// </summary>
    private static void ValidateInstrumentation(
        ZonalInstrumentationConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequireOrderedRange(value.SteamFlowMinimumKgPerSecond,
            value.SteamFlowMaximumKgPerSecond, "Instrumentation.SteamFlow", errors);
        RequireOrderedRange(value.PressureGaugeDisplayMinimumBarGauge,
            value.PressureGaugeDisplayMaximumBarGauge,
            "Instrumentation.PressureGauge.Display", errors);
        RequireOrderedRange(value.PressureGaugeGreenRangeStartBarGauge,
            value.PressureGaugeGreenRangeEndBarGauge,
            "Instrumentation.PressureGauge.GreenRange", errors);
        RequireOrderedRange(value.PressureGaugeRedRangeStartBarGauge,
            value.PressureGaugeRedRangeEndBarGauge,
            "Instrumentation.PressureGauge.RedRange", errors);
        // There must be 2 to 100 major ticks and 0 to 20 minor ticks per major, both inclusive.
        RequireIntegerRange(value.PressureGaugeMajorTickCount, 2, 100,
            "Instrumentation.PressureGaugeMajorTickCount", errors);
        RequireIntegerRange(value.PressureGaugeMinorTicksPerMajor, 0, 20,
            "Instrumentation.PressureGaugeMinorTicksPerMajor", errors);
        // The band must sit inside the display range, with edges allowed to touch. A display of 0
        // to 16 with a green band of 2 to 18 fails. There is no finiteness guard; NaN compares
        // false and adds nothing here.
        if (value.PressureGaugeGreenRangeStartBarGauge <
                value.PressureGaugeDisplayMinimumBarGauge ||
            value.PressureGaugeGreenRangeEndBarGauge >
                value.PressureGaugeDisplayMaximumBarGauge)
            AddCombination(errors,
                "Instrumentation.PressureGauge.GreenRange",
                "The green range must remain inside the pressure-gauge display range.");
        if (value.PressureGaugeRedRangeStartBarGauge <
                value.PressureGaugeDisplayMinimumBarGauge ||
            value.PressureGaugeRedRangeEndBarGauge >
                value.PressureGaugeDisplayMaximumBarGauge)
            AddCombination(errors,
                "Instrumentation.PressureGauge.RedRange",
                "The red range must remain inside the pressure-gauge display range.");
        RequireOrderedRange(value.SteamTemperatureMinimumKelvin,
            value.SteamTemperatureMaximumKelvin,
            "Instrumentation.SteamTemperature", errors);
        RequireOrderedRange(value.ProductionFlowMinimumKgPerSecond,
            value.ProductionFlowMaximumKgPerSecond,
            "Instrumentation.ProductionFlow", errors);
        RequirePositiveClosedFraction(value.GlobalQualityMaximumFraction,
            "Instrumentation.GlobalQualityMaximumFraction", errors);
        RequireOrderedRange(value.OutletQualityMinimumFraction,
            value.OutletQualityMaximumFraction,
            "Instrumentation.OutletQuality", errors);
    }

    /// <summary>
    /// Runs the saturation check at the initial and at the maximum pressure. It returns first
    /// unless the mass and volume are finite and positive and the maximum pressure is finite and
    /// positive. The initial pressure is not pre-checked; any problem with it surfaces through the
    /// helper's catch.
    /// </summary>
    private static void ValidateReferenceInventoryEnvelope(
        ZonalSteamWaterSystemConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (!(double.IsFinite(value.InitialWaterMassKg) &&
              value.InitialWaterMassKg > 0.0 &&
              double.IsFinite(value.DrumVolumeCubicMetres) &&
              value.DrumVolumeCubicMetres > 0.0 &&
              double.IsFinite(value.MaximumPressureKpaAbsolute)) ||
            value.MaximumPressureKpaAbsolute <= 0.0)
            return;

        ValidateReferenceInventoryAtPressure(
            value, value.InitialPressureKpaAbsolute,
            nameof(ZonalSteamWaterSystemConfiguration.InitialPressureKpaAbsolute),
            errors);
        ValidateReferenceInventoryAtPressure(
            value, value.MaximumPressureKpaAbsolute,
            nameof(ZonalSteamWaterSystemConfiguration.MaximumPressureKpaAbsolute),
            errors);
    }

    /// <summary>
    /// Looks up saturated properties at the given pressure and computes the vapour quality of the
    /// reference mass held in the drum volume. The quality must lie in [0, 1] with 1e-12 of slack,
    /// so -1e-13 passes and 1.01 fails.
    /// </summary>
    private static void ValidateReferenceInventoryAtPressure(
        ZonalSteamWaterSystemConfiguration value,
        double pressureKpaAbsolute,
        string pressureName,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        try
        {
            var saturation = Engine.Simulation.Zonal.Coupling
                .SaturatedWaterProperties.AtPressure(pressureKpaAbsolute);
            var quality = saturation.CalculateVaporQuality(
                value.InitialWaterMassKg, value.DrumVolumeCubicMetres);
            if (!double.IsFinite(quality) || quality < -1.0E-12 ||
                quality > 1.0 + 1.0E-12)
                AddCombination(errors,
                    "SteamWaterSystem." +
                    nameof(value.InitialWaterMassKg),
                    $"The reference mass and drum volume must remain representable as saturated liquid-vapor equilibrium at {pressureName}; " +
                    $"calculated quality={quality:R}.");
        }
        catch (Exception exception) when (
            exception is ArgumentException or InvalidOperationException)
        {
            // Only ArgumentException and InvalidOperationException are turned into errors. The
            // path names the pressure field being evaluated rather than the mass.
            AddCombination(errors,
                "SteamWaterSystem." + pressureName,
                pressureName +
                " could not be evaluated against the reference inventory: " +
                exception.Message);
        }
    }

    /// <summary>
    /// Checks rules that span sections: the inventory floor, dome volume against drum volume,
    /// header pressures, each safety valve, and the gap between the two valve setpoints.
    /// Comparisons here have no finiteness guards, so a NaN makes a comparison false and adds no
    /// error.
    /// </summary>
    private static void ValidatePhysicalConfigurationRelationships(
        ZonalPlantConfiguration configuration,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        // This runs only from ValidateForRuntime, after SteamWaterSystem was found non-null, so
        // `water` below is never null. Header and FactoryLine are read without null checks; a
        // missing Environment is already reported, so its comparison is skipped.
        if (configuration.DrumLevelDynamics is null ||
            configuration.SteamOutletSystem is null)
            return;
        var water = configuration.SteamWaterSystem;
        // Same rule as in ValidateSteamWaterSystem, but without the finiteness guard.
        if (water.MinimumWaterInventoryKg >= water.InitialWaterMassKg)
            AddCombination(
                errors,
                "SteamWaterSystem." +
                nameof(ZonalSteamWaterSystemConfiguration
                    .MinimumWaterInventoryKg),
                $"{nameof(ZonalSteamWaterSystemConfiguration.MinimumWaterInventoryKg)} must remain below {nameof(ZonalSteamWaterSystemConfiguration.InitialWaterMassKg)}.");
        // The dome cannot exceed the total volume: a 3.0 m³ dome in a 2.5 m³ drum system fails.
        if (configuration.DrumLevelDynamics.DomeVolumeCubicMetres >
                water.DrumVolumeCubicMetres)
            AddCombination(
                errors,
                nameof(ZonalPlantConfiguration.DrumLevelDynamics) + "." +
                nameof(ZonalDrumLevelDynamicsConfiguration.DomeVolumeCubicMetres),
                $"{nameof(ZonalDrumLevelDynamicsConfiguration.DomeVolumeCubicMetres)} must not exceed the total drum-system volume.");
        var outlet = configuration.SteamOutletSystem;
        // Both valves are needed for the checks below. If either is missing, the method returns
        // and the margin rule is not applied.
        if (outlet.DrumSafetyValve is null ||
            outlet.SuperheaterSafetyValve is null)
            return;
        // The initial header pressure must match atmospheric pressure within 1e-9 kPa: 101.325
        // against 101.3250000005 passes.
        if (configuration.Environment is not null &&
            Math.Abs(outlet.Header.InitialPressureKpaAbsolute -
                     configuration.Environment.AtmosphericPressureKpaAbsolute) >
            CompositionTolerance)
            AddCombination(errors,
                "SteamOutletSystem.Header.InitialPressureKpaAbsolute",
                "The initial header pressure must equal " +
                $"Environment.{nameof(ZonalEnvironmentConfiguration.AtmosphericPressureKpaAbsolute)}.");
        // The header may start at the factory sink pressure but not below it.
        if (outlet.Header.InitialPressureKpaAbsolute <
                outlet.FactoryLine.SinkPressureKpaAbsolute)
            AddCombination(errors,
                "SteamOutletSystem.Header.InitialPressureKpaAbsolute",
                "The initial header pressure must not be below the factory sink pressure.");
        if (outlet.Header.MinimumPressureKpaAbsolute >
                outlet.Header.InitialPressureKpaAbsolute)
            AddCombination(errors,
                "SteamOutletSystem.Header.MinimumPressureKpaAbsolute",
                "The minimum header pressure must not exceed its initial pressure.");
        // Each valve is checked against the same steam-water maximum pressure.
        ValidateSafetyValveRelationships(outlet.DrumSafetyValve!,
            "SteamOutletSystem." +
            nameof(ZonalSteamOutletSystemConfiguration.DrumSafetyValve),
            water.MaximumPressureKpaAbsolute,
            errors);
        ValidateSafetyValveRelationships(outlet.SuperheaterSafetyValve!,
            "SteamOutletSystem." +
            nameof(ZonalSteamOutletSystemConfiguration.SuperheaterSafetyValve),
            water.MaximumPressureKpaAbsolute,
            errors);
        // A positive margin means the drum valve is set higher than the superheater valve.
        var setpointMargin = outlet.DrumSafetyValve!
                .SetPressureKpaAbsolute -
            outlet.SuperheaterSafetyValve!.SetPressureKpaAbsolute;
        // 5 psi expressed in kPa, using 6.894757293168 kPa per psi, is about 34.474 kPa.
        const double minimumSafetyMargin =
            5.0 * 6.894757293168;
        // Drum 1200 kPa and superheater 1170 kPa give a 30 kPa margin, which fails; a superheater
        // at 1165 kPa gives 35 kPa and passes. The tolerance lets a margin that lands a rounding
        // error short of 34.474 still pass.
        if (double.IsFinite(setpointMargin) &&
            setpointMargin + CompositionTolerance < minimumSafetyMargin)
            AddCombination(
                errors,
                "SteamOutletSystem." +
                nameof(ZonalSteamOutletSystemConfiguration.SuperheaterSafetyValve) +
                "." + nameof(ZonalSafetyValveConfiguration.SetPressureKpaAbsolute),
                "The superheater safety-valve setpoint must be at least " +
                $"{5.0:R} psi " +
                "below the drum safety-valve setpoint. The authoritative " +
                "superheater and associated-piping pressure drop remains " +
                "additive at physical cutover.");
    }

    /// <summary>
    /// The set pressure must be no higher than the domain maximum and strictly above the sink. The
    /// reseat pressure, set × (1 − BlowdownFraction), must also stay strictly above the sink.
    /// </summary>
    private static void ValidateSafetyValveRelationships(
        ZonalSafetyValveConfiguration safetyValve,
        string path,
        double maximumPressureKpaAbsolute,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        var setPressure = safetyValve.SetPressureKpaAbsolute;
        if (setPressure > maximumPressureKpaAbsolute)
            AddCombination(errors,
                path + ".SetPressureKpaAbsolute",
                "The safety set pressure must be reachable inside the configured steam-water pressure domain.");
        if (setPressure <= safetyValve.SinkPressureKpaAbsolute)
            AddCombination(errors,
                path + ".SetPressureKpaAbsolute",
                "The safety set pressure must exceed its sink pressure.");
        // A set pressure of 1000 kPa with a blowdown of 0.07 reseats at 930 kPa and passes against
        // a 101.325 kPa sink. A blowdown of 0.95 gives 50 kPa and fails.
        var resealPressure = setPressure *
            (1.0 - safetyValve.BlowdownFraction);
        if (resealPressure <= safetyValve.SinkPressureKpaAbsolute)
            AddCombination(errors,
                path + ".BlowdownFraction",
                "The safety reseat pressure must remain above its sink pressure.");
    }

    /// <summary>
    /// The series order must be a named enum member. Conductances, approaches and the subcooling
    /// margin may be zero; heat capacities and the preheater outlet limit must be positive.
    /// </summary>
    private static void ValidateHeatRecovery(
        ZonalHeatRecoveryConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (!Enum.IsDefined(value.SeriesOrder))
            AddRange(errors, "HeatRecovery.SeriesOrder",
                "Only the two approved serial recovery orders are valid.");
        RequireNonNegative(value.EconomizerConductanceKwPerKelvin,
            "HeatRecovery.EconomizerConductanceKwPerKelvin", errors);
        RequireNonNegative(value.EconomizerSaturationSubcoolingMarginKelvin,
            "HeatRecovery.EconomizerSaturationSubcoolingMarginKelvin", errors);
        RequireNonNegative(value.EconomizerMinimumGasToFeedApproachKelvin,
            "HeatRecovery.EconomizerMinimumGasToFeedApproachKelvin", errors);
        RequirePositive(value.EconomizerLineHeatCapacityKjPerKelvin,
            "HeatRecovery.EconomizerLineHeatCapacityKjPerKelvin", errors);
        RequireNonNegative(value.AirPreheaterConductanceKwPerKelvin,
            "HeatRecovery.AirPreheaterConductanceKwPerKelvin", errors);
        RequireNonNegative(value.AirPreheaterMinimumApproachKelvin,
            "HeatRecovery.AirPreheaterMinimumApproachKelvin", errors);
        RequirePositive(
            value.AirPreheaterMaximumOutletTemperatureKelvin,
            "HeatRecovery.AirPreheaterMaximumOutletTemperatureKelvin",
            errors);
        RequirePositive(value.AirPreheaterLineHeatCapacityKjPerKelvin,
            "HeatRecovery.AirPreheaterLineHeatCapacityKjPerKelvin", errors);
    }

    /// <summary>
    /// The shell heat capacity and the exit-temperature floor must be positive, and the loss and
    /// gas conductances non-negative.
    /// </summary>
    private static void ValidateStack(
        ZonalStackConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequirePositive(value.ShellHeatCapacityKjPerKelvin,
            "Stack.ShellHeatCapacityKjPerKelvin", errors);
        RequireNonNegative(value.GasToShellConductanceKwPerKelvin,
            "Stack.GasToShellConductanceKwPerKelvin", errors);
        RequireNonNegative(value.ShellLossConductanceKwPerKelvin,
            "Stack.ShellLossConductanceKwPerKelvin", errors);
        RequirePositive(value.MinimumExitTemperatureKelvin,
            "Stack.MinimumExitTemperatureKelvin", errors);
        // The floor must lie in 298.15 to 2500 K. A value of 200 gets this error alone, while 0
        // gets both this error and the positivity error.
        if (double.IsFinite(value.MinimumExitTemperatureKelvin) &&
            (value.MinimumExitTemperatureKelvin < 298.15 ||
             value.MinimumExitTemperatureKelvin > 2500.0))
            AddRange(errors, "Stack.MinimumExitTemperatureKelvin",
                "MinimumExitTemperatureKelvin must remain inside the hot-gas temperature domain.");
    }

    /// <summary>
    /// Both ambient values must be positive. Their use in the preheater and header checks happens
    /// elsewhere.
    /// </summary>
    private static void ValidateEnvironment(
        ZonalEnvironmentConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequirePositive(value.AmbientTemperatureKelvin,
            "Environment.AmbientTemperatureKelvin", errors);
        RequirePositive(value.AtmosphericPressureKpaAbsolute,
            "Environment.AtmosphericPressureKpaAbsolute", errors);
    }

    private static void ValidateNumerics(
        ZonalNumericsConfiguration value,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        // Non-finite values skip this check and are left to the finite-tree pass. The message
        // quotes both bounds with round-trip formatting.
        if (double.IsFinite(value.MacroStepSeconds) &&
            (value.MacroStepSeconds < MinimumCampaignMacroStepSeconds ||
             value.MacroStepSeconds > MaximumProductionMacroStepSeconds))
            AddRange(errors, "Numerics.MacroStepSeconds",
                $"MacroStepSeconds must be between {MinimumCampaignMacroStepSeconds:R} and {MaximumProductionMacroStepSeconds:R}; the production host remains fixed at 0.02 s.");
        RequirePositive(value.MinimumBalanceReferencePowerKw,
            "Numerics.MinimumBalanceReferencePowerKw", errors);
        // The inactive hot-gas flow must lie in 1e-8 to 0.01 inclusive.
        RequireRange(value.InactiveHotGasMassFlowKgPerSecond, 1.0e-8, 0.01,
            "Numerics.InactiveHotGasMassFlowKgPerSecond", errors);
        RequirePositive(value.UnitBalanceAbsoluteToleranceKw,
            "Numerics.UnitBalanceAbsoluteToleranceKw", errors);
        // Iteration and substep counts are integers, so these bounds apply without a finiteness
        // test: 16 to 128 furnace iterations, 1 to 16 predictor-corrector iterations, 1 to 64
        // substeps and 1 to 48 outlet iterations.
        RequireIntegerRange(value.MaximumFurnaceCouplingIterations, 16, 128,
            "Numerics.MaximumFurnaceCouplingIterations", errors);
        RequirePositive(value.FurnaceCouplingRelativeTolerance,
            "Numerics.FurnaceCouplingRelativeTolerance", errors);
        RequirePositive(value.PredictorCorrectorRelativeTolerance,
            "Numerics.PredictorCorrectorRelativeTolerance", errors);
        RequireIntegerRange(value.MaximumPredictorCorrectorIterations, 1, 16,
            "Numerics.MaximumPredictorCorrectorIterations", errors);
        RequireIntegerRange(value.MaximumInternalSubsteps, 1, 64,
            "Numerics.MaximumInternalSubsteps", errors);
        RequireIntegerRange(value.MaximumSteamOutletCouplingIterations, 1, 48,
            "Numerics.MaximumSteamOutletCouplingIterations", errors);
        RequirePositive(value.SteamOutletCouplingRelativeTolerance,
            "Numerics.SteamOutletCouplingRelativeTolerance", errors);
    }

    /// <summary>
    /// Needs the maximum strictly above the minimum: 0 to 10 passes, while 10 to 10 and 10 to 0
    /// fail. The check is skipped when either end is non-finite.
    /// </summary>
    private static void RequireOrderedRange(
        double minimum, double maximum, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (double.IsFinite(minimum) && double.IsFinite(maximum) &&
            maximum <= minimum)
            AddCombination(errors, path,
                $"{path} maximum must be greater than its minimum.");
    }

    /// <summary>
    /// Depth-first walk of public instance properties. Any double that is NaN or infinite,
    /// including a boxed nullable double, is reported as non-finite. Class-typed values other than
    /// strings are walked with the property path growing by one segment per level.
    /// </summary>
    private static void ValidateFiniteTree(
        object instance, string prefix,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors,
        int depth)
    {
        // The root is depth 0, so properties are read down through depth 5, and a child at depth 6
        // returns at once. The cap also bounds the recursion when objects refer back to each
        // other.
        if (depth > 5)
            return;
        foreach (var property in instance.GetType().GetProperties(
                     System.Reflection.BindingFlags.Instance |
                     System.Reflection.BindingFlags.Public))
        {
            // Indexers are skipped because GetValue would need index arguments, and write-only
            // properties are skipped because there is nothing to read.
            if (!property.CanRead || property.GetIndexParameters().Length != 0)
                continue;
            var value = property.GetValue(instance);
            var path = string.IsNullOrEmpty(prefix)
                ? property.Name
                : prefix + "." + property.Name;
            // Struct and enum values other than double are neither reported nor walked.
            if (value is double number && !double.IsFinite(number))
                Add(
                    errors,
                    ZonalConfigurationErrorCode.ConfigurationValueNonFinite,
                    path,
                    $"{path} must be finite.");
            else if (value is not null &&
                     property.PropertyType.IsClass &&
                     property.PropertyType != typeof(string))
                ValidateFiniteTree(value, path, errors, depth + 1);
        }
    }

    /// <summary>
    /// Null, empty and whitespace-only strings all count as missing.
    /// </summary>
    private static void RequireText(
        string? value, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (string.IsNullOrWhiteSpace(value))
            AddRequired(errors, path);
    }

    /// <summary>
    /// Reports values outside [0, 1] with both ends allowed. NaN and infinity are left to the
    /// finite-tree pass.
    /// </summary>
    private static void RequireClosedFraction(
        double value, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (double.IsFinite(value) && (value < 0.0 || value > 1.0))
            AddRange(errors, path,
                $"{path} must be between 0 and 1 inclusive.");
    }

    /// <summary>
    /// 0 passes the closed-fraction test but gets the greater-than-zero error. -0.1 gets both
    /// errors.
    /// </summary>
    private static void RequirePositiveClosedFraction(
        double value, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        RequireClosedFraction(value, path, errors);
        if (double.IsFinite(value) && value <= 0.0)
            AddRange(errors, path,
                $"{path} must be greater than zero.");
    }

    /// <summary>
    /// Zero passes here; only a finite negative value is reported.
    /// </summary>
    private static void RequireNonNegative(
        double value, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (double.IsFinite(value) && value < 0.0)
            AddRange(errors, path,
                $"{path} must be greater than or equal to zero.");
    }

    /// <summary>
    /// Zero and finite negatives are reported; non-finite values are not.
    /// </summary>
    private static void RequirePositive(
        double value, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (double.IsFinite(value) && value <= 0.0)
            AddRange(errors, path,
                $"{path} must be greater than zero.");
    }

    /// <summary>
    /// Inclusive integer bounds. Ints are always finite, so no finiteness test is needed.
    /// </summary>
    private static void RequireIntegerRange(
        int value, int minimum, int maximum, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (value < minimum || value > maximum)
            AddRange(errors, path,
                $"{path} must be between {minimum} and {maximum} inclusive.");
    }

    /// <summary>
    /// Inclusive bounds. Finite values outside them are reported, and non-finite values are left to
    /// the finite-tree pass.
    /// </summary>
    private static void RequireRange(
        double value, double minimum, double maximum, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (double.IsFinite(value) && (value < minimum || value > maximum))
            AddRange(errors, path,
                $"{path} must be between {minimum:R} and {maximum:R} inclusive.");
    }

    /// <summary>
    /// Reported as a combination error because the fault lies in several fields together rather
    /// than in one. The actual value is compared against the expected value using
    /// CompositionTolerance.
    /// </summary>
    private static void RequireSum(
        double actual, double expected, string path,
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors)
    {
        if (double.IsFinite(actual) &&
            Math.Abs(actual - expected) > CompositionTolerance)
            AddCombination(errors, path,
                $"{path} must sum to {expected:R} within {CompositionTolerance:R}.");
    }

    /// <summary>
    /// Reports a missing section or field under ConfigurationFieldRequired, with a message
    /// generated from the path.
    /// </summary>
    private static void AddRequired(
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors,
        string path) => Add(errors, ZonalConfigurationErrorCode.ConfigurationFieldRequired, path,
        $"{path} is required.");

    /// <summary>
    /// Reports a single value outside its allowed domain under ConfigurationValueOutOfRange.
    /// </summary>
    private static void AddRange(
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors,
        string path, string message) => Add(errors, ZonalConfigurationErrorCode.ConfigurationValueOutOfRange,
        path, message);

    /// <summary>
    /// Reports fields that are each acceptable but conflict with one another, or a failure rethrown
    /// by a simulation component, under ConfigurationCombinationInvalid.
    /// </summary>
    private static void AddCombination(
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors,
        string path, string message) => Add(errors, ZonalConfigurationErrorCode.ConfigurationCombinationInvalid,
        path, message);

    /// <summary>
    /// The single point where an error is created and appended. Helpers never remove or reorder
    /// entries.
    /// </summary>
    private static void Add(
        ImmutableArray<ZonalConfigurationValidationError>.Builder errors,
        ZonalConfigurationErrorCode code, string path, string message) => errors.Add(new ZonalConfigurationValidationError(code, path, message));
}
