/*
 * Three anti-windup modes; None is zero and therefore the default value.
 */
namespace Sollania;

public enum AntiWindupMode
{
    None,
    Conditional,
    BackCalculation,
}
