using Sollania.Contracts;

namespace Sollania;

public class OperationalPlantState
{
    // ---- Control signals / current operating point ----
    public double SteamFlow;          // [kg/s] current steam demand target
    public double SafetyFlow = 0;     // [kg/s] diagnostic/safety steam vent
    public double FuelPowerBase = 0;  // [kW] current burner power setpoint (kW)
    public double FuelPowerAssist = 0; // [kW] secondary assist burner power [kW]
    public double mdotAirExtKgS;       // [kg/s] primary air mass flow (base)
    public double mdotAirExtBaseKgS;   // [kg/s] base/primary air mass flow
    public double mdotAirExtAssistKgS; // [kg/s] assist/secondary air mass flow

    public double CurTemperature = 0;     // [°C] drum/shell temperature
    public double CurPressure = 0;     // [Bar] drum/shell pressure
    public double CurTotalMass;       // [kg] total saturated water mass (liquid + vapor)
    public double CurLiquidMass;      // [kg] liquid water mass only (Vf * CurTotalMass)
    /// <summary>
    /// Kept between 0 and 1 by the comment's definition. A value outside that range would make
    /// CurLiquidMass inconsistent with CurTotalMass.
    /// </summary>
    public double CurGlobalQuality = 0; // [-] mean steam quality x_drum, 0..1 (0 = empty, 1 = saturated vapor)
    /// <summary>
    /// Nullable, unlike CurGlobalQuality. Code reading it must handle the case where no outlet
    /// quality applies.
    /// </summary>
    public double? CurOutletQuality;  // [-] outlet quality (null if N/A, e.g., outlet not two-phase mix)
    public double CurProdRate = 0;      // CurProdRate [kg/s]      : steam produced this step (= evaporation m_dot_evap, kg/s)

    /// <summary>
    /// Example: CurProdRate 2.0 kg/s and CurSteamDeliverable 1.5 kg/s give SteamAccumRate 0.5 kg/s
    /// stored in the drum. A negative value means the drum inventory is being drawn down.
    /// </summary>
    public double SteamAccumRate = 0;                               // SteamAccumRate [kg/s]  : rate of steam storage accumulation == CurProdRate - CurSteamDeliverable = CurSteamRecond - delivered
    public double CurSteamRecond = 0;     // [kg/s] condensate in process
    public double CurSteamDeliverable = 0;// [kg/s] supplied + recovery this step
    public double CurSteamDelivered = 0;  // [kg/s] energy-limited actual delivered (utility + recovery)
    public double CurCarryover = 0;                                 // CurCarryover [kg/s]    : carry-over entering drum this step
    /// <summary>
    /// Example: demand 3.0 kg/s with deliverable capacity 2.4 kg/s gives delivered 2.4 and
    /// shortfall 0.6 kg/s.
    /// </summary>
    public double CurSteamShortfall = 0;                            // CurSteamShortfall [kg/s]  : demand the plant cannot actually deliver (0 = no equipment limit hit)

