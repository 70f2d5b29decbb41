namespace Sollania.Engine.Simulation.Zonal.AirGasNetwork;

/// <summary>Feed mass flows in kilograms per second with optional moisture values.</summary>
internal readonly record struct AirGasFuelFeed(double BaseKgPerSecond, double AssistKgPerSecond, double? BaseMoisture = null, double? AssistMoisture = null);
/// <summary>Fan speeds and fuel openings.</summary>
internal readonly record struct AirGasActuatorPositions(double ForcedDraftSpeed, double InducedDraftSpeed, double BagasseOpening, double GasOpening);
