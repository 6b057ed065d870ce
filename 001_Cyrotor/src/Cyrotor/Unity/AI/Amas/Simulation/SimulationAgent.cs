/*
 * An agent tied to a simulation object through a prerequisite context. Initialize casts the
 * definition and the context object, and logs and stops early if either does not match. It then
 * builds the context around the wrapped simulation object, which may be null when the definition
 * marks the object as not required. Reset disables the agent in three cases: no context was built,
 * a required object is missing, or the definition's prerequisites fail. Release detaches the
 * simulation object and clears the interpreter context before the base release.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;

    public abstract class SimulationAgent : Agent, IPrerequisiteProvider
    {
        private SimulationAgentDefinition simulationAgentDefinition;

        protected SimulationAgent()
        {
        }

        public Prerequisite[] Prerequisites
        {
            get { return this.simulationAgentDefinition.Prerequisites; }
        }

        protected PrerequisiteContext Context
        {
            get;
            private set;
        }

        public bool CheckPrerequisites(IPrerequisiteProvider prerequisiteProvider)
        {
            return PrerequisiteHelper.CheckPrerequisites(this.Context, prerequisiteProvider);
        }

        public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
        {
            base.Initialize(agentDefinition, parentGroup);
            // Context is assigned only at the end of this method, so each early return leaves it
            // unchanged; after a first Initialize that means it stays null and the next Reset
            // disables the agent.
            this.simulationAgentDefinition = agentDefinition as SimulationAgentDefinition;
            if (this.simulationAgentDefinition == null)
            {
                Diagnostics.LogError("The agent definition is not a simulation agent definition.");
                return;
            }

            if (this.ContextObject == null && !this.simulationAgentDefinition.IsSimulationObjectNotRequired)
            {
                Diagnostics.LogError("The agent context is null.");
                return;
            }

            SimulationObjectWrapper simulationObjectWrapper = this.ContextObject as SimulationObjectWrapper;

            if (simulationObjectWrapper == null && !this.simulationAgentDefinition.IsSimulationObjectNotRequired)
            {
                Diagnostics.LogError("The agent context object is not a simulation object wrapper ({0}) for agent {1}.", this.ContextObject.GetType(), this.AgentDefinition.Name);
                return;
            }

            SimulationObject simulationObject = simulationObjectWrapper != null ? simulationObjectWrapper.SimulationObject : null;
            this.Context = new PrerequisiteContext(simulationObject);
        }

        public override void Reset()
        {
            base.Reset();

            if (this.Context == null || (this.Context.SimulationObject == null && !this.simulationAgentDefinition.IsSimulationObjectNotRequired))
            {
                this.Enable = false;
                Diagnostics.LogError("The agent interpreter context is null.");
                return;
            }

            // Prerequisites are checked only when the definition has some and an object is
            // present; an agent with no object that does not require one stays enabled.
            if (this.simulationAgentDefinition.Prerequisites != null && this.Context.SimulationObject != null && !this.CheckPrerequisites(this))
            {
                this.Enable = false;
            }
        }

        public override void Release()
        {
            if (this.Context != null)
            {
                this.Context.SimulationObject = null;
                this.Context.InterpreterContext.Clear();
            }
            this.simulationAgentDefinition = null;
            base.Release();
        }
    }
}