    // Energy ledger balance [kW] over dt (new model: capacity baseline in CurProdRate).
    // Boundary = plant envelope: fuel/MPC chemical in; utility steam, recovery. Everything else cancels.
    // Equipment limits: if fuel exceeds available energy, the burner is throttled to match the
    // Q_to_water ceiling (PID target pulled down + WARNING). If demand exceeds deliverable
    // capacity, delivered = deliverable and shortfall recorded.
    // latent_in_drum = (CurProdRate - CurSteamDeliverable) * h_evap
    public double Q_to_water_total;   // Q_to_water_total = Q_chem                                      : total energy to water
    public double Q_chem;             // Qchem = FuelPower                                              : chemicalenergy (MPC already actuate)
    public double Q_chemFloor;        // Q_chemFloor = 0 * (drum saturating)                            : MPC floor in saturating zone
    public double Q_comb;             // Q_comb = EtaComb * FuelPower                                   : combustion heat w/ efficiency loss
    public double Q_flame_inj;        // Q_flame_inj = minorLossEnthalpyFlow_Air() * EtaComb * FuelPower: flame-to-inj advective heat
    public double Q_gas_to_wall;      // Q_gas_to_wall = cpGas * dmgas_to_wall() * (TCombChamber-WallTemp) loss to wall (CHTC diag)
    public double Q_gas_to_stack;     // Q_gas_to_stack = cpGas * dmgas_to_stack() * (StackTemp-T_water)   loss to stack (CHTC diag)
    public double Q_wall_to_amb;       // [kW] radiation/convection from chamber wall to ambient
    public double Q_stack_to_amb;      // [kW] same for stack
    public double Q_shell_to_amb;       // [kW] same for shell
    public double Q_blowdown_to_amb;    // [kW] same for blowdown piping
    public double Q_util_steam;       // [kW] latent heat delivered to utilities group 1 (steam header)
    public double Q_util_recovery;       // [kW] latent heat recovered into dearator
    public double Q_env_total;        // [kW] total envelope energy
    public double Q_storage_gas;        // Q_storage_gas = cpGas * massi_gas * Vtot * dTGas                           Combustion gas thermal storage rate
    public double Q_storage_wall;       // Q_storage_wall = rho_wall * Cp_wall * Lw * Dinw * (dTWall) * deltax        Wall (brick) thermal storage rate
    public double Q_storage_shell;       // Q_storage_shell = rho_shell * Cp_shell * Lshell * (dDomeShellTemp) * pi * Dinshell * delshell     Shell thermal storage rate (only used in while testing water's stationary state)
    public double Q_storage_latent;        // Q_latent_storage = -(dmteva - d.dmdt) * Hev                                // Latent heat storage (delta y)
    public double Q_storage_stack;        // Q_storage_stack = Qexchange - dmdt * Hls + dmdt_evap * Hev                  Stack thermal storage rate
    /// <summary>
    /// Holds the previous step's shell temperature. It must survive a restore, because the next
    /// shell storage rate is computed from its difference.
    /// </summary>
    public double DomeShellTempC;        // T_dome_shell = temperature of saturation at d.CurPressure    Shell temperature before this delta time (for next step's thermal storage rate calc)
    public double Q_steam_to_shell;       // Q_steam_to_shell = pi * Dinshell * 1 * 50 * (T_stack - T_shell)             Heat transfer from steam to shell (for thermal storage rate calc in next step)
    /// <summary>
    /// Carried into the next step to update the feedwater temperature, which is why it is part of
    /// the snapshot and not only a diagnostic.
    /// </summary>
    public double Q_stack_to_feed;        // Q_stack_to_feed = cpWater * d.WaterFeedFlow * (T_Water_new - T_Water_old)   Heat transfer from stack to feedwater (for T_water_new in next step)

    /// <summary>
    /// Each actuator keeps a lag-1 value next to its current opening. Both are saved so the
    /// first-order lag continues smoothly after a restore instead of jumping.
    /// </summary>
    public double CombValvOpenBaseLag1;      // Valve opening lag-1 for base burner [-]
    public double CombValvOpenBase;          // Valve opening instantly corrected actual opening for Base burner [-]
    public double CombValvOpenAssistLag1;    // Valve opening lag-1 for assist burner [-]
    public double CombValvOpenAssist;        // Valve opening instantly corrected actual opening for Assist burner [-]
    public double WaterFeedValveLag1;        // lagged water feed valve opening lag-1 [-]
    public double WaterFeedValveOpen;        // instantly corrected actual water feed valve opening [-]
    public double WaterFeedEff;              // actual water feed Effective coefficient [kg/s] 
    public double EtaComb = 0;            // computed in dstate()
    public double TCombChamber = 0;        // computed in dstate()
    public double WallTemp = 0; // computed in dstate()
    public double StackTemp = 0;    // computed in dstate()
    public double LastO2Dry_volPct;   // [%]
    public double LastCO2Dry_volPct;  // [%]

    public double EtaSteamOnly;       // ℒ1 useful steam (utility + recovery); excludes stack flow
    public double EtaRecovery;        // ℒ2 = (h_drum + h_recov - h_feed) / Q_chem  (recovery included)
    public double BoilerEff_LHVPct;   // [-] gross LHV efficiency, utility steam [%]
    public double BoilerEff_LHV_BdPct;// [-] gross LHV efficiency with blowdown loss [%]
    public double WaterFeedTemp;      // feedwater temp after margin [°C]
    public double Econ_deltaEta;      // Δℒ = Q_stack_to_feed / Q_chem (percentage points)
    public double Q_gas_to_super;     // [kW] flue-gas -> superheater
    public double SH_ToutC;           // superheater outlet temp [°C]
    public double SH_xout;            // superheater outlet quality [-]
    public double Q_util_total;       // [kW] steam delivered to the utility

