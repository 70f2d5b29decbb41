/*
 * Holds the simulator's settings as one root object made of nested sections, each a class with
 * default values in its property initializers and a Clone method that copies every property into a
 * new instance. Normalize repairs a configuration whose sections or text fields are null, as a
 * JSON deserializer can leave them when the input holds explicit nulls. Clone dereferences every
 * section, so a configuration of unknown origin should go through Normalize before it is cloned.
 * Fuel and FuelAssist share one class but start from different factory defaults.
 */
using System.Text.Json;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Sollania
{
    public class Configuration
    {
        public static Configuration Normalize(Configuration? configuration)
        {
            // A null argument yields a fresh all-default instance; otherwise the caller's object
            // is repaired in place and that same reference is returned, so every holder of it sees
            // the filled sections.
            configuration ??= new();
            configuration.Atmosphere ??= new();
            configuration.Boiler ??= new();
            configuration.Burner ??= new();
            configuration.PidControl ??= new();
            // The two fuel sections need their own factories: filling FuelAssist with new() would
            // give it the base fuel settings instead of the assist ones.
            configuration.Fuel ??= FuelConfig.CreateBaseDefaults();
            configuration.FuelAssist ??= FuelConfig.CreateAssistDefaults();
            configuration.WaterFeed ??= new();
            configuration.Dome ??= new();
            configuration.Tds ??= new();
            configuration.ActivitySim ??= new();
            configuration.General ??= new();
            configuration.Information ??= new();
            // These strings are non-nullable only by annotation, so deserialized data can still
            // carry null here; empty strings replace it.
            configuration.Information.CustomerName ??= string.Empty;
            configuration.Information.BoilerId ??= string.Empty;
            // default(DateTime) is DateTime.MinValue, which only appears when a value was assigned
            // or deserialized, since the property initializer already sets today's date.
            if (configuration.Information.CreationDate == default)
            {
                configuration.Information.CreationDate = DateTime.Today;
            }

            return configuration;
        }

        /// <summary>
        /// The copy is deep because each section is rebuilt by its own Clone and all section
        /// members are numbers, enums, bools, DateTime or immutable strings; a null section throws
        /// NullReferenceException here.
        /// </summary>
        public Configuration Clone()
        {
            return new Configuration
            {
                Atmosphere = Atmosphere.Clone(),
                Boiler = Boiler.Clone(),
                Burner = Burner.Clone(),
                PidControl = PidControl.Clone(),
                Fuel = Fuel.Clone(),
                FuelAssist = FuelAssist.Clone(),
                WaterFeed = WaterFeed.Clone(),
                Dome = Dome.Clone(),
                Tds = Tds.Clone(),
                ActivitySim = ActivitySim.Clone(),
                General = General.Clone(),
                Information = Information.Clone()
            };
        }


        /// <summary>
        /// These initializers give the same defaults Normalize fills in, so a configuration built
        /// with new() needs no normalizing.
        /// </summary>
        public AtmosConfig Atmosphere { get; set; } = new();
        public BoilerConfig Boiler { get; set; } = new();
        public BurnerConfig Burner { get; set; } = new();
        public PidConfig PidControl { get; set; } = new();
        public FuelConfig Fuel { get; set; } = FuelConfig.CreateBaseDefaults();
        public FuelConfig FuelAssist { get; set; } = FuelConfig.CreateAssistDefaults();
        public WaterFeedConfig WaterFeed { get; set; } = new();
        public DomeConfig Dome { get; set; } = new();
        public TdsConfig Tds { get; set; } = new();
        public ActivitySimConfig ActivitySim { get; set; } = new();
        public GeneralConfig General { get; set; } = new();
        public InformationConfig Information { get; set; } = new();

        /// <summary>
        /// Like every section class below, Clone lists each property by hand, so a property added
        /// later must also be added to Clone or copies silently revert it to its default.
        /// </summary>
        public class AtmosConfig
        {
            public AtmosConfig Clone()
            {
                return new AtmosConfig
                {
                    Pressure = Pressure,
                    Temperature = Temperature
                };
            }

            public double Pressure { get; set; } = 1.0;
            public double Temperature { get; set; } = 25.0;
        }
        /// <summary>
        /// Clone copies all six boiler limits; nothing checks that they are positive.
        /// </summary>
        public class BoilerConfig
        {
            public BoilerConfig Clone()
            {
                return new BoilerConfig
                {
                    ReservoirVolume = ReservoirVolume,
                    WaterMass = WaterMass,
                    MaxPressure = MaxPressure,
                    MaxSteamFlow = MaxSteamFlow,
                    MaxWaterFeed = MaxWaterFeed,
                    MaxWaterPurge = MaxWaterPurge
                };
            }

            public double ReservoirVolume { get; set; } = 3.0;
            public double WaterMass { get; set; } = 2400;
            public double MaxPressure { get; set; } = 23;
            public double MaxSteamFlow { get; set; } = 14;
            public double MaxWaterFeed { get; set; } = 16;
            public double MaxWaterPurge { get; set; } = 4;
        }
        /// <summary>
        /// Clone copies all eleven burner properties, including the CoFiringEnabled flag.
        /// </summary>
        public class BurnerConfig
        {
            public BurnerConfig Clone()
            {
                return new BurnerConfig
                {
                    LambdaAtZero = LambdaAtZero,
                    LambdaAtFull = LambdaAtFull,
                    LambdaAtFull_biomass_base = LambdaAtFull_biomass_base,
                    LambdaAtFull_biomass_gain = LambdaAtFull_biomass_gain,
                    CoFiringEnabled = CoFiringEnabled,
                    TauActBase = TauActBase,
                    TauActBase2 = TauActBase2,
                    SlewPerSecBase = SlewPerSecBase,
                    TauActAssist = TauActAssist,
                    TauActAssist2 = TauActAssist2,
                    SlewPerSecAssist = SlewPerSecAssist
                };
            }

            public double LambdaAtZero { get; set; } = 1.30;
            public double LambdaAtFull { get; set; } = 1.15;
            public double LambdaAtFull_biomass_base { get; set; } = 1.1;
            public double LambdaAtFull_biomass_gain { get; set; } = 0.8;

            /// <summary>
            /// Off by default.
            /// </summary>
            public bool CoFiringEnabled { get; set; } = false;

            /// <summary>
            /// The base and assist groups below have identical defaults but are set and copied
            /// independently.
            /// </summary>
            public double TauActBase { get; set; } = 0.15;
            public double TauActBase2 { get; set; } = 0.25;
            public double SlewPerSecBase { get; set; } = 2.00;

            public double TauActAssist { get; set; } = 0.15;
            public double TauActAssist2 { get; set; } = 0.25;
            public double SlewPerSecAssist { get; set; } = 2.00;

        }
        /// <summary>
        /// Two independent gain sets, one prefixed Water and one Pressure, each with Kp, Ki, Kd and
        /// Kb.
        /// </summary>
        public class PidConfig
        {
            public PidConfig Clone()
            {
                return new PidConfig
                {
                    WaterKp = WaterKp,
                    WaterKi = WaterKi,
                    WaterKd = WaterKd,
                    WaterKb = WaterKb,
                    PressureKp = PressureKp,
                    PressureKi = PressureKi,
                    PressureKd = PressureKd,
                    PressureKb = PressureKb
                };
            }

            public double WaterKp { get; set; } = 90;
            public double WaterKi { get; set; } = 30;
            public double WaterKd { get; set; } = 10.0;
            public double WaterKb { get; set; } = 0.33;
            public double PressureKp { get; set; } = 0.08;
            public double PressureKi { get; set; } = 0.001;
            /// <summary>
            /// Defaults to zero.
            /// </summary>
            public double PressureKd { get; set; } = 0.0;
            public double PressureKb { get; set; } = 0.3;
        }

        /// <summary>
        /// Used for both the base fuel and the assist fuel; the two static factories decide which
        /// defaults an instance starts with.
        /// </summary>
        public class FuelConfig
        {
            /// <summary>
            /// The base defaults are simply the property initializers below.
            /// </summary>
            public static FuelConfig CreateBaseDefaults() => new();

            /// <summary>
            /// Starts from the base defaults but overrides all four properties, so none of the base
            /// values survive in the result.
            /// </summary>
            public static FuelConfig CreateAssistDefaults()
            {
                var config = CreateBaseDefaults();
                config.FuelFlowUnit = FuelFlowUnit.m3h;
                config.Density = 0.8;
                config.Kind = FuelKind.NaturalGas;
                config.Moisture_wb = 0.0;
                return config;
            }

            public FuelFlowUnit FuelFlowUnit { get; set; } = FuelFlowUnit.th;
            public double Density { get; set; } = 150;
            public FuelKind Kind { get; set; } = FuelKind.Bagasse;
            public double Moisture_wb { get; set; } = 0.5;
            /// <summary>
            /// Copies all four properties into a new instance.
            /// </summary>
            public FuelConfig Clone()
            {
                return new FuelConfig
                {
                    FuelFlowUnit = this.FuelFlowUnit,
                    Density = this.Density,
                    Kind = this.Kind,
                    Moisture_wb = this.Moisture_wb
                };
            }
        }

        /// <summary>
        /// Clone copies both properties.
        /// </summary>
        public class WaterFeedConfig
        {
            public WaterFeedConfig Clone()
            {
                return new WaterFeedConfig
                {
                    TauAct = TauAct,
                    TauAct2 = TauAct2
                };
            }

            public double TauAct { get; set; } = 0.1;
            public double TauAct2 { get; set; } = 0.2;
        }

        /// <summary>
        /// Clone copies all ten dome properties.
        /// </summary>
        public class DomeConfig
        {
            public DomeConfig Clone()
            {
                return new DomeConfig
                {
                    Volume = Volume,
                    Area = Area,
                    InventoryFrac = InventoryFrac,
                    FlashImpactFrac = FlashImpactFrac,
                    FeedImpactFrac = FeedImpactFrac,
                    FalseMax = FalseMax,
                    TauFalse = TauFalse,
                    ZetaFlash = ZetaFlash,
                    ZetaFeed = ZetaFeed,
                    DTrefFeed = DTrefFeed
                };
            }
            public double Volume { get; set; } = 1.00;
            public double Area { get; set; } = 1.0;
            public double InventoryFrac { get; set; } = 0.20;
            public double FlashImpactFrac { get; set; } = 1.00;
            public double FeedImpactFrac { get; set; } = 1.00;

            public double FalseMax { get; set; } = 0.15;
            public double TauFalse { get; set; } = 10.0;
            public double ZetaFlash { get; set; } = 0.35;
            public double ZetaFeed { get; set; } = 0.08;
            public double DTrefFeed { get; set; } = 40.0;

        }
        /// <summary>
        /// Pid and Intermittent are separate flags with no check between them; by default Pid is on
        /// and Intermittent off.
        /// </summary>
        public class TdsConfig
        {
            public TdsConfig Clone()
            {
                return new TdsConfig
                {
                    Pid = Pid,
                    Intermittent = Intermittent,
                    IntermBdownTime = IntermBdownTime,
                    Setpoint = Setpoint,
                    Band = Band,
                    Kp = Kp,
                    Ki = Ki,
                    ValveTau = ValveTau,
                    ValveSlew = ValveSlew
                };
            }

            public bool Pid { get; set; } = true;
            public bool Intermittent { get; set; } = false;
            public double IntermBdownTime { get; set; } = 3.0;

            public double Setpoint { get; set; } = 1500;
            public double Band { get; set; } = 100;
            /// <summary>
            /// The product is evaluated once at construction, giving a default of 0.02.
            /// </summary>
            public double Kp { get; set; } = 0.00020 * 100;
            public double Ki { get; set; } = 0.00005;

            public double ValveTau { get; set; } = 0.30;
            public double ValveSlew { get; set; } = 5.0;
        }

        /// <summary>
        /// Each quantity has a Val range and a Seg range given as Min/Max pairs; nothing enforces
        /// Min not exceeding Max.
        /// </summary>
        public class ActivitySimConfig
        {
            public ActivitySimConfig Clone()
            {
                return new ActivitySimConfig
                {
                    ConsumptionMinVal = ConsumptionMinVal,
                    ConsumptionMaxVal = ConsumptionMaxVal,
                    ConsumptionMinSeg = ConsumptionMinSeg,
                    ConsumptionMaxSeg = ConsumptionMaxSeg,
                    MoistureMinVal = MoistureMinVal,
                    MoistureMaxVal = MoistureMaxVal,
                    MoistureMinSeg = MoistureMinSeg,
                    MoistureMaxSeg = MoistureMaxSeg
                };
            }

            public double ConsumptionMinVal { get; set; } = 65;
            public double ConsumptionMaxVal { get; set; } = 85;
            public double ConsumptionMinSeg { get; set; } = 4;
            public double ConsumptionMaxSeg { get; set; } = 10;

            /// <summary>
            /// The moisture range is symmetric around zero, so negative values are allowed.
            /// </summary>
            public double MoistureMinVal { get; set; } = -90;
            public double MoistureMaxVal { get; set; } = 90;
            public double MoistureMinSeg { get; set; } = 8;
            public double MoistureMaxSeg { get; set; } = 12;
        }

        /// <summary>
        /// Clone copies all fifteen properties.
        /// </summary>
        public class GeneralConfig
        {
            public GeneralConfig Clone()
            {
                return new GeneralConfig
                {
                    TargetGlobalQuality = TargetGlobalQuality,
                    LiquidWaterLevelCenter = LiquidWaterLevelCenter,
                    LiquidWaterLevelSpan = LiquidWaterLevelSpan,
                    PressureAlarmMax = PressureAlarmMax,
                    PressureAlarmMin = PressureAlarmMin,
                    WaterLevelAlarmMax = WaterLevelAlarmMax,
                    WaterLevelAlarmMin = WaterLevelAlarmMin,
                    PressGauDisplayMin = PressGauDisplayMin,
                    PressGauDisplayMax = PressGauDisplayMax,
                    PressGauMajorTicks = PressGauMajorTicks,
                    PressGauMinorTicks = PressGauMinorTicks,
                    PressGauGreenStart = PressGauGreenStart,
                    PressGauGreenEnd = PressGauGreenEnd,
                    PressGauRedStart = PressGauRedStart,
                    PressGauRedEnd = PressGauRedEnd
                };
            }

            public double TargetGlobalQuality { get; set; } = 0.002;
            public double LiquidWaterLevelCenter { get; set; } = 0.5;
            public double LiquidWaterLevelSpan { get; set; } = 0.1;
            /// <summary>
            /// The default alarm limits 18 and 22 match the default green band of the pressure
            /// gauge set further down.
            /// </summary>
            public double PressureAlarmMax { get; set; } = 22;
            public double PressureAlarmMin { get; set; } = 18;
            public double WaterLevelAlarmMax { get; set; } = 550;
            public double WaterLevelAlarmMin { get; set; } = 450;
            public double PressGauDisplayMin { get; set; } = 0;
            public double PressGauDisplayMax { get; set; } = 26;
            /// <summary>
            /// The tick counts are the only integers in this section.
            /// </summary>
            public int PressGauMajorTicks { get; set; } = 14;
            public int PressGauMinorTicks { get; set; } = 3;
            public double PressGauGreenStart { get; set; } = 18;
            public double PressGauGreenEnd { get; set; } = 22;
            /// <summary>
            /// The default red band ends at the default display maximum of 26.
            /// </summary>
            public double PressGauRedStart { get; set; } = 24;
            public double PressGauRedEnd { get; set; } = 26;
        }



        /// <summary>
        /// Clone copies the two strings by reference, which is safe because strings are immutable.
        /// </summary>
        public class InformationConfig
        {
            public InformationConfig Clone()
            {
                return new InformationConfig
                {
                    CustomerName = CustomerName,
                    BoilerId = BoilerId,
                    CreationDate = CreationDate
                };
            }

            public string CustomerName { get; set; } = string.Empty;
            public string BoilerId { get; set; } = string.Empty;
            /// <summary>
            /// Evaluated per instance, so each new InformationConfig takes the local date on which
            /// it is created.
            /// </summary>
            public DateTime CreationDate { get; set; } = DateTime.Today;
        }


    }
}
