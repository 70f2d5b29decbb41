/*
 * Immutable limits for returning feedwater in one session step: mass and reserved-volume caps,
 * outlet pressure, enthalpy and solids bounds, and a blocking reason.
 */
namespace Sollania.RemotePlant.Contracts.Protocol;

public sealed record FeedwaterReturnAcceptance(
    Guid SessionId,
    long AppliesToStepIndex,
    double MaximumMassKg,
    double ReservedVolumeCubicMetres,
    double ReservationSpecificVolumeCubicMetresPerKg,
    double ReceiverPressureKpaAbsolute,
    double MinimumOutletPressureKpaAbsolute,
    double MaximumOutletPressureKpaAbsolute,
    double MinimumSpecificEnthalpyKjPerKg,
    double MaximumSpecificEnthalpyKjPerKg,
    double MaximumSolidsMassFraction,
    ReturnBlockingReason BlockingReason)
{
    public const double InterfaceVolumeCubicMetres = 0.003d;

    /// <summary>
    /// Builds a limit set for the step with zero mass and zero reserved volume and an Isolated
    /// blocking reason, while the other fields take fixed constants.
    /// </summary>
    public static FeedwaterReturnAcceptance Closed(Guid sessionId, long stepIndex) => new(
        sessionId,
        stepIndex,
        0d,
        0d,
        0.0011d,
        100d,
        105d,
        2000d,
        65d,
        375d,
        0.00001d,
        ReturnBlockingReason.Isolated);
}