    /// <summary>
    /// Boolean status, captured and restored like the numeric fields. Its value comes from the step
    /// that last wrote it.
    /// </summary>
    public bool SafetyValveOpen;      // [-] current safety valve status
    public double HeaderBackPressure; // [Pa] utility back-pressure from non-return choke
    public double HeaderLineDeltaP;   // [Pa] CurPressure - HeaderBackPressure
    public double HeaderMIn;          // [kg/s] flow INTO the header from the boiler
    public double HeaderMOut;         // [kg/s] flow OUT of the header to the utility (downstream demand)

    // --- TDS / blowdown model ---
    public double TdsPpm;                  // current drum TDS u(k) [ppm], clamped [0, CstMax]
    public double TdsCond_uS_cm;           // cond. equivalent u(k) [µS/cm] (0 when Cstepping auto-scaled)
    /// <summary>
    /// Effective after delay: the value from the previous step is what acts now. Losing it on
    /// restore would shift the blowdown response by one step.
    /// </summary>
    public double TdsQblowEff_kg_s;        // actual discharge Qblow(k-1) [kg/s], effective after delay
    public double TdsQblowSS_kg_s;         // steady-state mass balance Qblow_ss [kg/s] (pure math, no memory)
    public double TdsQa_kg_s;              // anti-circulation blowdown Qa [kg/s]
    public double TdsSetpointPpm;          // TDS Setpoint
    public double TdsCarryoverLiq_kg_s;    // TDS carry over [kg/s]
    public bool TdsHighAlarm;              // alarm: u > TDS Alarm High Setpoint [ppm]
    public bool TdsLowAlarm;               // alarm: u < TDS Alarm Low Setpoint [ppm]
    /// <summary>
    /// Simulation time. It is restored with the rest, so a restored run continues from the captured
    /// time, not from the current time.
    /// </summary>
    public double RunTime;
    /// <summary>
    /// The actual target seen by the pressure PID, as opposed to PidPTargetCmd, which is the
    /// requested ramp value. Both are saved so a ramp in progress resumes from the same point.
    /// </summary>
    public double PidPTarget; // [Bar] runtime-adjustable target pressure driving the level-1 PID pressure controller
    public double PidPTargetCmd; // [Bar] ramp-requested command before actuation/blowdown dynamics
    /// <summary>
    /// Bias terms are added on top of the PID outputs and kept outside the PID objects, so they
    /// must be saved separately.
    /// </summary>
    public double PidWBias = 0;                     // added water PID output
    public double PidPBias = 0;                     // added pressure PID output
    /// <summary>
    /// Previous-step TDS value kept for rate or difference calculations in the next step. It must
    /// be restored together with TdsPpm.
    /// </summary>
    public double TdsPrevPpm;

    /// <summary>
    /// Owned submodels. Their state is part of every snapshot, so no other object should replace
    /// them.
    /// </summary>
    public readonly WaterFeedClass wFeedModel = new();
    public readonly DomeClass domeModel = new();
    public readonly TdsBlowdownClass tds = new();
    /// <summary>
    /// Simulation-local configuration instance. Only its Tds.Pid value is saved and restored with
    /// the step state.
    /// </summary>
    public readonly Configuration confForSim = new Configuration();

    /// <summary>
    /// Derivative on measurement means a step in the setpoint does not produce a derivative spike;
    /// only a change in the measured value does. TauDeriv filters that derivative term.
    /// </summary>
    public readonly PidClass waterPid = new PidClass
    {
        DerivativeOnMeasurement = true,
        TauDeriv = 0.1,
        AntiWindup = AntiWindupMode.BackCalculation,
        Kb = 0.5
    };

    /// <summary>
    /// Same tuning as waterPid but a separate instance, so the two loops keep independent
    /// integrator and derivative memory.
    /// </summary>
    public readonly PidClass pressurePid = new PidClass
    {
        DerivativeOnMeasurement = true,
        TauDeriv = 0.1,
        AntiWindup = AntiWindupMode.BackCalculation,
        Kb = 0.5
    };

