namespace Sollania.Engine.Simulation.Zonal.Radiation;

/// <summary>
/// Single, bounded thermal-radiation integration seam. The equation dispatch
/// remains explicit; each implementation must be a pure function over one zonal
/// grid and must not carry state across solver epochs.
/// </summary>
internal interface INetRadiativeExchangeModel
{
    /// <summary>
    /// Each call must depend only on its input, because implementations keep no state between
    /// solver epochs.
    /// </summary>
    NetRadiativeExchangeResult Evaluate(NetRadiativeExchangeInput input);
}
