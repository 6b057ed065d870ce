namespace Cyrotor.Unity.AI.Amas
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Cyrotor.Path;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Xml;

    /// <summary>
    /// A group of Agent that are sharing the same situation.
    /// </summary>
    /// <remarks>
    ///     Ici, chemin courant (notation xpath) feuille racine, chemin relatif
    /// </remarks>
    public class AgentGroup : IPathCompliant<AgentGroup> // path appeler ici
    {
        #region Fields

        /// <summary>
        /// Static state shared with the static PathNavigator_Found callback; it is valid only while
        /// Load is traversing, so Load is not reentrant.
        /// </summary>
        private static Agent currentDestinationAgent;

        private static InfluenceDefinition currentInfluenceDefinition;

        private static PathNavigator<AgentGroup> pathNavigator;

        /// <summary>
        /// The definition of this group.
        /// </summary>
        private readonly AgentGroupDefinition agentGroupDefinition;

        private bool initialized;

        #endregion // Fields

        #region Constructors

        static AgentGroup()
        {
            // One navigator for all groups; its callback reads the two static fields above to know
            // which influence to build.
            AgentGroup.pathNavigator = new PathNavigator<AgentGroup>(AgentGroup.PathNavigator_Found, PathNavigatorSemantic.WriteModifier);
        }

        /// <summary>
        /// Container of all agents hosted by this group.
        /// </summary>
        private readonly List<Agent> agents = new List<Agent>();

        /// <summary>
        /// Protected constructor: groups are created through AddChild, RefreshChildren or a derived
        /// root.
        /// </summary>
        protected AgentGroup(AgentGroupDefinition agentGroupDefinition, AgentGroup parent, object context)
        {
            if (agentGroupDefinition == null)
            {
                throw new ArgumentNullException("agentGroupDefinition");
            }

            this.initialized = false;
            this.agentGroupDefinition = agentGroupDefinition;
            this.Children = new List<AgentGroup>();
            this.Parent = parent;
            this.ContextObject = context;
            this.Tags = new Tags();
            // The group's name becomes its tag, and the tags form each segment of Path.
            this.Tags.AddTag(this.agentGroupDefinition.Name);
        }

        #endregion // Constructors

        #region Properties

        public List<AgentGroup> Children { get; private set; }

        public object ContextObject { get; private set; }

        public bool IsRoot
        {
            get
            {
                return this.Parent == null;
            }
        }

        public ModifierForwardType ModifierForward
        {
            get
            {
                return ModifierForwardType.Both;
            }
        }

        public StaticString Name
        {
            get
            {
                if (this.agentGroupDefinition == null)
                {
                    return StaticString.Empty;
                }

                return this.agentGroupDefinition.Name;
            }
        }

        public AgentGroup Parent { get; private set; }

        public string Path
        {
            get
            {
                string currentTagPath = this.Tags != null ? this.Tags.ToString() : string.Empty;

                if (this.Parent == null)
                {
                    return currentTagPath;
                }

                return string.Format("{0}/{1}", this.Parent.Path, currentTagPath);
            }
        }
        
        /// <summary>
        /// personalisé (test)
        /// </summary>
        public Tags Tags { get; private set; }
        #endregion // Properties

        #region Methods

        public void AddChild(AgentGroupDefinition childDefinition, object context)
        {
            this.Children.Add(new AgentGroup(childDefinition, this, context)); // context : valeur du noeud donc la feuille racine et chemin d'accès qui a fait cet appel
        }

        /// <summary>
        /// Verify for each child if this <see cref="AgentGroup"/> if  an 'old' element is still in the kid's container.
        /// <note>
        ///     Amas.RefreshChildren
        /// </note>
        /// </summary>
        /// <param name="childDefinition"></param>
        /// <param name="contextList"></param>
        public void RefreshChildren(AgentGroupDefinition childDefinition, List<object> contextList)
        {
            // Walks backwards so RemoveAt does not skip the next child.
            for (int c = this.Children.Count - 1; c >= 0; c--)
            {
                // Contexts are matched by reference, as List.Contains falls back to Equals, which
                // defaults to reference equality for most objects.
                if (!contextList.Contains(this.Children[c].ContextObject))
                {
                    this.Children[c].Release();
                    this.Children.RemoveAt(c);
                }
            }

            for (int contextIndex = 0; contextIndex < contextList.Count; contextIndex++)
            {
                // Check if the group must be added.
                if (this.Children.Find((AgentGroup match) => { return match.ContextObject == contextList[contextIndex]; }) == null)
                {
                    this.Children.Add(new AgentGroup(childDefinition, this, contextList[contextIndex]));
                }
            }
        }

        /// <summary>
        /// Returns the first agent with that name, or null.
        /// </summary>
        public Agent GetAgent(StaticString agentName) // method retrieve specific agent
        {
            for (int index = 0; index < this.agents.Count; index++) // parcourir l'ensemble des agent
            {
                if (this.agents[index].Name == agentName) // trouver l'agent correct
                {
                    return this.agents[index]; // action agent associé au nom
                }
            }

            return null;
        }

        public float GetAgentCriticityMaxIntensity(StaticString agentName)
        {
            Agent agent = null;

            for (int agentIndex = 0; agentIndex < this.agents.Count; agentIndex++)
            {
                if (this.agents[agentIndex].Name == agentName)
                {
                    agent = this.agents[agentIndex];
                    break;
                }
            }

            if (agent != null && agent.CriticityMax != null)
            {
                return agent.CriticityMax.Intensity;
            }

            // Also 0 when the agent exists but its maximum was reset, so the caller cannot tell
            // these cases apart.
            return 0.0f;
        }

        /// <summary>
        /// Load the configuration of this group and all it's children.
        /// </summary>
        public IEnumerator Initialize()
        {
            // Agents are created only once per group, but children are still visited so newly
            // added children get initialized.
            if (!this.initialized && this.agentGroupDefinition.Agents != null) // init agents définition 
            {
                for (int agentGroupIndex = 0; agentGroupIndex < this.agentGroupDefinition.Agents.Length; agentGroupIndex++) // for each agent in the definition agent
                {
                    AgentDefinition agentDefinition = this.agentGroupDefinition.Agents[agentGroupIndex];

                    if (string.IsNullOrEmpty(agentDefinition.AssemblyQualifiedName))
                    {
                        Diagnostics.LogError("Assembly qualified name is null for agent {0}.", agentDefinition.Name);
                        continue;
                    }

                    Agent agent = null;
                    try
                    {
                        // Trying to instanciate the types returned.
                        Type type = Type.GetType(agentDefinition.AssemblyQualifiedName);
                        if (type == null)
                        {
                            Diagnostics.LogError("Can't instantiate type {0}.", agentDefinition.AssemblyQualifiedName);
                            continue;
                        }

                        // nonPublic is true because Agent's constructor is protected.
                        agent = Activator.CreateInstance(type, true) as Agent;
                        if (agent == null)
                        {
                            Diagnostics.LogError("Can't instantiate type {0}.", agentDefinition.AssemblyQualifiedName);
                            continue;
                        }

                        agent.Initialize(agentDefinition, this);
                    }
                    catch (Exception e)
                    {
                        Diagnostics.LogError("Instantiate type {0} (for agent {3}) throw exception {1}.\n{2}", agentDefinition.AssemblyQualifiedName, e.Message, e.StackTrace, agentDefinition.Name);
                        // Rethrown after logging, which stops the coroutine; the failed agent is
                        // not added.
                        throw;
                    }

                    this.agents.Add(agent);
                }
            }

            // Call Initialize methods of children.
            for (int i = 0; i < this.Children.Count; i++)
            {
                AgentGroup child = this.Children[i];
                // Yields the child's enumerator so the caller's coroutine runner can step through
                // the whole tree.
                yield return child.Initialize();
            }

            // Set only after all children were visited; Reset refuses to run before this.
            this.initialized = true;
        }

        public IEnumerator Load()
        {
            for (int i = 0; i < this.agents.Count; i++)
            {
                Agent agent = this.agents[i];
                agent.Load();

                InfluenceDefinition[] definitions = agent.AgentDefinition.InfluencesReceived.InfluenceDefinitions;
                if (definitions == null)
                {
                    continue;
                }

                // Existing influences are removed first so reloading rebuilds the links instead of
                // doubling subscriptions; walking backwards keeps indices valid.
                if (agent.InfluenceList.Count > 0)
                {
                    for (int index = agent.InfluenceList.Count - 1; index >= 0; index--)
                    {
                        IInfluence influence = agent.InfluenceList[index];
                        agent.RemoveInfluence(influence);
                    }
                }

                AgentGroup.currentDestinationAgent = agent;
                for (int definitionIndex = 0; definitionIndex < definitions.Length; definitionIndex++)
                {
                    InfluenceDefinition influenceDefinition = definitions[definitionIndex]; // initialisation influence avec une path
                    // A missing path is treated as empty and passed to the navigator as such.
                    string path = influenceDefinition.Path ?? string.Empty;
                    AgentGroup.currentInfluenceDefinition = influenceDefinition;
                    Path<AgentGroup> influencePath = new Path<AgentGroup>(path); //methode path : construire l'influence avec l'agent. préparation pour les prochains agents.
                    // PathNavigator_Found is called for each group the path reaches and adds
                    // influences using the static fields set above.
                    AgentGroup.pathNavigator.Traverse(this, influencePath, 0); //	action du path. si on trouve une influence renseigné on vérifie que l'influence n'existe pas déja avec add influence	
                }
            }

            for (int i = 0; i < this.Children.Count; i++)
            {
                AgentGroup child = this.Children[i];
                yield return child.Load();
            }
        }

        public void SetAgentCurve(StaticString agentName, AnimationCurve curve)
        {
            Agent agent = this.GetAgent(agentName);
            if (agent != null)
            {
                // Replaces the curve without reloading it; Initialize or LoadCurve would overwrite
                // it later.
                agent.ConstraintCurve = curve;
                return;
            }

            Diagnostics.LogError("Agent '{0}' not found", agentName);
        }

        /// <summary>
        /// Remove a child related to the specified context.
        /// </summary>
        /// <param name="context">The context used to retrieve the child.</param>
        public void RemoveChild(object context)
        {
            for (int c = this.Children.Count - 1; c >= 0; c--) // parcourir l'ensemble des enfants
            {
                if (this.Children[c].ContextObject == context) // retrouver l'enfant associé au context en entrée
                {
                    this.Children[c].Release(); // le release out of memory
                    this.Children.RemoveAt(c); // le retirer du container
                }
            }
        }
        

        /// <summary>
        /// Release all ressources allocated by this group and all it's children.
        /// </summary>
        public virtual void Release()
        {
            for (int i = 0; i < this.agents.Count; i++)
            {
                Agent agent = this.agents[i];
                agent.Release();
            }

            for (int i = 0; i < this.Children.Count; i++)
            {
                AgentGroup child = this.Children[i];
                child.Release();
            }

            this.agents.Clear();
            this.Children.Clear();

            // Cleared so the static traversal state does not keep released agents alive.
            AgentGroup.currentDestinationAgent = null;
            AgentGroup.currentInfluenceDefinition = null;
        }

        /// <summary>
        /// Reset this group and all agents and children it contain.
        /// </summary>
        public virtual void Reset() //mise à neu des agents. pour une influence cela veut dire remise a neu de leur valeurs. criticité re set
        {
            // Requires Initialize to have completed, otherwise agents are still missing.
            if (!this.initialized)
            {
                Diagnostics.LogWarning("Can't reset the agent group {0} because it is not initialized.", this.Name);
                return;
            }

            // reset all agent
            for (int i = 0; i < this.agents.Count; i++)
            {
                Agent agent = this.agents[i];
                agent.Reset(); // einit de l'agent
            }

            for (int i = 0; i < this.Children.Count; i++) // reset all the groups
            {
                AgentGroup child = this.Children[i];
                child.Reset();
            }
        }

        /// <summary>
        /// Run once the computing of influences and agent's values.
        /// </summary>
        protected void RunOnce()
        {
            // A group's agents run before its children, so feedback from child agents reaches
            // parent agents only on the next run.
            for (int i = 0; i < this.agents.Count; i++)
            {
                Agent agent = this.agents[i];
                if (!agent.Enable)
                {
                    continue;
                }

                agent.Run();
            }

            for (int i = 0; i < this.Children.Count; i++)
            {
                AgentGroup child = this.Children[i];
                child.RunOnce(); // the child last method called
            }
        }

        #endregion

        #region Event Handler

        private static PathNavigator<AgentGroup>.Result PathNavigator_Found(AgentGroup agentGroupFound, int pathIndex)
        {
            // With DifferentAgentGroup set, the destination's own group is skipped and only other
            // groups on the path supply origins.
            if (AgentGroup.currentInfluenceDefinition.DifferentAgentGroup &&
                agentGroupFound == AgentGroup.currentDestinationAgent.ParentGroup)
            {
                return PathNavigator<AgentGroup>.Result.Continue;
            }

            Agent agentFound = agentGroupFound.agents.Find((Agent agent) => { return agent.AgentDefinition.Name == AgentGroup.currentInfluenceDefinition.OriginAgentReference; });
            if (agentFound == null)
            {
                Diagnostics.LogError("Agent {0} not found in agent group {1}.", AgentGroup.currentInfluenceDefinition.OriginAgentReference, agentGroupFound.agentGroupDefinition.Name);
                return PathNavigator<AgentGroup>.Result.Continue;
            }

            // One influence per origin agent; a second definition from the same origin is ignored.
            if (AgentGroup.currentDestinationAgent.InfluenceExist(agentFound))
            {
                return PathNavigator<AgentGroup>.Result.Continue;
            }

            AgentGroup.currentDestinationAgent.AddInfluence(agentFound, AgentGroup.currentDestinationAgent, AgentGroup.currentInfluenceDefinition);

            return PathNavigator<AgentGroup>.Result.Continue;
        }

        #endregion // Event Handler
    }
}
