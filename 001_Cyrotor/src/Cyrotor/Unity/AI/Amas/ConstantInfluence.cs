/*
 * An influence whose starting value comes from a ConstantInfluenceDefinition. Initialize first
 * runs the base setup. It then rejects a value whose magnitude is under float.Epsilon, logging an
 * error and returning false. Otherwise it keeps the definition and records the value as the
 * initial value.
 */
namespace Cyrotor.Unity.AI.Amas
{
    using System;

    public class ConstantInfluence : Influence
    {
        public ConstantInfluence()
        {
        }

        public override bool Initialize(Agent agentOrigin, Agent agentDestination, InfluenceDefinition influenceDescription)
        {
            if (base.Initialize(agentOrigin, agentDestination, influenceDescription))
            {
                ConstantInfluenceDefinition constantInfluenceDescription = influenceDescription as ConstantInfluenceDefinition;
                if (Math.Abs(constantInfluenceDescription.Value) < float.Epsilon)
                {
                    Diagnostics.LogError("Influence with value == 0  not created.");
                    return false;
                }

                this.Definition = constantInfluenceDescription;
                base.SetValueInit(constantInfluenceDescription.Value);
                return true;
            }

            return false;
        }
    }
}
