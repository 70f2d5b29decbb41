/*
 * Core enums for safety mode, valve characteristic, fuel kind and fuel flow unit.
 */
namespace Sollania;

public enum SafetyMode
{
    OnOff,
    LiftCurve
}

public enum ValveCharacteristic
{
    Linear,
    EqualPercentage,
    QuickOpen
}

public enum FuelKind
{
    NaturalGas,
    Bagasse,
    FuelOil,
    Biogas
}

public enum FuelFlowUnit
{
    m3h,
    kgh,
    th
}
