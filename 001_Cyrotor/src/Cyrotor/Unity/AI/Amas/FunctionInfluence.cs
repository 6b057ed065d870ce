/*
 * An influence set up from a FunctionInfluenceDefinition. Initialize runs the base setup first. It
 * then logs an error and returns false for a value whose magnitude is under float.Epsilon.
 * Otherwise it keeps the definition and stores the value as the initial value.
 */
namespace Cyrotor.Unity.AI.Amas
{
    using System;

    public class FunctionInfluence : Influence
    {
        public FunctionInfluence()
        {
        }

        public override bool Initialize(Agent agentOrigin, Agent agentDestination, InfluenceDefinition influenceDescription)
        {
            if (base.Initialize(agentOrigin, agentDestination, influenceDescription))
            {
                FunctionInfluenceDefinition functionInfluenceDescription = influenceDescription as FunctionInfluenceDefinition;
                if (Math.Abs(functionInfluenceDescription.Value) < float.Epsilon)
                {
                    Diagnostics.LogError("Influence with value == 0 not created.");
                    return false;
                }

                this.Definition = functionInfluenceDescription;
                base.SetValueInit(functionInfluenceDescription.Value);
                return true;
            }

            return false;
        }
    }
}