    /// <summary>
    /// Copies every scalar field by value and asks each owned submodel and both PIDs for its own
    /// snapshot. The result therefore shares no mutable object with this instance, as long as the
    /// submodel snapshots themselves are immutable. Keep the member list in step with
    /// RestoreStepState, or a round trip will silently drop a value.
    /// </summary>
    internal StepState CaptureStepState() => new()
    {
        SteamFlow = SteamFlow,
        SafetyFlow = SafetyFlow,
        FuelPowerBase = FuelPowerBase,
        FuelPowerAssist = FuelPowerAssist,
        mdotAirExtKgS = mdotAirExtKgS,
        mdotAirExtBaseKgS = mdotAirExtBaseKgS,
        mdotAirExtAssistKgS = mdotAirExtAssistKgS,
        CurTemperature = CurTemperature,
        CurPressure = CurPressure,
        CurTotalMass = CurTotalMass,
        CurLiquidMass = CurLiquidMass,
        CurGlobalQuality = CurGlobalQuality,
        CurOutletQuality = CurOutletQuality,
        CurProdRate = CurProdRate,
        SteamAccumRate = SteamAccumRate,
        CurSteamRecond = CurSteamRecond,
        CurSteamDeliverable = CurSteamDeliverable,
        CurSteamDelivered = CurSteamDelivered,
        CurCarryover = CurCarryover,
        CurSteamShortfall = CurSteamShortfall,
        Q_to_water_total = Q_to_water_total,
        Q_chem = Q_chem,
        Q_chemFloor = Q_chemFloor,
        Q_comb = Q_comb,
        Q_flame_inj = Q_flame_inj,
        Q_gas_to_wall = Q_gas_to_wall,
        Q_gas_to_stack = Q_gas_to_stack,
        Q_wall_to_amb = Q_wall_to_amb,
        Q_stack_to_amb = Q_stack_to_amb,
        Q_shell_to_amb = Q_shell_to_amb,
        Q_blowdown_to_amb = Q_blowdown_to_amb,
        Q_util_steam = Q_util_steam,
        Q_util_recovery = Q_util_recovery,
        Q_env_total = Q_env_total,
        Q_storage_gas = Q_storage_gas,
        Q_storage_wall = Q_storage_wall,
        Q_storage_shell = Q_storage_shell,
        Q_storage_latent = Q_storage_latent,
        Q_storage_stack = Q_storage_stack,
        DomeShellTempC = DomeShellTempC,
        Q_steam_to_shell = Q_steam_to_shell,
        Q_stack_to_feed = Q_stack_to_feed,
        CombValvOpenBaseLag1 = CombValvOpenBaseLag1,
        CombValvOpenBase = CombValvOpenBase,
        CombValvOpenAssistLag1 = CombValvOpenAssistLag1,
        CombValvOpenAssist = CombValvOpenAssist,
        WaterFeedValveLag1 = WaterFeedValveLag1,
        WaterFeedValveOpen = WaterFeedValveOpen,
        WaterFeedEff = WaterFeedEff,
        EtaComb = EtaComb,
        TCombChamber = TCombChamber,
        WallTemp = WallTemp,
        StackTemp = StackTemp,
        LastO2Dry_volPct = LastO2Dry_volPct,
        LastCO2Dry_volPct = LastCO2Dry_volPct,
        EtaSteamOnly = EtaSteamOnly,
        EtaRecovery = EtaRecovery,
        BoilerEff_LHVPct = BoilerEff_LHVPct,
        BoilerEff_LHV_BdPct = BoilerEff_LHV_BdPct,
        WaterFeedTemp = WaterFeedTemp,
        Econ_deltaEta = Econ_deltaEta,
        Q_gas_to_super = Q_gas_to_super,
        SH_ToutC = SH_ToutC,
        SH_xout = SH_xout,
        Q_util_total = Q_util_total,
        SafetyValveOpen = SafetyValveOpen,
        HeaderBackPressure = HeaderBackPressure,
        HeaderLineDeltaP = HeaderLineDeltaP,
        HeaderMIn = HeaderMIn,
        HeaderMOut = HeaderMOut,
        TdsPpm = TdsPpm,
        TdsCond_uS_cm = TdsCond_uS_cm,
        TdsQblowEff_kg_s = TdsQblowEff_kg_s,
        TdsQblowSS_kg_s = TdsQblowSS_kg_s,
        TdsQa_kg_s = TdsQa_kg_s,
        TdsSetpointPpm = TdsSetpointPpm,
        TdsCarryoverLiq_kg_s = TdsCarryoverLiq_kg_s,
        TdsHighAlarm = TdsHighAlarm,
        TdsLowAlarm = TdsLowAlarm,
        RunTime = RunTime,
        PidPTarget = PidPTarget,
        PidPTargetCmd = PidPTargetCmd,
        PidWBias = PidWBias,
        PidPBias = PidPBias,
        TdsPrevPpm = TdsPrevPpm,
        Water = wFeedModel.CaptureStepState(),
        Dome = domeModel.CaptureStepState(),
        WaterPid = waterPid.CaptureStepState(),
        PressurePid = pressurePid.CaptureStepState(),
        Tds = tds.CaptureStepState(),
        TdsPid = confForSim.Tds.Pid
    };

