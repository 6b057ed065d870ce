/*
 * A base link from an origin agent to a destination agent that carries a current value and an
 * initial value. Initialize only records the two agents; subclasses set the initial value through
 * SetValueInit. The backpropagation helpers work out how much of a criticity passes along this
 * link. Intensity is scaled by the absolute initial value divided by 100 and clamped to [0, 1].
 * The trend has its sign flipped when the initial value is negative.
 */
namespace Cyrotor.Unity.AI.Amas
{
    using System;
    using UnityEngine;

    public class Influence : IInfluence
    {
        protected float valueInit;
        protected float value;

        public Influence()
        {
        }

        public Agent Origin { get; set; }

        public Agent Destination { get; set; }

        public InfluenceDefinition Definition { get; set; }

        public virtual bool IsEnable()
        {
            return true;
        }

        public virtual float GetValue()
        {
            return this.value;
        }

        public virtual void SetValue(float value)
        {
            this.value = value;
        }

        public virtual float GetValueInit()
        {
            return this.valueInit;
        }

        public virtual float GetBackpropagationIntensity(ICriticity criticity)
        {
            // For example, intensity 50 with initial value -40 gives 50*40/100 = 20, which is
            // clamped to 1; intensity 1 with value 30 gives 0.3.
            float influenceIntensity = criticity.Intensity * Math.Abs(this.GetValueInit()) / 100.0f;
            return Mathf.Max(0.0f, Mathf.Min(1.0f, influenceIntensity));
        }

        public virtual float GetBackpropagationTrend(ICriticity criticity)
        {
            float influenceTrend = criticity.Trend;
            if (this.GetValueInit() < 0)
            {
                influenceTrend = -1.0f * influenceTrend;
            }

            return influenceTrend;
        }

        public virtual bool Initialize(Agent agentOrigin, Agent agentDestination, InfluenceDefinition influenceDescription)
        {
            this.Origin = agentOrigin;
            this.Destination = agentDestination;
            return true;
        }

        public virtual void Release()
        {
            this.Origin = null;
            this.Destination = null;
        }

        public virtual void Reset()
        {
        }

        protected virtual void SetValueInit(float value)
        {
            this.valueInit = value;
        }
    }
}
