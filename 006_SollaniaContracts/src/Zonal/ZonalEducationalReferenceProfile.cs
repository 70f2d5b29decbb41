/*
 * Holds the fixed parameter set for an educational zonal boiler simulation. Public constants cover
 * the drum, pressure, valve-area and bagasse-fuel values, and three factory methods build the
 * configuration object graph from them. CreateDefault builds the whole plant: it calls
 * CreateAirGas for the air and flue-gas network, calls CreateOperationalDefaults for
 * operator-facing settings, and builds every other section inline, feeding the constants into
 * those sections. CreateAirGas is public, so the air-gas network can also be built on its own. No
 * state is kept between calls: each factory call constructs new objects, so a caller can edit its
 * result without affecting later calls.
 */
namespace Sollania.Contracts.Zonal
{
    /// <summary>Centralizes public non-solver assumptions for the educational Simulink-like shell.</summary>
    public static class ZonalEducationalReferenceProfile
    {
        /// <summary>
        /// CreateDefault writes this into the calibration metadata's ProfileId and sets the status
        /// to Assumed beside it, so a consumer can tell which parameter set produced a run. It is
        /// the only profile identifier defined in this class. This and the other members are const,
        /// so C# copies their values into each compiled caller. A change here reaches another
        /// assembly only after that assembly is rebuilt.
        /// </summary>
        public const string CurrentProfileId = "sollania-vu40-current-assumed";

        /// <summary>Nominal liquid drum mass of the current Mellor Goodwin VU 40 inventory model.</summary>
        public const double CurrentInitialWaterMassKg = 4100.0;

        /// <summary>Educational minimum-level reference carried through the existing gauge and trip chains.</summary>
        public const double CurrentColdAndDarkLevelOffsetMillimetres = -80.0;

        /// <summary>Deliberately centralized public Mellor Goodwin VU 40 inventory-volume replacement value.</summary>
        public const double Vu40DrumVolumeCubicMetres = 7.0;

        /// <summary>Public VU 40 pressure references; bounded ASME Section I Rev 54 and 59 paths are future work.</summary>
        public const double Vu40InitialPressureKpaAbsolute = 100.0;

        /// <summary>
        /// Passed to the steam-water system as its maximum pressure. It lies 100 kPa above the drum
        /// safety valve's 5600 kPa absolute set pressure and about 134.5 kPa above the superheater
        /// valve's 5565.53 kPa set pressure, so both relief set points sit below this ceiling.
        /// Lowering it under 5600 would put the ceiling beneath the drum valve's set point.
        /// </summary>
        public const double Vu40MaximumPressureKpaAbsolute = 5700.0;

        /// <summary>EEAOC Operating Manual steam-flow graduation, not a native saturated-steam capacity.</summary>
        public const double Vu40SteamFlowInstrumentMaximumKgPerSecond = 40.0;

        /// <summary>ASME Section I Rev 59 Subsection A Part PR explicitly permits at most twelve PC iterations.</summary>
        public const int Vu40MaximumPredictorCorrectorIterations = 12;

        /// <summary>Existing SDP discharge-area estimate; independent nameplate orifice publication is separate future evidence.</summary>
        public const double CurrentProcessValveMaximumAreaSquareMetres = 0.009355;

        /// <summary>
        /// Both the drum and the superheater safety valves in CreateDefault use this area, so
        /// changing it resizes both at once. For scale, 0.008 m² is a circle about 0.101 m across,
        /// from d = √(4A/π). The 0.009355 m² process-valve area above works out to about 0.109 m by
        /// the same formula.
        /// </summary>
        public const double CurrentSafetyValveMaximumAreaSquareMetres = 0.008;

        /// <summary>EEAOC LCP 85-384 Table 2 bagasse mean values. Direct fields are on the submitted air-dried basis.</summary>
        public const double EeAocBagasseMoistureMassFractionAsReceived = 0.5254;

        /// <summary>
        /// The fractions in this group are all on the wet, as-received basis, and with moisture
        /// they sum to exactly one. The sum is 0.5254 + 0.2083494 + 0.0275268 + 0.1955352 +
        /// 0.00075936 + 0.02738442 + 0.01504482 = 1.0. Each solid fraction equals a dry value times
        /// the solids share 1 − 0.5254 = 0.4746; carbon here is 0.439 × 0.4746 = 0.2083494. To keep
        /// the total at one when moisture changes, every other field must be rescaled by the new
        /// solids share.
        /// </summary>
        public const double EeAocBagasseCarbonMassFractionAsReceived = 0.2083494;

        /// <summary>
        /// This is dry-basis hydrogen of 0.058 scaled by the 0.4746 solids share: 0.058 × 0.4746 =
        /// 0.0275268. CreateDefault feeds it to the base fuel's hydrogen fraction. The assist fuel
        /// beside it carries 0.25 hydrogen and 0.75 carbon with no moisture.
        /// </summary>
        public const double EeAocBagasseHydrogenMassFractionAsReceived = 0.0275268;

        /// <summary>
        /// This is dry oxygen of 0.412 × 0.4746 = 0.1955352, the second largest solid share after
        /// carbon. The assist fuel sets oxygen to zero. That makes this the only non-zero
        /// fuel-bound oxygen among the two fuels built in CreateDefault.
        /// </summary>
        public const double EeAocBagasseOxygenMassFractionAsReceived = 0.1955352;

        /// <summary>
        /// This is dry sulfur of 0.0016 × 0.4746 = 0.00075936. It is the smallest named fraction in
        /// the set, under a tenth of a percent of as-received mass. The assist fuel has no sulfur,
        /// so in the default plant this is the only sulfur in the fuel configurations.
        /// </summary>
        public const double EeAocBagasseSulfurMassFractionAsReceived = 0.00075936;

