namespace Sollania.Engine.Simulation.Zonal.Feedwater;

/// <summary>
/// 水泵输入
/// </summary>
/// <param name="StepSeconds">仿真步长（秒）</param>
/// <param name="EnabledCommand">水泵启动命令</param>
/// <param name="ValveOpening">水泵出口阀门开度（0~1）</param>
/// <param name="DrumPressureKpaAbsolute">汽包压力（kPa(abs)）</param>
/// <param name="SourceTemperatureKelvin">水箱水温（K）</param>
/// <param name="SourcePressureKpaAbsolute">水箱液面蒸汽压（kPa(abs)）</param>

internal readonly record struct FeedwaterPumpingInput(
    double StepSeconds,
    bool EnabledCommand,
    double ValveOpening,
    double DrumPressureKpaAbsolute,
    double SourceTemperatureKelvin,
    double SourcePressureKpaAbsolute
);

/// <summary>
/// 水泵内部状态
/// </summary>
/// <param name="Revision"> 水泵版本号（每次更新 +1,代表状态变更）</param>
/// <param name="NormalizedSpeed">当前转速比例（0~1）</param>
/// <param name="PressureSufficient">压力是否足够(是否上水成功)</param>
/// <param name="DeliveredMassKg">总上水质量（kg）</param>
/// <param name="HydraulicEnergyKj">总水力功（kJ）,水被加压后获得的能量,不考虑损耗</param>
/// <param name="ShaftEnergyKj">总轴功（kJ）,电机给泵轴的能量,含损耗</param>
/// <param name="ElectricalEnergyKj">总电功（累计输入电能，kJ）</param>
/// <param name="MotorLossEnergyKj">总电机损耗（kJ）</param>
internal sealed record FeedwaterPumpState(
    long Revision,
    double NormalizedSpeed,
    bool PressureSufficient,
    double DeliveredMassKg,
    double HydraulicEnergyKj,
    double ShaftEnergyKj,
    double ElectricalEnergyKj,
    double MotorLossEnergyKj
);


/// <summary>
/// Pressure losses along the feed line, each in kPa, for one operating point. The fields are not
/// checked here, so a sign or range rule must come from whoever fills them.
/// </summary>
internal readonly record struct FeedwaterPressureLosses(
    double SuctionKpa,
    double DischargeLineKpa,
    double EconomizerKpa,
    double ControlValveKpa,
    double CheckValveKpa,
    double StaticElevationKpa
)
{
    /// <summary>
    /// Plain sum of all six terms, recomputed on every read. For example, 20 + 150 + 80 + 60 + 10 +
    /// 90 gives 410 kPa. Adding a loss field without adding it here leaves it out of the total.
    /// </summary>
    public double TotalKpa =>
        SuctionKpa + DischargeLineKpa + EconomizerKpa + ControlValveKpa + CheckValveKpa + StaticElevationKpa;
}
