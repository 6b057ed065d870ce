/*
 * An influence that prerequisites on either end can switch off. Initialize enables it and rejects
 * a near-zero value. Reset re-enables it, then checks the origin's prerequisites and then the
 * destination's, each only when that end is a simulation agent with prerequisites defined; the
 * first failure disables the link. A disabled link reports an initial value of 0, so the base
 * helpers give zero intensity and leave the trend unflipped.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System;

    public class SimulationInfluence : Influence
    {
        private bool enable;

        public SimulationInfluence()
        {
        }

        public override bool IsEnable()
        {
            return this.enable;
        }

        public override bool Initialize(Agent agentOrigin, Agent agentDestination, InfluenceDefinition influenceDescription)
        {
            this.enable = true;
            if (base.Initialize(agentOrigin, agentDestination, influenceDescription))
            {
                SimulationInfluenceDefinition simulationInfluenceDescription = influenceDescription as SimulationInfluenceDefinition;
                if (Math.Abs(simulationInfluenceDescription.Value) < float.Epsilon)
                {
                    Diagnostics.LogError("Influence with value == 0  not created.");
                    return false;
                }

                this.Definition = simulationInfluenceDescription;
                base.SetValueInit(simulationInfluenceDescription.Value);
                return true;
            }

            return false;
        }

        public override void Reset()
        {
            base.Reset();
            // Every Reset starts from enabled, so a link disabled by an earlier Reset is checked
            // again from scratch.
            this.enable = true;

            // Origin prerequisites
            SimulationAgent simulationAgent = this.Origin as SimulationAgent;
            if (simulationAgent != null)
            {
                SimulationInfluenceDefinition simulationInfluenceDefinition = this.Definition as SimulationInfluenceDefinition;
                // When the origin is not a simulation agent, this check is skipped entirely.
                if (simulationInfluenceDefinition.OriginPrerequisites != null && !simulationAgent.CheckPrerequisites(simulationInfluenceDefinition.OriginPrerequisites))
                {
                    this.enable = false;
                    return;
                }
            }

            simulationAgent = this.Destination as SimulationAgent;
            if (simulationAgent != null)
            {
                SimulationInfluenceDefinition simulationInfluenceDefinition = this.Definition as SimulationInfluenceDefinition;
                if (simulationInfluenceDefinition.DesitinationPrerequisites != null && !simulationAgent.CheckPrerequisites(simulationInfluenceDefinition.DesitinationPrerequisites))
                {
                    this.enable = false;
                    return;
                }
            }
        }

        public override float GetValueInit()
        {
            if (this.enable)
            {
                return base.GetValueInit();
            }

            return 0.0f;
        }
    }
}