        /// <summary>
        /// This is dry ash of 0.0577 × 0.4746 = 0.02738442. The inert balance below follows the
        /// same rule, 0.0317 × 0.4746 = 0.01504482. CreateDefault passes that balance as the base
        /// fuel's nitrogen fraction, which is how the surrogate enters the gas composition. The dry
        /// values 0.439, 0.058, 0.412, 0.0016, 0.0577 and 0.0317 also sum to one.
        /// </summary>
        public const double EeAocBagasseAshMassFractionAsReceived = 0.02738442;

        /// <summary>Uncharacterized dry balance modelled as N2; not measured nitrogen or extracted ash species.</summary>
        public const double EeAocBagasseInertBalanceMassFractionAsReceived = 0.01504482;

        /// <summary>EEAOC measured calorific value as received; HHV-LCV run-dependent 0.14-points.</summary>
        public const double EeAocBagasseLowerHeatingValueAsReceivedKjPerKg = 6538.0;

        /// <summary>EEAOC LCP 85-384 CO2 81.8 ppmv &gt; O2 3.8 ppmv gives mean 10.8 % excess air.</summary>
        public const double EeAocBagasseNominalExcessAirRatio = 1.9;

        public const string EngineeringSeedSource = "Uncalibrated engineering seed; requires external plant data and sensitivity analysis.";
        public const string ConvertedEngineeringSeedSource = "Dimensionally converted educational engineering seed; not a calibrated value.";
        public const string NumericalSeedSource = "Approved numerical gate seed; requires convergence campaign before promotion.";

