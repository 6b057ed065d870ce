/*
 * A normalized agent whose value is whatever is left of a shared total after its linked agents
 * take their part. Reset looks up the linked agents by name in the parent group and reuses the
 * array while its size still matches. ComputeValue subtracts the summed values of the enabled
 * linked agents from the normalized total.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System;
    using Cyrotor.Unity.Xml;
    using UnityEngine;

    public class SimulationNormalizedLinkedAgent : SimulationNormalizedAgent
    {
        private Agent[] linkedAgents;
        private SimulationNormalizedLinkedAgentDefinition linkedAgentDefinition;

        public SimulationNormalizedLinkedAgent() : base()
        {
        }

        public override void Release()
        {
            base.Release();
            this.linkedAgents = null;
        }

        public override void Reset()
        {
            base.Reset();

            // Check if enable
            if (!this.Enable)
            {
                return;
            }

            // Check variation, disable if no variation
            if (Math.Abs(this.MaximumValue - this.MinimumValue) <= float.Epsilon)
            {
                // Equal raw bounds would make the division in ComputeValue divide by zero, so the
                // agent is disabled instead.
                this.Enable = false;
                return;
            }

            // Retrieve link agents
            this.linkedAgentDefinition = this.definition as SimulationNormalizedLinkedAgentDefinition;
            var count = this.linkedAgentDefinition.LinkedAgentReferences != null ? this.linkedAgentDefinition.LinkedAgentReferences.Length : 0;
            // The array is reallocated only when the number of references changes; otherwise each
            // slot is overwritten below.
            if (this.linkedAgents == null || this.linkedAgents.Length != count)
            {
                this.linkedAgents = new Agent[count];
            }

            for (int index = 0; index < count; index++)
            {
                XmlNamedReference agentReference = this.linkedAgentDefinition.LinkedAgentReferences[index];
                this.linkedAgents[index] = this.ParentGroup.GetAgent(agentReference.Name);
                // A name that cannot be found is logged, and its slot is left null.
                if (this.linkedAgents[index] == null)
                {
                    Diagnostics.LogError("Can't retrieve the agent {0} in agent group {1}.", agentReference.Name, this.ParentGroup.Name);
                }
            }
        }

        protected override void ComputeValue()
        {
            base.ComputeValue();

            // Check enable
            if (!this.Enable)
            {
                return;
            }

            // Compute the sum of the values of linked agents.
            float sumLinkedAgentsValue = 0.0f;
            for (int index = 0; index < this.linkedAgents.Length; index++)
            {
                Agent agent = this.linkedAgents[index];
                if (!agent.Enable)
                {
                    continue;
                }

                sumLinkedAgentsValue += agent.Value;
            }

            // The total is divided by the raw range without subtracting the minimum; for example,
            // a total of 60 over a range of 200 gives 0.3, and linked values 0.1 and 0.05 leave
            // 0.15.
            float value = this.ComputeValue(this.linkedAgentDefinition.LinkedAgentValueSum) / (this.MaximumValue - this.MinimumValue);

            // Compute the value greater than the sum of the linked agents value
            this.Value = value - sumLinkedAgentsValue;
        }
    }
}
