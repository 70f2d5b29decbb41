/*
 * Lists seventeen air-gas components from the intake to the stack, with separate air-side and
 * gas-side members for the air preheater.
 */
namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

internal enum AirGasComponent
{
    Intake,
    ForcedDraftFan,
    CommonDuct,
    AirPreheaterAir,
    BagasseDamper,
    GrateAndBed,
    GasDamper,
    GasBurnerHead,
    FinalSuperheater,
    PrimarySuperheater,
    Evaporator,
    Economizer,
    AirPreheaterGas,
    InducedDraftDuct,
    InducedDraftFan,
    DischargeDuct,
    Stack,
}
