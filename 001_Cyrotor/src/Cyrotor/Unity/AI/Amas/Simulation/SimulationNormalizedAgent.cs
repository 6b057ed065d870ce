/*
 * An agent whose value is a simulation quantity mapped into the agent's own range.
 * ComputeInitValue evaluates the init, minimum and maximum expressions and stores the raw bounds.
 * It normalizes the init value as (value - min) / (max - min) and clamps it to [ValueMin,
 * ValueMax]. ComputeValue evaluates an expression against one of three sources: simulation objects
 * reached by a path, agents reached by a group path, or the agent's own context. With a path it
 * sums over every match. Reset disables the agent when the raw bounds are equal, and
 * UnnormalizedValue maps the current value back to raw units.
 */
namespace Cyrotor.Unity.AI.Amas.Simulation
{
    using System;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Simulation;
    using UnityEngine;

    public class SimulationNormalizedAgent : SimulationAgent
    {
        protected SimulationNormalizedAgentDefinition definition;
        /// <summary>
        /// A scratch context reused for each matched object or agent in ComputeValue; its
        /// simulation object is replaced on every pass.
        /// </summary>
        private PrerequisiteContext workingContext = new PrerequisiteContext();
        /// <summary>
        /// The key under which a matched agent's value is registered, so the expression can read
        /// it.
        /// </summary>
        private static StaticString inputKeyName = "Input";

        public SimulationNormalizedAgent() 
        {
        }

        public float UnnormalizedValue
        {
            get { return this.ComputeUnnormalizedValue(this.Value); }
        }

        public float MaximumValue { get; protected set; }

        public float MinimumValue { get; protected set; }

        public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
        {
            base.Initialize(agentDefinition, parentGroup);

            this.definition = agentDefinition as SimulationNormalizedAgentDefinition;
            if (this.definition == null)
            {
                Diagnostics.LogError("The agent definition {0} is not a SimulationPropertyAgentDefinition.", agentDefinition.Name);
                return;
            }
        }

        public override void Release()
        {
            base.Release();
        }

        public override void Reset()
        {
            base.Reset();

            // The base Reset may already have disabled the agent; if so, it stays disabled and the
            // range check is skipped.
            if (!this.Enable)
            {
                return;
            }

            // Equal raw bounds, for example minimum 10 and maximum 10, leave no range to normalize
            // into, so the agent is disabled with a warning.
            if (Math.Abs(this.MaximumValue - this.MinimumValue) <= float.Epsilon)
            {
                this.Enable = false;
                Diagnostics.LogWarning("The range value need to be positive for agent {0} (simulation object {1}).", this.definition.Name, this.Context.SimulationObject != null ? this.Context.SimulationObject.Name : StaticString.Empty);
                return;
            }

            this.Enable = true;
        }

        protected override void ComputeInitValue()
        {
            base.ComputeInitValue();

            if (this.Context.SimulationObject == null && !this.definition.IsSimulationObjectNotRequired)
            {
                Diagnostics.LogError("The simulation normalized agent required a simulation object in its context.");
                return;
            }

            // All three expressions are evaluated on every call, so the bounds follow the current
            // simulation state; a missing definition gives 0.
            float value = this.ComputeValue(this.definition.ValueInit);
            float maximum = this.ComputeValue(this.definition.MaximumValue);
            float minimum = this.ComputeValue(this.definition.MinimumValue);

            float range = maximum - minimum;
            this.MinimumValue = minimum;
            this.MaximumValue = maximum;

            // Check variation, set to min if no variation
            if (Math.Abs(range) <= float.Epsilon)
            {
                // With no range, the init value is the raw minimum itself, not a normalized
                // number.
                this.ValueInit = this.MinimumValue;
                return;
            }

            // For example, with minimum 20, maximum 120 and value 70, the result is (70 - 20) /
            // 100 = 0.5.
            float normalizedValueInit = (value - minimum) / range;

            if (normalizedValueInit < this.ValueMin || normalizedValueInit > this.ValueMax)
            {
                Diagnostics.LogWarning("The agent {3} init value is out of agent range {0} not in [{1},{2}]. it will be clamped.", normalizedValueInit, this.ValueMin, this.ValueMax, this.definition.Name);
            }

            // A value outside the agent range is clamped after the warning; a raw 170 in the
            // example above gives 1.5, which is clamped to ValueMax.
            this.ValueInit = Mathf.Clamp(normalizedValueInit, this.ValueMin, this.ValueMax);
        }