    /// <summary>
    /// Mirror of CaptureStepState: each field read here must have been written there. Restoring a
    /// snapshot and stepping again should reproduce the same trajectory, so any field left out
    /// keeps its live value and the replay diverges.
    /// </summary>
    internal void RestoreStepState(StepState state)
    {
        // Plain fields first. None of these assignments reads another field, so their order among
        // themselves does not matter.
        SteamFlow = state.SteamFlow;
        SafetyFlow = state.SafetyFlow;
        FuelPowerBase = state.FuelPowerBase;
        FuelPowerAssist = state.FuelPowerAssist;
        mdotAirExtKgS = state.mdotAirExtKgS;
        mdotAirExtBaseKgS = state.mdotAirExtBaseKgS;
        mdotAirExtAssistKgS = state.mdotAirExtAssistKgS;
        CurTemperature = state.CurTemperature;
        CurPressure = state.CurPressure;
        CurTotalMass = state.CurTotalMass;
        CurLiquidMass = state.CurLiquidMass;
        CurGlobalQuality = state.CurGlobalQuality;
        CurOutletQuality = state.CurOutletQuality;
        CurProdRate = state.CurProdRate;
        SteamAccumRate = state.SteamAccumRate;
        CurSteamRecond = state.CurSteamRecond;
        CurSteamDeliverable = state.CurSteamDeliverable;
        CurSteamDelivered = state.CurSteamDelivered;
        CurCarryover = state.CurCarryover;
        CurSteamShortfall = state.CurSteamShortfall;
        Q_to_water_total = state.Q_to_water_total;
        Q_chem = state.Q_chem;
        Q_chemFloor = state.Q_chemFloor;
        Q_comb = state.Q_comb;
        Q_flame_inj = state.Q_flame_inj;
        Q_gas_to_wall = state.Q_gas_to_wall;
        Q_gas_to_stack = state.Q_gas_to_stack;
        Q_wall_to_amb = state.Q_wall_to_amb;
        Q_stack_to_amb = state.Q_stack_to_amb;
        Q_shell_to_amb = state.Q_shell_to_amb;
        Q_blowdown_to_amb = state.Q_blowdown_to_amb;
        Q_util_steam = state.Q_util_steam;
        Q_util_recovery = state.Q_util_recovery;
        Q_env_total = state.Q_env_total;
        Q_storage_gas = state.Q_storage_gas;
        Q_storage_wall = state.Q_storage_wall;
        Q_storage_shell = state.Q_storage_shell;
        Q_storage_latent = state.Q_storage_latent;
        Q_storage_stack = state.Q_storage_stack;
        DomeShellTempC = state.DomeShellTempC;
        Q_steam_to_shell = state.Q_steam_to_shell;
        Q_stack_to_feed = state.Q_stack_to_feed;
        CombValvOpenBaseLag1 = state.CombValvOpenBaseLag1;
        CombValvOpenBase = state.CombValvOpenBase;
        CombValvOpenAssistLag1 = state.CombValvOpenAssistLag1;
        CombValvOpenAssist = state.CombValvOpenAssist;
        WaterFeedValveLag1 = state.WaterFeedValveLag1;
        WaterFeedValveOpen = state.WaterFeedValveOpen;
        WaterFeedEff = state.WaterFeedEff;
        EtaComb = state.EtaComb;
        TCombChamber = state.TCombChamber;
        WallTemp = state.WallTemp;
        StackTemp = state.StackTemp;
        LastO2Dry_volPct = state.LastO2Dry_volPct;
        LastCO2Dry_volPct = state.LastCO2Dry_volPct;
        EtaSteamOnly = state.EtaSteamOnly;
        EtaRecovery = state.EtaRecovery;
        BoilerEff_LHVPct = state.BoilerEff_LHVPct;
        BoilerEff_LHV_BdPct = state.BoilerEff_LHV_BdPct;
        WaterFeedTemp = state.WaterFeedTemp;
        Econ_deltaEta = state.Econ_deltaEta;
        Q_gas_to_super = state.Q_gas_to_super;
        SH_ToutC = state.SH_ToutC;
        SH_xout = state.SH_xout;
        Q_util_total = state.Q_util_total;
        SafetyValveOpen = state.SafetyValveOpen;
        HeaderBackPressure = state.HeaderBackPressure;
        HeaderLineDeltaP = state.HeaderLineDeltaP;
        HeaderMIn = state.HeaderMIn;
        HeaderMOut = state.HeaderMOut;
        TdsPpm = state.TdsPpm;
        TdsCond_uS_cm = state.TdsCond_uS_cm;
        TdsQblowEff_kg_s = state.TdsQblowEff_kg_s;
        TdsQblowSS_kg_s = state.TdsQblowSS_kg_s;
        TdsQa_kg_s = state.TdsQa_kg_s;
        TdsSetpointPpm = state.TdsSetpointPpm;
        TdsCarryoverLiq_kg_s = state.TdsCarryoverLiq_kg_s;
        TdsHighAlarm = state.TdsHighAlarm;
        TdsLowAlarm = state.TdsLowAlarm;
        RunTime = state.RunTime;
        PidPTarget = state.PidPTarget;
        PidPTargetCmd = state.PidPTargetCmd;
        PidWBias = state.PidWBias;
        PidPBias = state.PidPBias;
        TdsPrevPpm = state.TdsPrevPpm;
        // The submodels and PIDs are `readonly` references created once with this object, so they
        // are restored in place instead of being replaced. Anything else holding these instances
        // sees the restored state.
        wFeedModel.RestoreStepState(state.Water);
        domeModel.RestoreStepState(state.Dome);
        // Restoring the PID snapshots brings back the controller memory captured with them.
        // Skipping this would let a restored plant run on the controller history of a later step.
        waterPid.RestoreStepState(state.WaterPid);
        pressurePid.RestoreStepState(state.PressurePid);
        tds.RestoreStepState(state.Tds);
        // The TDS PID flag lives in the configuration, not in the tds submodel, so it is captured
        // and restored separately. A restore therefore also changes confForSim.
        confForSim.Tds.Pid = state.TdsPid;
    }

