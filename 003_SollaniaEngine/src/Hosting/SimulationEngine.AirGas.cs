/*
 * Adapts the two air/gas evaluation paths, the step's control candidate and the recovery copies,
 * to their evaluators. Each overload packs its arguments into a small struct and passes it by
 * reference to EvaluateAirControlTrial or EvaluateAirGasCopies. Because the two structs are
 * distinct types, the evaluators cannot be handed the wrong set of arguments.
 */
using Sollania.Engine.Simulation.Zonal;
using Sollania.Engine.Simulation.Zonal.AirGasNetwork;

namespace Sollania.Engine.Hosting;

public sealed partial class SimulationEngine
{
    /// <summary>
    /// Evaluates the step's air/gas control candidate. The operational fuel flows are already
    /// carried by the air input.
    /// </summary>
    private ZonalAirGasEvaluation EvaluateAirGasCandidate(ZonalOperationalResult operational, ZonalPlantStepInput airInput, AirGasControlState airControlCandidate, AirGasCouplingOptions airCoupling)
    {
        // Only the air input, coupling and candidate go into the trial; the fuel flows travel
        // inside airInput.
        var trial = new AirControlTrial { airInput = airInput, airCoupling = airCoupling, airControlCandidate = airControlCandidate };
        return EvaluateAirControlTrial(ref trial);
    }

    /// <summary>Evaluates the recovery copies of the input and controls.</summary>
    private ZonalAirGasEvaluation EvaluateAirGasCandidate(ZonalPlantStepInput inputCopy, AirGasControlState controlsCopy, AirGasCouplingOptions coupling)
    {
        var copies = new AirGasEvaluationCopies { inputCopy = inputCopy, controlsCopy = controlsCopy, coupling = coupling };
        return EvaluateAirGasCopies(ref copies);
    }

    /// <summary>
    /// Argument bundle for the control-candidate path; its fields are public so the evaluator can
    /// read them directly.
    /// </summary>
    private struct AirControlTrial
    {
        public ZonalPlantStepInput airInput;
        public AirGasCouplingOptions airCoupling;
        public AirGasControlState airControlCandidate;
    }

    /// <summary>
    /// Argument bundle for the recovery path, holding the input and control copies together with
    /// their coupling.
    /// </summary>
    private struct AirGasEvaluationCopies
    {
        public ZonalPlantStepInput inputCopy;
        public AirGasCouplingOptions coupling;
        public AirGasControlState controlsCopy;
    }
}
