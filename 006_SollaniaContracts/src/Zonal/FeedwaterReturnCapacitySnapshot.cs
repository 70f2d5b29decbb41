namespace Sollania.Contracts.Zonal;

/// <summary>
/// Finite feedwater capacity and the exact outlet state set programmed by one
/// solver predictor.
/// </summary>
public sealed record FeedwaterReturnCapacitySnapshot(
    double MaximumMassKg,
    double ReservedVolumeCubicMetres,
    double ReservationSpecificVolumeCubicMetresPerKg,
    double ReceiverPressureKpaAbsolute,
    double MinimumOutletPressureKpaAbsolute,
    double MaximumOutletPressureKpaAbsolute,
    double MinimumSpecificEnthalpyKjPerKg,
    double MaximumSpecificEnthalpyKjPerKg,
    double MaximumSolidsMassFraction);
