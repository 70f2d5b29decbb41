using Sollania.Contracts.Snapshots;

namespace Sollania;

/// <summary>
/// Tracks whether a draft fan runs at its regime: running, with the effective speed settled on
/// the commanded speed. The light comes on within 1 % of the speed ratio and goes off beyond 2 %,
/// so a speed hovering at the edge does not flicker.
/// </summary>
public sealed class AirDraftFanRegimeIndicator
{
    private bool _atRegime;

    /// <summary>Returns whether the forced (true) or induced (false) draft fan is at its regime.</summary>
    public bool Update(EngineSnapshot snapshot, bool forcedDraft)
    {
        var actuators = snapshot.Actuators;
        double effective = forcedDraft ? actuators.ForcedDraftSpeedEffective : actuators.InducedDraftSpeedEffective;
        double command = forcedDraft ? actuators.ForcedDraftSpeedCommand : actuators.InducedDraftSpeedCommand;
        double deviation = Math.Abs(effective - command);
        _atRegime = effective > 0d && double.IsFinite(deviation) && deviation <= (_atRegime ? 0.02 : 0.01);
        return _atRegime;
    }
}
