/*
 * Immutable result of a power balance: the unaccounted power, that power as a fraction of a
 * reference, and the reference itself. FromPowerTerms derives all three from input and accounted
 * power. The public constructor only checks that each value is finite and the reference positive,
 * not that relative equals power divided by reference.
 */
using System;
using System.Text.Json.Serialization;

namespace Sollania.Contracts.Thermal;

public readonly record struct ThermalResidual
{
    [JsonConstructor]
    public ThermalResidual(double powerKw, double relative, double referencePowerKw)
    {
        RequireFinite(powerKw, nameof(powerKw));
        RequireFinite(relative, nameof(relative));
        RequirePositiveFinite(referencePowerKw, nameof(referencePowerKw));
        PowerKw = powerKw;
        Relative = relative;
        ReferencePowerKw = referencePowerKw;
    }

    public double PowerKw { get; }

    public double Relative { get; }

    public double ReferencePowerKw { get; }

    public static ThermalResidual FromPowerTerms(
        double inputPowerKw,
        double accountedPowerKw,
        double minimumReferencePowerKw)
    {
        RequireFinite(inputPowerKw, nameof(inputPowerKw));
        RequireFinite(accountedPowerKw, nameof(accountedPowerKw));
        RequirePositiveFinite(minimumReferencePowerKw, nameof(minimumReferencePowerKw));

        var powerKw = inputPowerKw - accountedPowerKw;
        // The floor keeps the divisor above zero and stops small inputs from inflating the ratio:
        // input 5, accounted 3 and minimum 100 give a residual of 2, a reference of 100 and a
        // relative value of 0.02.
        var referencePowerKw = Math.Max(Math.Abs(inputPowerKw), minimumReferencePowerKw);
        return new ThermalResidual(powerKw, powerKw / referencePowerKw, referencePowerKw);
    }

    private static void RequireFinite(double value, string parameterName)
    {
        if (!double.IsFinite(value))
        {
            throw new ArgumentOutOfRangeException(parameterName, "Value must be finite.");
        }
    }

    private static void RequirePositiveFinite(double value, string parameterName)
    {
        RequireFinite(value, parameterName);
        if (value <= 0.0)
        {
            throw new ArgumentOutOfRangeException(parameterName, "Value must be greater than zero.");
        }
    }
}
