/*
 * Safety-valve coordination constants. The kPa margin is computed from the psi margin: 5 ×
 * 6.894757293168 ≈ 34.474 kPa.
 */
namespace Sollania.Contracts.Zonal;

public static class ZonalSafetyValveCoordination
{

    public const double KilopascalsPerPsi = 6.894_757_293_168;

    public const double MinimumStaticSetPressureMarginPsi = 5.0;

    public const double MinimumStaticSetPressureMarginKpa =
        MinimumStaticSetPressureMarginPsi * KilopascalsPerPsi;
}