        /// <summary>
        /// Builds the air and flue-gas network: two fan curves, four control loops, and resistances
        /// from the intake through the forced-draft, grate and gas-burner branches, the gas-side
        /// exchangers, the induced-draft side and the stack. At maximum reference flow the
        /// quadratic fan terms reach 0.12 × 150² = 2700 Pa and 0.015 × 450² = 3037.5 Pa. Both stay
        /// below the 3200 Pa and 3500 Pa shutoff pressures. The collector setpoint of +250 Pa gauge
        /// sits 300 Pa above the furnace's −50 Pa. The pressure loops scale error by 500 and the
        /// flow loops by 20. The two fan resistances alone have zero loss coefficient.
        /// </summary>
        public static ZonalAirGasConfiguration CreateAirGas() => new ZonalAirGasConfiguration
        {
            // Internal runtime seeds from approved-rendered G-303/IF-301/IS-301 and leaf
            // rendered at aa10494833a1 for A-101. Provenance table: r54 §1.3.1.1, r59 §1.3.2.1.
            // Divide reference differential mmH2O by ten to obtain Pa; mmWC and mmH2O are
            // explicitly equivalent only for ordinary air. These are not
            // procurement requirements, vendor allowance curves, startup sequence tables,
            // or fan-law validation battery — project seek/selection approval remains required.
            ForcedDraft = new ZonalAirGasFanConfiguration
            {
                ShutoffTotalPressurePa = 3200.0,
                QuadraticPaPerVolumeFlowSquared = 0.12,
                ReferenceDensityKgPerCubicMetre = 1.2,
                MaximumReferenceVolumeFlow = 150.0,
                // Extreme negative or saturated commands must not decelerate over many
                // fixed combustion substeps.
                MinimumRunningSpeedRatio = 0.001,
                MinimumAutomaticSpeedRatio = 0.25,
                MaximumSpeedRatio = 1.20,
                StoppedLossCoefficient = 4.0,
                FanEfficiency = 0.75,
                MotorEfficiency = 0.9
            },
            InducedDraft = new ZonalAirGasFanConfiguration
            {
                ShutoffTotalPressurePa = 3500.0,
                QuadraticPaPerVolumeFlowSquared = 0.015,
                ReferenceDensityKgPerCubicMetre = 0.8,
                MaximumReferenceVolumeFlow = 450.0,
                MinimumRunningSpeedRatio = 0.001,
                MinimumAutomaticSpeedRatio = 0.05,
                MaximumSpeedRatio = 1.20,
                StoppedLossCoefficient = 4.0,
                FanEfficiency = 0.75,
                MotorEfficiency = 0.9
            },
            StackHeightMetres = 30.0,
            StartupPressureFraction = 0.8,
            CollectorSetpointPaGauge = 250.0,
            FurnaceSetpointPaGauge = -50.0,
            FuelAirSafetyRatio = 1.1,
            CollectorPressureLoop = new ZonalAirGasLoopConfiguration
            {
                ProportionalGain = 0.075,
                IntegralGainPerSecond = 0.1,
                ErrorScale = 500.0,
                MaximumRatePerSecond = 0.25
            },
            FurnaceDraftLoop = new ZonalAirGasLoopConfiguration
            {
                ProportionalGain = 0.05,
                IntegralGainPerSecond = 0.4,
                ErrorScale = 500.0,
                MaximumRatePerSecond = 0.25
            },
            BagasseFlowLoop = new ZonalAirGasLoopConfiguration
            {
                ProportionalGain = 0.01,
                IntegralGainPerSecond = 0.05,
                ErrorScale = 20.0,
                MaximumRatePerSecond = 0.1
            },
            GasFlowLoop = new ZonalAirGasLoopConfiguration
            {
                ProportionalGain = 0.05,
                IntegralGainPerSecond = 0.1,
                ErrorScale = 20.0,
                MaximumRatePerSecond = 0.2
            },
            Intake = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 15.0,
                OutletAreaSquareMetres = 15.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 2.0
            },
            ForcedDraftFan = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 15.0,
                OutletAreaSquareMetres = 15.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 0.0
            },
            CommonDuct = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 15.0,
                OutletAreaSquareMetres = 15.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 2.0
            },
            AirPreheaterAir = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 15.0,
                OutletAreaSquareMetres = 15.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 8.0
            },
            BagasseDamper = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 40.0,
                OutletAreaSquareMetres = 40.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 4.0
            },
            GrateAndBed = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 40.0,
                OutletAreaSquareMetres = 40.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 20.0
            },
            GasDamper = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 8.0,
                OutletAreaSquareMetres = 8.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 4.0
            },
            GasBurnerHead = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 8.0,
                OutletAreaSquareMetres = 8.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 12.0
            },
            FinalSuperheater = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 3.0
            },
            PrimarySuperheater = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 3.0
            },
            Evaporator = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 4.0
            },
            Economizer = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 5.0
            },
            AirPreheaterGas = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 6.0
            },
            InducedDraftDuct = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 2.0
            },
            InducedDraftFan = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 0.0
            },
            DischargeDuct = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 2.0
            },
            Stack = new ZonalAirGasResistanceConfiguration
            {
                InletAreaSquareMetres = 20.0,
                OutletAreaSquareMetres = 20.0,
                LinearPaPerKgPerSecond = 0.1,
                LossCoefficient = 3.0
            }
        };

        /// <summary>
        /// Assembles the full plant configuration. It calls CreateAirGas and
        /// CreateOperationalDefaults for those sections and builds the rest inline, so each call
        /// yields an independent object graph. Kelvin values are Celsius plus 273.15; for example,
        /// the 613.15 K attemperator setpoint is 340 °C. The drum safety valve is set at 5600 kPa
        /// absolute, and the superheater valve about 34.5 kPa lower; both use a blowdown fraction
        /// of 1500/5600 ≈ 0.268. The tank's 35000 kg, at 997 kg/m³ over 10 m², stands about 3.51 m
        /// high. That is between the 3.4 m makeup-on and 3.6 m makeup-off levels.
        /// </summary>
        public static ZonalPlantConfiguration CreateDefault() => new ZonalPlantConfiguration
        {
            AirGas = CreateAirGas(),
            LocalFeedwater = new ZonalLocalFeedwaterConfiguration
            {
                // ASME Section I Rev 59 Subsection A PG-59.1-.3/PW-59.1-.2/PW-22
                // event-stream accounting requires returned condensate to leave the
                // main steam-water inventory and re-enter as local supplier water.
                ReturnTemperatureKelvin = 393.15,
                ReturnMassFraction = 0.60,
                MakeupTemperatureKelvin = 298.15,
                SupplyPressureKpaAbsolute = 300.0,
                MakeupSolidsPpm = 200.0,
                ReturnSolidsPpm = 0.0
            },
            Calibration = new ZonalCalibrationMetadata
            {
                ProfileId = CurrentProfileId,
                Status = ZonalCalibrationStatus.Assumed,
                EvidenceSource = "EEAOC LCP 85-384 bagasse characterization (40 Tucuman mill samples) plus validated integrated zonal runtime.",
                Limitations = "Educational assumed model. EEAOC C/H/O/S, moisture, ash and wet LHV are direct. Uncharacterized dry balance uses an N2 surrogate; chlorine and other inert species are outside the gas schema. Combustion efficiency, safety, High, calibrated TDS and manufacturer validation remain assumed or out of scope. Heat-partition areas, conductances and thermal capacities are simulation-balanced assumptions derived from internal snapshots, not manufacturer measurements."
            },
            Attemperator = new ZonalAttemperatorConfiguration
            {
                SprayBranch = new ZonalSprayBranchConfiguration
                {
                    LineResistanceKpaPerMassFlowSquared = 10.0,
                    RegulationResistanceKpaPerMassFlowSquared = ZonalEducationalReferenceProfile.Vu40InitialPressureKpaAbsolute,
                    NozzleResistanceKpaPerMassFlowSquared = 1000.0,
                    ElevationMetres = 10.0,
                    CheckValveCrackingPressureKpa = 20.0,
                    MinimumLiquidSubcoolingKelvin = 3.0,
                    MinimumNozzleDifferentialPressureKpa = ZonalEducationalReferenceProfile.Vu40InitialPressureKpaAbsolute
                },
                WaterSupplySource = AttemperatorWaterSupplySource.DrumSteamCondenser,
                SweetwaterCondenser = new ZonalSweetwaterCondenserConfiguration
                {
                    OverallConductanceKwPerKelvin = 200.0,
                    MaximumCondensateMassFlowKgPerSecond = 3.0,
                    SteamExtractionResistanceKpaPerMassFlowSquared = 1,
                    ColdSideResistanceKpaPerMassFlowSquared = 0.02,
                    MinimumApproachKelvin = 2.0,
                    MinimumCondensateSubcoolingKelvin = 5.0,
                    MinimumFeedwaterOutletSubcoolingKelvin = 2.0
                },
                CondensatePressurization = new ZonalCondensatePressurizationConfiguration
                {
                    PressureAtZeroFlowKpa = 2500.0,
                    PressureDroopKpaPerMassFlowSquared = 175.0,
                    InletResistanceKpaPerMassFlowSquared = 0.02,
                    HydraulicEfficiencyFraction = 0.65,
                    MotorEfficiencyFraction = 0.85,
                    MaximumModeledMassFlowKgPerSecond = 3.0,
                    MinimumLiquidSubcoolingKelvin = 3.0
                },
                MinimumOutletSuperheatKelvin = 10.0,
                MinimumSteamMassFlowKgPerSecond = 1.0,
                MaximumSprayMassFlowKgPerSecond = 3.0,
                MaximumWaterSteamRatio = 0.15,
                TemperatureSetpointKelvin = 613.15,
                ActuatorTimeConstantSeconds = 0.5,
                MaximumActuatorRatePerSecond = 0.5,
                MeasurementFilterTimeConstantSeconds = 1.0,
                ProportionalGainPerKelvin = 0.02,
                IntegralGainPerKelvinSecond = 0.002,
                DerivativeGainSecondsPerKelvin = 0.0,
                TrackingGainPerSecond = 1.0
            },
            FeedwaterTank = new ZonalFeedwaterTankConfiguration
            {
                // EN 12952-12:2015 Annex B.1.3 water-space minimum volume p_r V_r,w = 250MW.
                // Standard verified over Compact 365 EPUB rendered at 24503bf518a1, pages 20-21.
                // Drum reference: r59 Subsection B PCA-22-3. r54 PCA-1371.3 exception not referenced.
                PressureKpaAbsolute = 100.0,
                VolumeCubicMetres = 50.0,
                AreaSquareMetres = 10.0,
                InitialMassKg = 35000.0,
                InitialTemperatureKelvin = 298.15,
                InitialSolidsPpm = 5.0,
                MinimumMassKg = 5000.0,
                HighLevelMetres = 4.4,
                MakeupOnLevelMetres = 3.4,
                MakeupOffLevelMetres = 3.6,
                MakeupMaximumKgPerSecond = 30.0,
                MakeupTemperatureKelvin = 298.15,
                MakeupSolidsPpm = 200.0,
                UaKwPerKelvin = 0.1,
                AmbientTemperatureKelvin = 303.65,
                PumpBelowBottomMetres = 1.0,
                NpshrInterceptMetres = 2.0,
                NpshrQuadratic = 0.001,
                NpshMarginMetres = 1.0,
                MaximumReturnSolidsPpm = 10.0,
                MinimumReturnTemperatureKelvin = 288.15,
                MaximumReturnTemperatureKelvin = 363.15
            },
            FeedwaterPumping = new ZonalFeedwaterPumpingConfiguration
            {
                ReferenceWaterDensityKgPerCubicMetre = 997.0,
                ShutoffDifferentialPressureKpa = 8500.0,
                RatedMassFlowKgPerSecond = 38.0,
                RatedDifferentialPressureKpa = 7000.0,
                SuctionResistanceKpaPerMassFlowSquared = 0.005,
                DischargeLineResistanceKpaPerMassFlowSquared = 0.08,
                EconomizerResistanceKpaPerMassFlowSquared = 0.30,
                ValveFullOpenResistanceKpaPerMassFlowSquared = 0.30,
                StaticElevationMetres = 10.0,
                CheckValveCrackingPressureKpa = 20.0,
                StartRampSeconds = 3.0,
                StopRampSeconds = 2.0,
                PressureSufficientOnMarginKpa = 150.0,
                PressureSufficientOffMarginKpa = 75.0,
                HydraulicEfficiencyFraction = 0.75,
                MotorEfficiencyFraction = 0.9,
                // Simulink Fan/Pipe family model 25-15-130 CI/CI on Linestock 12_a.
                ShutoffShaftPowerKw = 95.0,
                MotorNoLoadLossFraction = 0.4,
                MaximumModeledMassFlowKgPerSecond = 50.0,
                MinimumLiquidSubcoolingKelvin = 3.0
            },
            Operational = CreateOperationalDefaults(),
            Combustion = new ZonalCombustionConfiguration
            {
                // ASTM E711 LHVar displays 38.9-58.9 MJ/m3 for natural gas. Use the
                // mid-band constant 48.9 MJ/m3 as the comparable-unit baseline.
                // Energy-equivalent panel: 440 nm3/h * 48.900 MJ/m3.
                BaseFuel = new ZonalFuelConfiguration
                {
                    MaximumMassFlowKgPerSecond = 22.5,
                    MinimumStableFlowFraction = 0.02,
                    LowerHeatingValueAsReceivedKjPerKg = ZonalEducationalReferenceProfile.EeAocBagasseLowerHeatingValueAsReceivedKjPerKg,
                    CarbonMassFractionAsReceived = ZonalEducationalReferenceProfile.EeAocBagasseCarbonMassFractionAsReceived,
                    HydrogenMassFractionAsReceived = ZonalEducationalReferenceProfile.EeAocBagasseHydrogenMassFractionAsReceived,
                    OxygenMassFractionAsReceived = ZonalEducationalReferenceProfile.EeAocBagasseOxygenMassFractionAsReceived,
                    NitrogenMassFractionAsReceived = ZonalEducationalReferenceProfile.EeAocBagasseInertBalanceMassFractionAsReceived,
                    SulfurMassFractionAsReceived = ZonalEducationalReferenceProfile.EeAocBagasseSulfurMassFractionAsReceived,
                    MoistureMassFractionAsReceived = ZonalEducationalReferenceProfile.EeAocBagasseMoistureMassFractionAsReceived,
                    AshMassFractionAsReceived = ZonalEducationalReferenceProfile.EeAocBagasseAshMassFractionAsReceived,
                    InletTemperatureKelvin = 303.65,
                    InletPressureKpaAbsolute = Vu40InitialPressureKpaAbsolute
                },
                AssistFuel = new ZonalFuelConfiguration
                {
                    MaximumMassFlowKgPerSecond = 0.92,
                    MinimumStableFlowFraction = 0.02,
                    LowerHeatingValueAsReceivedKjPerKg = 50005.5,
                    CarbonMassFractionAsReceived = 0.75,
                    HydrogenMassFractionAsReceived = 0.25,
                    OxygenMassFractionAsReceived = 0.0,
                    NitrogenMassFractionAsReceived = 0.0,
                    SulfurMassFractionAsReceived = 0.0,
                    MoistureMassFractionAsReceived = 0.0,
                    AshMassFractionAsReceived = 0.0,
                    InletTemperatureKelvin = 303.65,
                    InletPressureKpaAbsolute = Vu40InitialPressureKpaAbsolute
                },
                DynamicReleaseEfficiency = new ZonalDynamicReleaseEfficiencyConfiguration
                {
                    BaseFuel = new ZonalFuelDynamicReleaseEfficiencyConfiguration
                    {
                        NominalReleaseEfficiency = 0.90,
                        MinimumReleaseEfficiency = 0.50,
                        MaximumReleaseEfficiency = 0.98,
                        ResponseTimeConstantSeconds = 12.0,
                        LowLoadTransitionStartFraction = 0.02,
                        LowLoadTransitionEndFraction = 0.2,
                        ThermalReadinessStartTemperatureKelvin = 573.15,
                        ThermalReadinessFullTemperatureKelvin = 973.15
                    },
                    AssistFuel = new ZonalFuelDynamicReleaseEfficiencyConfiguration
                    {
                        NominalReleaseEfficiency = 0.90,
                        MinimumReleaseEfficiency = 0.65,
                        MaximumReleaseEfficiency = 0.98,
                        ResponseTimeConstantSeconds = 2.0,
                        LowLoadTransitionStartFraction = 0.02,
                        LowLoadTransitionEndFraction = 0.1,
                        ThermalReadinessStartTemperatureKelvin = 473.15,
                        ThermalReadinessFullTemperatureKelvin = 773.15
                    }
                },
                AirOxygenMoleFraction = 0.21,
                AirNitrogenMoleFraction = 0.79,
                MinimumExcessAirRatio = 1.05,
                MaximumExcessAirRatio = 3.0
            },
            // Standard verified over Compact 365 EPUB rendered at cb32dd82f574, pages 20-72.
            // PP-RTD-21:1 uses full C. Simulink GasComb benchmarks 6 and 11: gamma_l = 0.9999876.
            FurnaceZone = new ZonalFurnaceZoneConfiguration
            {
                WaterwallsEffectiveRadiativeExchangeAreaSquareMetres = 208.0,
                EnvelopeEffectiveRadiativeExchangeAreaSquareMetres = 22.0,
                WaterwallsGasConvectiveConductanceKwPerKelvin = 6.0,
                WaterwallsMinimumApproachKelvin = 10.0,
                EnvelopeHeatCapacityKjPerKelvin = 17500.0,
                EnvelopeGasConvectiveConductanceKwPerKelvin = 0.0,
                EnvelopeLossConductanceKwPerKelvin = 10.0,
                WaterwallsMetalHeatCapacityKjPerKelvin = 15000.0,
                WaterwallsMetalToWaterConductanceKwPerKelvin = 1500.0
            },
            ConvectivePass = new ZonalConvectivePassConfiguration
            {
                Evaporator2ConductanceKwPerKelvin = 85.0,
                Evaporator2MinimumApproachKelvin = 10.0,
                Evaporator2MetalHeatCapacityKjPerKelvin = 15000.0,
                Evaporator2MetalToWaterConductanceKwPerKelvin = 1500.0,
                EnvelopeHeatCapacityKjPerKelvin = 20000.0,
                GasToEnvelopeConductanceKwPerKelvin = 25.0,
                EnvelopeLossConductanceKwPerKelvin = 10.0
            },
            SuperheaterTrain = new ZonalSuperheaterTrainConfiguration
            {
                PrimarySuperheater = new ZonalSuperheaterStageConfiguration
                {
                    GasToMetalConductanceKwPerKelvin = 12.96,
                    MetalToSteamConductanceKwPerKelvin = 25.92,
                    MetalHeatCapacityKjPerKelvin = 1036.8,
                    MinimumApproachKelvin = 12.0,
                    MaximumSteamOutletTemperatureKelvin = 623.15,
                    MaximumMetalTemperatureKelvin = 873.15,
                    MinimumInletVaporQuality = 0.95,
                    WetConductanceExponent = 1.4,
                    MinimumConductanceFraction = 0.05
                },
                FinalSuperheater = new ZonalSuperheaterStageConfiguration
                {
                    GasToMetalConductanceKwPerKelvin = 32.4,
                    MetalToSteamConductanceKwPerKelvin = 16.2,
                    MetalHeatCapacityKjPerKelvin = 1296.0,
                    MinimumApproachKelvin = 12.0,
                    MaximumSteamOutletTemperatureKelvin = 673.15,
                    MaximumMetalTemperatureKelvin = 973.15,
                    MinimumInletVaporQuality = 0.95,
                    WetConductanceExponent = 1.4,
                    MinimumConductanceFraction = 0.05
                }
            },
            SteamWaterSystem = new ZonalSteamWaterSystemConfiguration
            {
                InitialWaterMassKg = ZonalEducationalReferenceProfile.CurrentInitialWaterMassKg,
                InitialPressureKpaAbsolute = Vu40InitialPressureKpaAbsolute,
                DrumVolumeCubicMetres = Vu40DrumVolumeCubicMetres,
                MaximumPressureKpaAbsolute = Vu40MaximumPressureKpaAbsolute,
                MinimumWaterInventoryKg = 240.0,
                DrumMetalHeatCapacityKjPerKelvin = 5967.88411266446,
                InventoryToDrumMetalConductanceKwPerKelvin = 21.1884061971059,
                DrumMetalEnvironmentLossConductanceKwPerKelvin = 0.0400756558194073
            },
            SteamSeparation = new ZonalSteamSeparationConfiguration
            {
                EffectiveAreaSquareMetres = 1.5,
                SoudersBrownCoefficientMetresPerSecond = 0.2,
                CarryoverSeverity = 0.25,
                CarryoverExponent = 2.0,
                CarryoverTimeConstantSeconds = 4.0,
                NominalInletVaporQualityFraction = 0.98
            },
            DrumLevelDynamics = new ZonalDrumLevelDynamicsConfiguration
            {
                DomeVolumeCubicMetres = 2.34,
                DomeAreaSquareMetres = 2.341,
                InventoryFraction = 0.2,
                FlashImpactFraction = 1.0,
                FeedImpactFraction = 1.0,
                MaximumFalseLevelMetres = 0.15,
                FalseLevelTimeConstantSeconds = 10.0,
                FlashGain = 0.35,
                FeedGain = 0.08,
                FeedSubcoolingReferenceKelvin = ZonalEducationalReferenceProfile.Vu40SteamFlowInstrumentMaximumKgPerSecond,
                ColdAndDarkLevelOffsetMillimetres = ZonalEducationalReferenceProfile.CurrentColdAndDarkLevelOffsetMillimetres,
                // The shallow dome, high false-level limit and slow collapse produce a
                // transient dirty-level excursion that exercises the existing high-level logic.
                CenterLevelFraction = 0.5
            },
            SteamOutletSystem = new ZonalSteamOutletSystemConfiguration
            {
                ProcessValve = new ZonalProcessValveConfiguration
                {
                    // Within SDP's combined possible-area bounds, internally consistent with
                    // the 23.8 inch SDP dimension using a 0.85 diameter correction.
                    MaximumAreaSquareMetres = CurrentProcessValveMaximumAreaSquareMetres,
                    Characteristic = ValveCharacteristic.EqualPercentage,
                    DischargeCoefficient = 0.8,
                    HeatCapacityRatio = 1.3,
                    ActuatorTimeConstantSeconds = 0.25,
                    EqualPercentageRange = 50.0
                },
                Header = new ZonalRigidHeaderConfiguration
                {
                    VolumeCubicMetres = 3.5,
                    InitialPressureKpaAbsolute = ZonalEducationalReferenceProfile.Vu40InitialPressureKpaAbsolute,
                    MinimumPressureKpaAbsolute = 1.0,
                    // Public validated saturated-steam property domain limit, not an operating temperature.
                    MaximumTemperatureKelvin = 1073.15
                },
                FactoryLine = new ZonalFactoryLineConfiguration
                {
                    // Keeps the fixed 1 kg/s line retained at 9.5 barg and makes the loss
                    // AND-gate regression return to the same inactive state.
                    SinkPressureKpaAbsolute = Vu40InitialPressureKpaAbsolute,
                    // Hydraulic shape placeholder; project-specific Cv/resistance curve or
                    // manufacturer datasheet was not supplied.
                    QuadraticResistanceKpaPerKgPerSecondSquared = 0.6,
                    LinearResistanceKpaPerKgPerSecond = 0.0
                },
                DrumSafetyValve = new ZonalSafetyValveConfiguration
                {
                    MaximumAreaSquareMetres = CurrentSafetyValveMaximumAreaSquareMetres,
                    Characteristic = ValveCharacteristic.QuickOpen,
                    DischargeCoefficient = 0.8,
                    HeatCapacityRatio = 1.3,
                    ActuatorTimeConstantSeconds = 0.05,
                    // Existing gauge settings become eight percent absolute and seven percent
                    // nameplate overpressure thresholds on the corrected absolute-pressure path.
                    Mode = SafetyMode.LiftCurve,
                    SetPressureKpaAbsolute = 5600.0,
                    BlowdownFraction = 1500.0 / 5600.0,
                    SinkPressureKpaAbsolute = Vu40InitialPressureKpaAbsolute,
                    // SDP Fig 2.5 engineering approximation: minimum 180 psig,
                    // effective 188.7 psig (+4.8%), full 195.9 psig (+8.7%).
                    MaximumLiftFraction = 1.0,
                    LiftMidpointOverpressureFraction = 0.03,
                    LiftSlope = ZonalEducationalReferenceProfile.Vu40InitialPressureKpaAbsolute,
                    EqualPercentageRange = 50.0
                },
                SuperheaterSafetyValve = new ZonalSafetyValveConfiguration
                {
                    MaximumAreaSquareMetres = CurrentSafetyValveMaximumAreaSquareMetres,
                    Characteristic = ValveCharacteristic.QuickOpen,
                    DischargeCoefficient = 0.8,
                    HeatCapacityRatio = 1.3,
                    ActuatorTimeConstantSeconds = 0.05,
                    Mode = SafetyMode.LiftCurve,
                    // Balanced both-open limit-cycle gate seed; not a VU 40 nameplate.
                    SetPressureKpaAbsolute = 5565.52621353416,
                    BlowdownFraction = 1500.0 / 5600.0,
                    SinkPressureKpaAbsolute = Vu40InitialPressureKpaAbsolute,
                    MaximumLiftFraction = 1.0,
                    LiftMidpointOverpressureFraction = 0.03,
                    LiftSlope = ZonalEducationalReferenceProfile.Vu40InitialPressureKpaAbsolute,
                    EqualPercentageRange = 50.0
                }
            },
            AuxiliaryEquipment = new ZonalAuxiliaryEquipmentConfiguration
            {
                BlowdownValveMaximumMassFlowKgPerSecond = 7.0
            },
            ControlDynamics = new ZonalControlDynamicsConfiguration
            {
                // Operational pressure controllers track their references with explicit
                // transient dynamics instead of changing them as an algebraic step.
                PressureSetpointTrackingTimeConstantSeconds = 5.0,
                // Water-level simulation controllers use 10% of configured low/high
                // limits as their span; this is deliberately unrelated to Dirbile range.
                WaterLevelControlSpanFraction = 0.1
            },
            Instrumentation = new ZonalInstrumentationConfiguration
            {
                SteamFlowMinimumKgPerSecond = 0.0,
                // Project-approved 40 kg/s VU 40 instrument maximum.
                SteamFlowMaximumKgPerSecond = Vu40SteamFlowInstrumentMaximumKgPerSecond,
                // VU 40 maximum steam pressure 5600 kPa(g) = 56 bar displayed gauge
                PressureGaugeDisplayMinimumBarGauge = 0.0,
                PressureGaugeDisplayMaximumBarGauge = 60.0,
                PressureGaugeMajorTickCount = 13,
                PressureGaugeMinorTicksPerMajor = 4,
                PressureGaugeGreenRangeStartBarGauge = ZonalEducationalReferenceProfile.Vu40SteamFlowInstrumentMaximumKgPerSecond,
                PressureGaugeGreenRangeEndBarGauge = 50.0,
                PressureGaugeRedRangeStartBarGauge = 55.0,
                PressureGaugeRedRangeEndBarGauge = 60.0,
                // Nominal VU 40 SH temperature range, 100-400 C in kelvin
                SteamTemperatureMinimumKelvin = 373.15,
                SteamTemperatureMaximumKelvin = 673.15,
                // Nominal VU 40 steam production, 60 th
                ProductionFlowMinimumKgPerSecond = 0.0,
                ProductionFlowMaximumKgPerSecond = 60.0,
                GlobalQualityMaximumFraction = 0.015,
                OutletQualityMinimumFraction = 0.7,
                OutletQualityMaximumFraction = 1.1
            },
            FlueGasMeasurement = new ZonalFlueGasMeasurementConfiguration
            {
                ReferenceTemperatureKelvin = 273.15,
                ReferencePressureKpaAbsolute = 101.325,
                NaturalGasOxygenSetpointFraction = 0.03,
                // SP-FC-216 expected operating setpoint 6-6.8 %O2 wet-basis volume;
                // project percentages are fractions, and package seeks a lower check.
                BiomassMinimumOxygenSetpointFraction = 0.06,
                BiomassMaximumOxygenSetpointFraction = 0.068,
                AnalyzerFilterTimeConstantSeconds = 2.0,
                AnalyzerDelaySeconds = 1.0,
                OxygenTrimProportionalGain = 1.0,
                OxygenTrimIntegralGainPerSecond = 0.2,
                OxygenTrimMinimum = -0.2,
                OxygenTrimMaximum = 0.5
            },
            HeatRecovery = new ZonalHeatRecoveryConfiguration
            {
                // Compact 365 EPUB lines 26689–26719; B&W 373-L3635, Rev November 1969,
                // pages 5–37, rendered 2026-06-15. House convention fixed separately from Gc.
                SeriesOrder = HeatRecoverySeriesOrder.EconomizerThenAirPreheater,
                EconomizerEnabled = true,
                // The line drops from 677 K to 477 K while the water rises from
                // 394.2 K to 486 K. Gc = 27.06 kW/K closes both heat-load ends.
                EconomizerConductanceKwPerKelvin = 27.0,
                EconomizerSaturationSubcoolingMarginKelvin = 10.0,
                EconomizerMinimumGasToFeedApproachKelvin = 8.0,
                EconomizerLineHeatCapacityKjPerKelvin = 500.0,
                AirPreheaterEnabled = true,
                // Compact line drops 478 K to 350 K. Gc = 109.06 kW/K closes the
                // cold-leg energy sum with the commercial 25 K first-supported-point
                // air/gas temperature-difference limit.
                AirPreheaterConductanceKwPerKelvin = 109.0,
                AirPreheaterMinimumApproachKelvin = 8.0,
                AirPreheaterMaximumOutletTemperatureKelvin = 563.15,
                AirPreheaterLineHeatCapacityKjPerKelvin = 500.0
            },
            Stack = new ZonalStackConfiguration
            {
                ShellHeatCapacityKjPerKelvin = 200.0,
                GasToShellConductanceKwPerKelvin = 20.0,
                ShellLossConductanceKwPerKelvin = 15.0,
                MinimumExitTemperatureKelvin = 363.15
            },
            Environment = new ZonalEnvironmentConfiguration
            {
                AmbientTemperatureKelvin = 303.65,
                AtmosphericPressureKpaAbsolute = 100.0
            },
            Numerics = new ZonalNumericsConfiguration
            {
                MacroStepSeconds = 0.02,
                MinimumBalanceReferencePowerKw = 1.0,
                InactiveHotGasMassFlowKgPerSecond = 1e-5,
                UnitBalanceAbsoluteToleranceKw = 0.01,
                MaximumFurnaceCouplingIterations = 80,
                FurnaceCouplingRelativeTolerance = 1e-9,
                MaximumPredictorCorrectorIterations = Vu40MaximumPredictorCorrectorIterations,
                PredictorCorrectorRelativeTolerance = 1e-4,
                MaximumInternalSubsteps = 8,
                MaximumSteamOutletCouplingIterations = 48,
                SteamOutletCouplingRelativeTolerance = 1e-9
            }
        };

        /// <summary>
        /// Builds the operator-facing settings that CreateDefault stores under Operational, and
        /// CreateDefault is its only caller. It covers fuel display units and excess-air ratios,
        /// actuator lags, PID gains, solids-driven blowdown, scenario ranges, alarms and startup
        /// switches. Bagasse uses the 1.9 ratio at both minimum and full load, and natural gas uses
        /// 1.4 at both. Drum-level alarms span 450–550 mm, a 100 mm band centred on 500 mm, and
        /// pressure alarms span 40–50 barg. The drum starts at 1000 ppm solids, 500 ppm below the
        /// 1500 ppm setpoint. Intermittent blowdown is disabled.
        /// </summary>
        private static ZonalOperationalConfiguration CreateOperationalDefaults() => new ZonalOperationalConfiguration
        {
            Information = new ZonalPlantInformationConfiguration
            {
                CustomerName = "Demonstration",
                BoilerId = "Mellor Goodwin VU 40",
                CreationDate = "2026-08-19"
            },
            BaseFuel = new ZonalFuelOperationConfiguration
            {
                Kind = FuelKind.Bagasse,
                DisplayFlowUnit = FuelFlowUnit.th,
                DisplayDensityKgPerCubicMetre = 150.0,
                // Direct EEAOC LCP 85-384 26 % C/H/O/Ash check:
                // wet LHV 6538 minus 26 % sample losses minus spec 202 gives 4648 kJ/kg,
                // and 81.8 / 79.2 gives 1.9 excess-air ratio. Operating support only.
                MinimumLoadExcessAirRatio = EeAocBagasseNominalExcessAirRatio,
                FullLoadExcessAirRatio = EeAocBagasseNominalExcessAirRatio,
                // VU40 hand-feed flap: primary push-rod lag plus secondary
                // combustion-response lag. Seeds are not captured from a plant run.
                ActuatorPrimaryTimeConstantSeconds = 0.15,
                ActuatorSecondaryTimeConstantSeconds = 0.25,
                ActuatorSlewPerSecond = 1.2
            },
            AssistFuel = new ZonalFuelOperationConfiguration
            {
                Kind = FuelKind.NaturalGas,
                // Energy-equivalent natural-gas operating display, not project acceptance.
                DisplayFlowUnit = FuelFlowUnit.m3h,
                DisplayDensityKgPerCubicMetre = 0.8,
                // Gas/burner-specific excess-air set points remain project actions and
                // require manufacturer or energy-balance data. Current value is assumed.
                MinimumLoadExcessAirRatio = 1.4,
                FullLoadExcessAirRatio = 1.4,
                ActuatorPrimaryTimeConstantSeconds = 0.15,
                ActuatorSecondaryTimeConstantSeconds = 0.25,
                ActuatorSlewPerSecond = 1.2
            },
            Feedwater = new ZonalFeedwaterOperationConfiguration
            {
                MaximumCommandMassFlowKgPerSecond = 50.0,
                // PT-02: loop-response fits only; loop-gain qualification and measured startup remain open.
                ActuatorPrimaryTimeConstantSeconds = 0.1,
                ActuatorSecondaryTimeConstantSeconds = 0.2
            },
            Controllers = new ZonalControllerConfiguration
            {
                // Drum-level demand reverse-acts on this feedwater command. Back-calculation
                // anti-windup reduces integral action while the command is saturated.
                WaterLevel = new ZonalPidConfiguration
                {
                    // PT-02: retained dimensionless specimen only. Real plant gain seek/reject and recapture remain open.
                    ProportionalGain = 90.0,
                    IntegralGain = 30.0,
                    DerivativeGain = 10.0,
                    AntiWindupGain = 0.33
                },
                Pressure = new ZonalPidConfiguration
                {
                    // Existing pressure transfer has a 0.723+0.744=1.467 barg gain.
                    // PT-02: retained Ziegler-Nichols-family specimen only. Recapture and loop-gain qualification remain open.
                    ProportionalGain = 0.2,
                    IntegralGain = 0.002,
                    DerivativeGain = 1.5,
                    AntiWindupGain = 0.3
                }
            },
            Tds = new ZonalTdsConfiguration
            {
                InitialDrumSolidsPpm = 1000.0,
                IntermittentBlowdownEnabled = false,
                MinimumOpenTimeSeconds = 3.0,
                SetpointPpm = 1500.0,
                DeadbandPpm = 100.0,
                // Starting specimen from derivation from existing WL/TIC/TIC-318/Er and
                // VCV/VCF-301/FCV actuator rates; output response and recapture pending.
                ProportionalGain = 0.02,
                IntegralGain = 0.0005,
                ValveTimeConstantSeconds = 0.3,
                ValveSlewPerSecond = 5.0
            },
            AutomaticScenarios = new ZonalAutomaticScenarioConfiguration
            {
                SteamConsumption = new ZonalAutomaticRangeConfiguration
                {
                    MinimumValue = 85.0,
                    MaximumValue = 95.0,
                    MinimumSegmentSeconds = 4.0,
                    MaximumSegmentSeconds = 10.0
                },
                FuelMoistureVariationPercent = new ZonalAutomaticRangeConfiguration
                {
                    MinimumValue = -90.0,
                    MaximumValue = 90.0,
                    MinimumSegmentSeconds = 8.0,
                    MaximumSegmentSeconds = 12.0
                }
            },
            Alarms = new ZonalAlarmConfiguration
            {
                // Two independent 100 mm deadbands around the central control value.
                WaterLevelMinimumMillimetres = 450.0,
                WaterLevelMaximumMillimetres = 550.0,
                PressureMinimumBarGauge = 40.0,
                PressureMaximumBarGauge = 50.0,
                SuperheaterLowSuperheatAlarmKelvin = 10.0,
                EconomizerLowSubcoolingAlarmKelvin = 12.0,
                EconomizerMinimumTemperatureRiseAlarmKelvin = 10.0,
                AirPreheaterMinimumTemperatureRiseAlarmKelvin = 10.0,
                TemperatureAlarmHysteresisKelvin = 2.0,
                LowTemperatureAlarmKelvin = 403.15
            },
            // Existing both-sided bounds are reused with explicit minimum/maximum
            // naming; SH remains modulating until 300 C before bypass closes.
            StartupControls = new ZonalStartupControlConfiguration
            {
                CoFiringEnabled = true,
                TdsPidEnabled = true
            }
        };
    }
}
