/*
 * A normalized agent whose value is recomputed from its own Value expression each time
 * ComputeValue runs. It evaluates that expression in the same way as the init value and normalizes
 * it with the bounds stored by ComputeInitValue. It then clamps the result to the agent range.
 * When the bounds are equal, it falls back to ValueInit.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;
    using UnityEngine;

    public class SimulationNormalizedComputedAgent : SimulationNormalizedAgent
    {
        private SimulationNormalizedComputedAgentDefinition agentDefinition;

        public SimulationNormalizedComputedAgent() : base()
        {
        }

        public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
        {
            base.Initialize(agentDefinition, parentGroup);
            this.agentDefinition = this.definition as SimulationNormalizedComputedAgentDefinition;
        }

        protected override void ComputeValue()
        {
            base.ComputeValue();

            if (this.Context.SimulationObject == null && !this.definition.IsSimulationObjectNotRequired)
            {
                Diagnostics.LogError("The simulation normalized computed agent required a simulation object in its context.");
                return;
            }

            float value = this.ComputeValue(this.agentDefinition.Value);

            float range = this.MaximumValue - this.MinimumValue;

            // Check variation, set to min if no variation
            if (Math.Abs(range) <= float.Epsilon)
            {
                this.Value = this.ValueInit;
                return;
            }

            // For example, bounds 20 and 120 with a raw value of 95 give (95 - 20) / 100 = 0.75.
            float normalizedValue = (value - this.MinimumValue) / range;

            if (normalizedValue < this.ValueMin || normalizedValue > this.ValueMax)
            {
                // Unlike the init-value check, this is logged only as plain information, and the
                // value is then clamped.
                Diagnostics.Log("The agent {3} value is out of agent range {0} not in [{1},{2}]. it will be clamped.", normalizedValue, this.ValueMin, this.ValueMax, this.definition.Name);
            }

            this.Value = Mathf.Clamp(normalizedValue, this.ValueMin, this.ValueMax);
        }
    }
}