    /// <summary>
    /// Builds a diagnostic view from the current live values, separate from the internal StepState
    /// used for restore.
    /// </summary>
    public OperationalDiagnosticSnapshot CaptureDiagnostics() => OperationalDiagnosticSnapshot.Capture(this);

    /// <summary>
    /// Immutable copy of one step's state. Every member is `required`, so a field added here must
    /// also be set in CaptureStepState or the build fails. That check only covers capture:
    /// RestoreStepState has to be extended by hand.
    /// </summary>
    internal sealed record StepState
    {
        public required double SteamFlow { get; init; }
        public required double SafetyFlow { get; init; }
        public required double FuelPowerBase { get; init; }
        public required double FuelPowerAssist { get; init; }
        public required double mdotAirExtKgS { get; init; }
        public required double mdotAirExtBaseKgS { get; init; }
        public required double mdotAirExtAssistKgS { get; init; }
        public required double CurTemperature { get; init; }
        public required double CurPressure { get; init; }
        public required double CurTotalMass { get; init; }
        public required double CurLiquidMass { get; init; }
        public required double CurGlobalQuality { get; init; }
        public required double? CurOutletQuality { get; init; }
        public required double CurProdRate { get; init; }
        public required double SteamAccumRate { get; init; }
        public required double CurSteamRecond { get; init; }
        public required double CurSteamDeliverable { get; init; }
        public required double CurSteamDelivered { get; init; }
        public required double CurCarryover { get; init; }
        public required double CurSteamShortfall { get; init; }
        public required double Q_to_water_total { get; init; }
        public required double Q_chem { get; init; }
        public required double Q_chemFloor { get; init; }
        public required double Q_comb { get; init; }
        public required double Q_flame_inj { get; init; }
        public required double Q_gas_to_wall { get; init; }
        public required double Q_gas_to_stack { get; init; }
        public required double Q_wall_to_amb { get; init; }
        public required double Q_stack_to_amb { get; init; }
        public required double Q_shell_to_amb { get; init; }
        public required double Q_blowdown_to_amb { get; init; }
        public required double Q_util_steam { get; init; }
        public required double Q_util_recovery { get; init; }
        public required double Q_env_total { get; init; }
        public required double Q_storage_gas { get; init; }
        public required double Q_storage_wall { get; init; }
        public required double Q_storage_shell { get; init; }
        public required double Q_storage_latent { get; init; }
        public required double Q_storage_stack { get; init; }
        public required double DomeShellTempC { get; init; }
        public required double Q_steam_to_shell { get; init; }
        public required double Q_stack_to_feed { get; init; }
        public required double CombValvOpenBaseLag1 { get; init; }
        public required double CombValvOpenBase { get; init; }
        public required double CombValvOpenAssistLag1 { get; init; }
        public required double CombValvOpenAssist { get; init; }
        public required double WaterFeedValveLag1 { get; init; }
        public required double WaterFeedValveOpen { get; init; }
        public required double WaterFeedEff { get; init; }
        public required double EtaComb { get; init; }
        public required double TCombChamber { get; init; }
        public required double WallTemp { get; init; }
        public required double StackTemp { get; init; }
        public required double LastO2Dry_volPct { get; init; }
        public required double LastCO2Dry_volPct { get; init; }
        public required double EtaSteamOnly { get; init; }
        public required double EtaRecovery { get; init; }
        public required double BoilerEff_LHVPct { get; init; }
        public required double BoilerEff_LHV_BdPct { get; init; }
        public required double WaterFeedTemp { get; init; }
        public required double Econ_deltaEta { get; init; }
        public required double Q_gas_to_super { get; init; }
        public required double SH_ToutC { get; init; }
        public required double SH_xout { get; init; }
        public required double Q_util_total { get; init; }
        public required bool SafetyValveOpen { get; init; }
        public required double HeaderBackPressure { get; init; }
        public required double HeaderLineDeltaP { get; init; }
        public required double HeaderMIn { get; init; }
        public required double HeaderMOut { get; init; }
        public required double TdsPpm { get; init; }
        public required double TdsCond_uS_cm { get; init; }
        public required double TdsQblowEff_kg_s { get; init; }
        public required double TdsQblowSS_kg_s { get; init; }
        public required double TdsQa_kg_s { get; init; }
        public required double TdsSetpointPpm { get; init; }
        public required double TdsCarryoverLiq_kg_s { get; init; }
        public required bool TdsHighAlarm { get; init; }
        public required bool TdsLowAlarm { get; init; }
        public required double RunTime { get; init; }
        public required double PidPTarget { get; init; }
        public required double PidPTargetCmd { get; init; }
        public required double PidWBias { get; init; }
        public required double PidPBias { get; init; }
        public required double TdsPrevPpm { get; init; }
        /// <summary>
        /// Nested snapshots owned by each submodel. Their contents are defined by those classes,
        /// not here.
        /// </summary>
        public required WaterFeedClass.StepState Water { get; init; }
        public required DomeClass.StepState Dome { get; init; }
        public required PidClass.StepState WaterPid { get; init; }
        public required PidClass.StepState PressurePid { get; init; }
        public required TdsBlowdownClass.StepState Tds { get; init; }
        /// <summary>
        /// Captured from confForSim.Tds.Pid, not from the tds submodel. This is the only
        /// configuration value carried in a snapshot.
        /// </summary>
        public required bool TdsPid { get; init; }
    }
}
