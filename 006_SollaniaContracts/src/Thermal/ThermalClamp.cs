namespace Sollania.Contracts.Thermal;

/// <summary>
/// Describes whether and why a requested thermodynamic quantity had to be adjusted.
/// </summary>
public readonly record struct ThermalClamp
{
    /// <summary>
    /// Every flag a valid reason may carry; any bit outside this mask is rejected by
    /// RequireKnownReasons, so a newly added reason flag must also be added here or it will throw.
    /// </summary>
    private const ThermalClampReason KnownReasons =
        ThermalClampReason.AvailableEnergy |
        ThermalClampReason.MinimumApproachTemperature |
        ThermalClampReason.MaximumTemperature |
        ThermalClampReason.MinimumTemperature |
        ThermalClampReason.SteamFlowAvailability |
        ThermalClampReason.WaterInventoryAvailability |
        ThermalClampReason.MinimumStackExitTemperature |
        ThermalClampReason.NumericalSafety |
        ThermalClampReason.IterationLimit |
        ThermalClampReason.SaturationSubcooling |
        ThermalClampReason.ColdSideFlowAvailability |
        ThermalClampReason.MaximumPressure |
        ThermalClampReason.MinimumWaterInventory;

    /// <summary>
    /// Initializes and validates a thermal clamp record.
    /// </summary>
    /// <param name="stageId">Stage whose value was clamped, or unspecified when no clamp is active.</param>
    /// <param name="reason">Reason flags for the applied adjustment.</param>
    /// <param name="unit">Unit of the clamped values, or none when no clamp is active.</param>
    /// <param name="requestedValue">Value requested by the calculation.</param>
    /// <param name="appliedValue">Value used after applying physical and numerical safeguards.</param>
    /// <param name="limitValue">Limit that caused the adjustment.</param>
    [System.Text.Json.Serialization.JsonConstructor]
    public ThermalClamp(
        ThermalStageId stageId,
        ThermalClampReason reason,
        ThermalQuantityUnit unit,
        double requestedValue,
        double appliedValue,
        double limitValue)
    {
        // Field checks run before the cross-field rules, so an out-of-range stage, unit or
        // non-finite value reports its own parameter rather than a consistency error.
        RequireDefined(stageId, nameof(stageId));
        // Reason is a flag set, so Enum.IsDefined would reject valid combinations; it is checked
        // against the known-flag mask instead.
        RequireKnownReasons(reason, nameof(reason));
        RequireDefined(unit, nameof(unit));
        RequireFinite(requestedValue, nameof(requestedValue));
        RequireFinite(appliedValue, nameof(appliedValue));
        RequireFinite(limitValue, nameof(limitValue));

        // Activity is decided by Reason alone; stage and unit must agree with it in both
        // directions, so a clamp is either fully described or fully blank.
        bool isInactive = reason == ThermalClampReason.None;
        bool hasIdentity = stageId != ThermalStageId.Unspecified;
        bool hasUnit = unit != ThermalQuantityUnit.None;

        if (!isInactive && !hasIdentity)
        {
            throw new System.ArgumentException("An active clamp requires a thermal stage identity.", nameof(stageId));
        }

        if (!isInactive && !hasUnit)
        {
            throw new System.ArgumentException("An active clamp requires an explicit quantity unit.", nameof(unit));
        }

        // Rejecting a stage or unit on an inactive clamp keeps every no-clamp value equal to None,
        // so IsActive and record equality cannot disagree.
        if (isInactive && (hasIdentity || hasUnit))
        {
            throw new System.ArgumentException("An inactive clamp must use unspecified identity and unit.", nameof(reason));
        }

        StageId = stageId;
        Reason = reason;
        Unit = unit;
        RequestedValue = requestedValue;
        AppliedValue = appliedValue;
        LimitValue = limitValue;
    }

    /// <summary>
    /// Gets the thermal stage identity for an active clamp.
    /// </summary>
    public ThermalStageId StageId { get; }

    /// <summary>
    /// Gets the flags describing why the value was adjusted.
    /// </summary>
    public ThermalClampReason Reason { get; }

    /// <summary>
    /// Gets the unit shared by the requested, applied, and limit values.
    /// </summary>
    public ThermalQuantityUnit Unit { get; }

    /// <summary>
    /// Gets the value requested by the calculation.
    /// </summary>
    public double RequestedValue { get; }

    /// <summary>
    /// Gets the value used after applying safeguards.
    /// </summary>
    public double AppliedValue { get; }

    /// <summary>
    /// Gets the limit that caused the adjustment.
    /// </summary>
    public double LimitValue { get; }

    /// <summary>
    /// Gets a value indicating whether a clamp is active.
    /// </summary>
    public bool IsActive => Reason != ThermalClampReason.None;

    /// <summary>
    /// Gets the canonical no-clamp instance.
    /// </summary>
    public static ThermalClamp None => new(
        ThermalStageId.Unspecified,
        ThermalClampReason.None,
        ThermalQuantityUnit.None,
        requestedValue: 0d,
        appliedValue: 0d,
        limitValue: 0d);

    /// <summary>
    /// Used only for the non-flag enums, whose values must match a single declared member.
    /// </summary>
    private static void RequireDefined<TEnum>(TEnum value, string parameterName)
        where TEnum : struct, System.Enum
    {
        // A cast integer, such as one read from JSON, can hold a value with no declared member;
        // this turns it into an exception at construction.
        if (!System.Enum.IsDefined(value))
        {
            throw new System.ArgumentOutOfRangeException(parameterName, value, "Value is not defined by the contract.");
        }
    }

    private static void RequireKnownReasons(ThermalClampReason reason, string parameterName)
    {
        // Unknown flags are rejected here so a stale compiled consumer cannot ignore or
        // serialize a semantic reason that this contract version cannot interpret.
        if ((reason & ~KnownReasons) != ThermalClampReason.None)
        {
            throw new System.ArgumentOutOfRangeException(
                parameterName,
                reason,
                "Clamp reason contains unknown flags.");
        }
    }

    private static void RequireFinite(double value, string parameterName)
    {
        // NaN and both infinities fail here, so all three stored values can be compared and
        // serialized as ordinary numbers.
        if (!double.IsFinite(value))
        {
            throw new System.ArgumentOutOfRangeException(parameterName, "Value must be finite.");
        }
    }
}
