using Sollania.Engine.Simulation.Zonal.Streams;

namespace Sollania.Engine.Simulation.Zonal.Attemperation;

/// <summary>
/// Shared decision state used by the solver and by tests.
/// </summary>
public sealed record AttemperatorMixingAssessment(
    AttemperatorRestriction Restrictions,
    AttemperatorThermalCapacity Capacity,
    SteamStream AdmissibleOutlet);
