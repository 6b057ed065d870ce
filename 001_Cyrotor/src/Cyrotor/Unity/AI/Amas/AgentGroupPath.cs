/*
 * Resolves this path from a starting agent group and looks up a named agent in each group it
 * reaches, either stopping at the first hit or gathering every hit.
 */
namespace Cyrotor.Unity.AI.Amas
{
    using System.Collections.Generic;

    using Cyrotor.Path;
    using Cyrotor.Unity.Framework;

    public class AgentGroupPath : Path<AgentGroup>
    {
        #region Constructors

        public AgentGroupPath(string path)
            : base(path)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Groups are tried in the order the path lookup returns them; a group without the named
        /// agent is skipped, and null comes back when no group has it or the lookup yields null.
        /// </summary>
        public Agent GetFirstValidatedAgent(AgentGroup start, StaticString agentReference)
        {
            AgentGroup[] agentsValidated = this.GetValidatedObjectsWrite(start);
            if (agentsValidated != null)
            {
                for (int index = 0; index < agentsValidated.Length; index++)
                {
                    AgentGroup agentsValidate = agentsValidated[index];
                    Agent agent = agentsValidate.GetAgent(agentReference);
                    if (agent == null)
                    {
                        continue;
                    }

                    return agent;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the first-hit lookup, this never returns null: with no match the array is empty,
        /// and each group adds at most its first agent of that name.
        /// </summary>
        public Agent[] GetValidatedAgents(AgentGroup start, StaticString agentReference)
        {
            List<Agent> validatedAgents = new List<Agent>();
            AgentGroup[] agentGroups = this.GetValidatedObjectsWrite(start);
            if (agentGroups != null)
            {
                for (int index = 0; index < agentGroups.Length; index++)
                {
                    AgentGroup agentGroup = agentGroups[index];
                    Agent agent = agentGroup.GetAgent(agentReference);
                    if (agent == null)
                    {
                        continue;
                    }

                    validatedAgents.Add(agent);
                }
            }

            return validatedAgents.ToArray();
        }

        #endregion
    }
}
