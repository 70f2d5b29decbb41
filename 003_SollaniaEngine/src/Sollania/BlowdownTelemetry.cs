/*
 * One immutable snapshot of blowdown values, including dissolved solids, flow rates and alarm
 * flags.
 */
using Sollania.Contracts;

namespace Sollania;

public readonly record struct BlowdownTelemetry(
    double Tds_ppm,
    double Conductivity_uS_cm,
    double SolidsMass_kg,
    double Qblow_cmd_kg_s,
    double Qblow_eff_kg_s,
    double Qblow_ss_kg_s,
    double Qa_kg_s,
    double Qcarry_kg_s,
    bool HighTdsAlarm,
    bool LowTdsAlarm);
