/*
 * Specializes the decision maker to PrerequisiteContext, building that context from an optional
 * simulation object (null when omitted) and passing the helper to the base.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.AI.Decision
{
    public class SimulationDecisionMaker<T> : DecisionMaker<T, PrerequisiteContext>
    {
        public SimulationDecisionMaker(ISimulationAIEvaluationHelper<T> aiEvaluationHelper, SimulationObject simulationContext = null) : base(aiEvaluationHelper, new PrerequisiteContext(simulationContext))
        {
        }
    }
}
