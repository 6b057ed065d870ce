/*
 * Fixes the debugger's context type to InterpreterContext, so callers name only the element type
 * and inherit all behavior.
 */
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Decision.Diagnostics
{
    public class SimulationDecisionMakerGUILayoutDebugger<TElement> : DecisionMakerGUILayoutDebugger<TElement, InterpreterContext>
    {
        public SimulationDecisionMakerGUILayoutDebugger(string name, bool fancyLayout) : base(name, fancyLayout)
        {
        }
    }
}