        protected float ComputeValue(SimulationInterpreterValueDefinition simulationInterpreterValueDefinition)
        {
            // A missing definition or a missing expression yields 0 without touching any context.
            if (simulationInterpreterValueDefinition == null || simulationInterpreterValueDefinition.InterpreterTokensValue == null)
            {
                return 0.0f;
            }

            float values = 0.0f;

            // ---------------------------------------
            // Value from simulation
            // ---------------------------------------
            if (simulationInterpreterValueDefinition.SimulationPath != null)
            {
                // The path is resolved from this agent's own simulation object, and the results
                // for every object are added together; no match leaves the sum at 0.
                SimulationObject[] objects = simulationInterpreterValueDefinition.SimulationPath.GetValidatedObjectsWrite(this.Context.SimulationObject);
                if (objects != null)
                {
                    for (int index = 0; index < objects.Length; index++)
                    {
                        this.workingContext.SimulationObject = objects[index];
                        values += this.ComputeSimulationValue(this.workingContext, simulationInterpreterValueDefinition);
                    }
                }
            }

            // ---------------------------------------
            // Value from agent
            // ---------------------------------------

            // The path lead to agent through agent definitions
            else if (simulationInterpreterValueDefinition.AgentGroupPathDefinition != null)
            {
                // Retrieve agents
                Agent[] agents = simulationInterpreterValueDefinition.AgentGroupPathDefinition.Path.GetValidatedAgents(this.ParentGroup, simulationInterpreterValueDefinition.AgentGroupPathDefinition.AgentReference);
                // These are the agents the path finds from this agent's parent group; a null
                // result leaves the sum at 0.
                if (agents != null)
                {
                    foreach (var agent in agents)
                    {
                        // Update simulation object in working context
                        var simulationAgentContext = agent.ContextObject as SimulationObjectWrapper;
                        // Only matched agents that wrap a simulation object contribute; any other
                        // agent is skipped.
                        if (simulationAgentContext == null)
                        {
                            continue;
                        }

                        this.workingContext.SimulationObject = simulationAgentContext.SimulationObject;

                        // Register input value in working context for the path result
                        if (agent is SimulationNormalizedAgent)
                        {
                            // A normalized agent provides its raw-unit value as Input; any other
                            // agent provides its plain Value.
                            this.workingContext.Register(inputKeyName, ((agent as SimulationNormalizedAgent)).UnnormalizedValue);
                        }
                        else
                        {
                            this.workingContext.Register(inputKeyName, agent.Value);
                        }

                        // Compute value with path result
                        values += this.ComputeSimulationValue(this.workingContext, simulationInterpreterValueDefinition);
                    }
                }
            }

            // ---------------------------------------
            // Value from context
            // ---------------------------------------
            else
            {
                // With no path, the expression runs once against this agent's own context, and its
                // result is assigned rather than added.
                values = this.ComputeSimulationValue(this.Context, simulationInterpreterValueDefinition);
            }

            return values;
        }

        protected float ComputeSimulationValue(PrerequisiteContext context, SimulationInterpreterValueDefinition simulationInterpreterValueDefinition)
        {
            if (simulationInterpreterValueDefinition.InterpreterTokensValue == null)
            {
                return 0.0f;
            }

            // The pre-tokenized expression is run against the context's interpreter variables.
            object result = Interpreter.Execute(simulationInterpreterValueDefinition.InterpreterTokensValue, context.InterpreterContext);

            // A result that is not a float, such as a boxed int or bool, is rejected with a
            // warning and counts as 0.
            if (result == null || !(result is float))
            {
                Diagnostics.LogWarning("The interpreter has return an incorrect value. InitialValue={0}.", simulationInterpreterValueDefinition.SerializableInterpreterValue);
                return 0.0f;
            }

            return (float)result;
        }

        /// <summary>
        /// Reverses the normalization: raw = MinimumValue - ValueMin + value * (Maximum - Minimum)
        /// / (ValueMax - ValueMin). For example, raw bounds [20, 120], agent range [0, 1] and value
        /// 0.5 give 20 + 50 = 70.
        /// </summary>
        protected float ComputeUnnormalizedValue(float normalizedValue)
        {
            float simulationRange = this.MaximumValue - this.MinimumValue;
            // If either range is zero or negative, the result is the offset alone and the value is
            // ignored.
            if (simulationRange <= 0.0f)
            {
                return this.MinimumValue - this.ValueMin;
            }

            float agentRange = this.ValueMax - this.ValueMin;
            if (agentRange <= 0.0f)
            {
                return this.MinimumValue - this.ValueMin;
            }

            float unitRatio = simulationRange / agentRange;
            return this.MinimumValue - this.ValueMin + normalizedValue * unitRatio;
        }
    }
}
