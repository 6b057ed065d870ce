namespace Cyrotor.Unity.AI.Amas
{
    using System;
    using System.Collections.Generic;

    using Cyrotor.Unity.AI.Amas.AVT;
    using Cyrotor.Unity.Framework;

    using UnityEngine;

    using AnimationCurve = Cyrotor.Unity.Framework.AnimationCurve;

    /// <summary>
    /// Fonction transformant un inputs -> outputs
    /// </summary>
    public class Agent : IEquatable<Agent>
    {
        #region Fields

        /// <summary>
        /// Set only through the ParentGroup property, which also rebuilds Path.
        /// </summary>
        private AgentGroup parentGroup;

        private IAdaptativeValueTracker adaptativeValueTracker;

        /// <summary>
        /// Influences this agent receives. Each entry's Origin is the agent whose value it affects,
        /// and that origin is subscribed to InfluenceRefreshed.
        /// </summary>
        private List<IInfluence> influenceModule = new List<IInfluence>(); // déclarer influence

        #endregion // Fields

        #region Constructors

        protected Agent()
        {
            // Initialize later adds the agent's own entry first, so index 0 is its own criticity
            // until influences are added.
            this.CriticityList = new List<ICriticity>();
            this.Enable = true;
            // Starts as an empty criticity so SelectCriticityMax and Reset can write into it
            // without a null check.
            this.CriticityMax = new Criticity();
            this.ConstraintCurve = null;
        }

        #endregion

        #region Delegate

        #region Delegates

        /// <summary>
        /// Event called when the influence regarding this agent is refreshed. 
        /// </summary>
        public event InfluenceRefreshedEventHandler InfluenceRefreshed;

        // event fin de calcul d'une influence(agent origin, agent désination , intensité)

        public delegate void InfluenceRefreshedEventHandler(object sender, Agent owner, float intensity, float trend);

        #endregion // Delegates
        #endregion // Delegate

        #region Properties

        /// <summary>
        /// Must be assigned before ParentGroup, because the ParentGroup setter builds Path from
        /// Name, which reads this definition.
        /// </summary>
        public AgentDefinition AgentDefinition { get; private set; }

        /// <summary>
        /// Gets the constraint curve.
        /// </summary>
        /// <value>The constraint curve.</value>
        public AnimationCurve ConstraintCurve { get; set; }

        /// <summary>
        /// Liste de criticité envoyé aux autres agents (elle possede l'agent ainsi que la valeur de criticité qu'il envoie)
        /// </summary>
        public List<ICriticity> CriticityList { get; private set; }

        /// <summary>
        /// Reused every run; its fields are overwritten in place rather than replaced, so outside
        /// references to it see the latest selection.
        /// </summary>
        public ICriticity CriticityMax { get; private set; }

        /// <summary>
        /// Indicates whether this <see cref="Agent"/> is enable.
        /// </summary>
        /// <value><c>true</c> if enable; otherwise, <c>false</c>.</value>
        public bool Enable { get; protected set; }

        /// <summary>
        /// Gets the list of influence sent to this agent.
        /// </summary>
        /// <value>The influence list.</value>
        public List<IInfluence> InfluenceList
        {
            get
            {
                return this.influenceModule;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public StaticString Name
        {
            get
            {
                if (this.AgentDefinition == null || this.AgentDefinition.Name == null)
                {
                    return StaticString.Empty;
                }

                return this.AgentDefinition.Name;
            }
        }

        /// <summary>
        /// Gets the parent group.
        /// </summary>
        /// <value>The parent group.</value>
        public AgentGroup ParentGroup
        {
            get
            {
                return this.parentGroup;
            }

            private set
            {
                this.parentGroup = value;

                if (this.ParentGroup == null)
                {
                    this.Path = this.Name;
                }

                this.Path = string.Format("{0}/{1}", this.ParentGroup.Path, this.Name);
            }
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        public StaticString Path { get; private set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public float Value { get; protected set; }

        /// <summary>
        /// Value as it stood at the end of the last Run; NaN after Reset until Run completes.
        /// </summary>
        public float ValueFinal { get; protected set; }

        /// <summary>
        /// Gets the value init.
        /// </summary>
        /// <value>The value init.</value>
        public float ValueInit { get; protected set; }


        /// <summary>
        /// Superior limit of the agent value
        /// </summary>
        /// <value>The value max.</value>
        public float ValueMax { get; private set; }

        /// <summary>
        /// Inferior limit of the agent value
        /// </summary>
        /// <value>The value min.</value>
        public float ValueMin { get; private set; }

        /// <summary>
        /// Context of this agent.
        /// </summary>
        /// <value><c>The</c> object.</value>
        public object ContextObject
        {
            get
            {
                if (this.ParentGroup == null)
                {
                    return null;
                }

                return this.ParentGroup.ContextObject;
            }
        }

        #endregion // Properties

        #region Destructors

        /// <summary>
        /// Finalizes an instance of the <see cref="Agent"/> class.
        /// </summary>
        ~Agent()
        {
        }

        #endregion // Destructors

        #region Methods

        /// <summary>
        /// Add a criticity to an agent including itSelf
        /// </summary>
        public void AddCriticity(Agent agentDestinationOfInfluence) // c'est him qui calcule la criticité : les parametres envoye à l influence
        {
            // Intensity and trend start at zero, so this entry never wins SelectCriticityMax until
            // feedback or ComputeMyCriticity fills it.
            Criticity c = new Criticity(agentDestinationOfInfluence, 0.0f, 0.0f);
            this.CriticityList.Add(c);
        }

		/// <summary>
		/// Called on the destination agent. The destination stores the influence and raises
		/// InfluenceRefreshed towards agentOrigin, while agentOrigin gets a criticity entry keyed
		/// by the destination to receive it.
		/// </summary>
		public void AddInfluence(Agent agentOrigin, Agent agentDestination, InfluenceDefinition influenceDescription)
		{
			if (string.IsNullOrEmpty(influenceDescription.AssemblyQualifiedName))
			{
				Diagnostics.LogError("Assembly qualified name is null for influence {0}.", influenceDescription.GetType().ToString());
				return;
			}
			
			IInfluence influence = null;
			try
			{
				// Trying to instanciate the types returned.
				Type type = Type.GetType(influenceDescription.AssemblyQualifiedName);
				if (type == null)
				{
					Diagnostics.LogError("Can't instantiate type {0}.", influenceDescription.AssemblyQualifiedName);
					return;
				}

				// The type needs a public parameterless constructor; a type that is not an
				// IInfluence yields null and is only logged.
				influence = Activator.CreateInstance(type) as IInfluence;
				if (influence == null)
				{
					Diagnostics.LogError("Can't instantiate type {0}.", influenceDescription.AssemblyQualifiedName);
					return;
				}
				
				// Nothing is linked when Initialize returns false, so a rejected influence leaves
				// neither a subscription nor a criticity entry.
				if (influence.Initialize(agentOrigin, agentDestination, influenceDescription)) 
				{
					this.influenceModule.Add(influence);

					// Linking the influence to agent (abonné aux criticité des agent envoyer vers moi ) 
					this.InfluenceRefreshed += agentOrigin.OnInfluenceRefreshed;

					// The origin now keeps one slot per destination, filled by
					// OnInfluenceRefreshed when this destination back-propagates.
					agentOrigin.AddCriticity(agentDestination);
				}
			}
			catch (Exception e)
			{
				Diagnostics.LogError("Instantiate type {0} (for influence {3}) throw exception {1}.\n{2}", influenceDescription.AssemblyQualifiedName, e.Message, e.StackTrace, influenceDescription.GetType().ToString());
				// Logged with the definition details, then rethrown so the caller's load still
				// fails.
				throw;
			}
		}

        /// <summary>
        ///  compare context and path of an agent
        /// </summary>
        /// <param name="otherAgent"></param>
        /// <returns></returns>
        public bool Equals(Agent otherAgent)
        {
            if (otherAgent == null)
            {
                return false;
            }

            // @note: On compare les contextes car sinon le path suffi pas a le caractériser.
            return this.ContextObject == otherAgent.ContextObject && this.Path == otherAgent.Path;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="Agent"/>.
        /// </summary>
        /// <param name="obj">Obj comparade.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current <see cref="Agent"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // @note: Cette méthode est paramétrée pour être disponible et retourner le même type de résultat que sa version générique.

            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            Agent agent = (Agent)obj;

            // @note: On compare les contextes car sinon le path suffi pas a le caractériser.
            return this.ContextObject == agent.ContextObject && this.Path == agent.Path;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="GetHashCode()"/> is suitable for use in hashing algorithms and data structures such as a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Agent"/>.</returns>
        public override int GetHashCode()
        {
            int leftHashCode = this.ContextObject != null ? this.ContextObject.GetHashCode() : 0;
            int rightHashCode = this.Path != null ? this.Path.GetHashCode() : 0;
            // Built from the same two fields as Equals, so equal agents hash alike; a null context
            // or path counts as 0.
            return leftHashCode ^ rightHashCode;
        }

        /// <summary>
        /// Call recursively <see cref="GetRelativePath(AgentGroup)"/> until referenceGroup is no more the ParentGroup of current AgentGroup
        /// </summary>
        /// <param name="referenceGroup"></param>
        /// <returns></returns>
        public string GetRelativePath(AgentGroup referenceGroup)
        {
            // Each step up the reference group's parents prefixes "./"; a reference two levels
            // above the parent gives "././" plus the full Path.
            if (referenceGroup == null || this.ParentGroup == referenceGroup)
            {
                return this.Path;
            }

            return string.Format("./{0}", this.GetRelativePath(referenceGroup.Parent));
        }

        public string GetRelativePath(Agent referenceAgent)
        {
            if (referenceAgent == null)
            {
                throw new ArgumentNullException("referenceAgent");
            }

            // Uses Equals, so an agent from another context with the same path is not "this".
            if (this.Equals(referenceAgent))
            {
                return "this";
            }
            else if (this.ParentGroup == referenceAgent.ParentGroup) // comparaison d'objet ! car l'egalité est truee .
            {
                return this.Name;
            }
            else
            {
                return string.Format("{0}{1} ({2})", this.ParentGroup.IsRoot ? "./" : string.Empty, this.GetRelativePath(this.ParentGroup), this.ContextObject);
            }
        }

        public bool InfluenceExist(Agent source)
        {
            // c'est si la nouvelle influence provient d un autre agent
            return this.influenceModule.Exists((IInfluence match) => { return match.Origin.Equals(source); });
        }

        public virtual void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
        {
            if (agentDefinition == null)
            {
                throw new ArgumentNullException("agentDefinition");
            }

            if (parentGroup == null)
            {
                throw new ArgumentNullException("parentGroup");
            }

            // NaN marks "not yet computed" until Reset runs ComputeInitValue.
            this.ValueInit = float.NaN;
            this.Value = float.NaN;
            this.ValueFinal = float.NaN;

            this.AgentDefinition = agentDefinition;

            // @note: It's important that the parent group is set after the name
            // because of the way this property is handled.
            this.ParentGroup = parentGroup;

            this.ValueMin = agentDefinition.ValueMin;
            this.ValueMax = agentDefinition.ValueMax;

            // The curve and tracker depend on ValueMin, ValueMax and Path, so they must come after
            // those are set.
            this.LoadCurve(agentDefinition.AnimationCurveReference);
            this.CreateAdaptativeValueTracker(this.ValueMin, this.ValueMax);
            // The agent's own criticity must exist before ComputeMyCriticity, which fills only the
            // entry whose Origin equals this agent.
            this.AddCriticity(this); // for the current Agent criticity is his own criticity (the one from a != b) => set = 0
        }

        public virtual void Load()
        {
        }

        /// <summary>
        /// Load the animation curve specified as parameter.
        /// </summary>
        /// <param name="curveReference">The animation curve reference to load.</param>
        public void LoadCurve(StaticString curveReference)
        {
            AnimationCurve animationCurve = null;
            if (!StaticString.IsNullOrEmpty(curveReference))
            {
                var database = Databases.GetDatabase<AnimationCurve>(false);
                if (database != null)
                {
                    if (!database.TryGetValue(curveReference, out animationCurve))
                    {
                        // @note: UNHANDLED_EXCEPTION
                        Diagnostics.LogError("Can't retrieve the animation curve {0} in database.", curveReference);
                    }
                }
                else
                {
                    // @note: UNHANDLED_EXCEPTION
                    Diagnostics.LogError("Can't retrieve animation curve database.");
                }
            }

            // Reached both when no reference is given and when the lookup fails; a flat zero curve
            // makes the agent's own criticity always 0.
            if (animationCurve == null)
            {
                Diagnostics.LogWarning("Agent {0} has no curve defined. A default flat curve will be setted.", this.Path);
                animationCurve = new AnimationCurve(
                    "DefaultFlatCurve", 
                    new Keyframe[]
                        {
                            new Keyframe(0, 0.0f),
                            new Keyframe(1, 0.0f)   
                        });
            }

            this.ConstraintCurve = animationCurve;
        }

        public virtual void Release() // release all memory / clean method
        {
            // Each subscription is removed before the list is dropped so origins stop receiving
            // this agent's feedback.
            for (int i = 0; i < this.influenceModule.Count; i++)
            {
                IInfluence influence = this.influenceModule[i];
                this.InfluenceRefreshed -= influence.Origin.OnInfluenceRefreshed;
                influence.Release();
            }

            this.influenceModule.Clear();
            this.influenceModule = null;
            this.adaptativeValueTracker = null;
            this.CriticityList.Clear();
            this.CriticityList = null;
            this.CriticityMax = null;
            this.ConstraintCurve = null;
            this.parentGroup = null;
        }

        /// <summary>
        /// Remove an influence to an agent
        /// </summary>
        /// <param name="influence"></param>
        public void RemoveInfluence(IInfluence influence)
        {
            if (influence == null)
            {
                throw new ArgumentNullException("influence");
            }

            // Undoes AddInfluence in reverse: subscription off, origin's criticity slot for this
            // destination removed, then the influence released.
            this.influenceModule.Remove(influence);
            
            // Unlinking the influence to agent
            this.InfluenceRefreshed -= influence.Origin.OnInfluenceRefreshed;

            influence.Origin.RemoveCriticity(this);
            influence.Release();
        }

        /// <summary>
        /// Remove a criticity to an agent
        /// </summary>
        public void RemoveCriticity(Agent agentDestinationOfInfluence)
        {
            if (agentDestinationOfInfluence != null && this.CriticityList != null)
            {
                // Every entry for that destination is removed, duplicates included; a missing one
                // is a no-op.
                if (this.CriticityList.Exists((ICriticity match) => { return match.Origin.Equals(agentDestinationOfInfluence); }))
                {
                    this.CriticityList.RemoveAll((ICriticity match) => { return match.Origin.Equals(agentDestinationOfInfluence); });
                }
            }
        }

        /// <summary>
        /// Remet a neu l'agent
        /// </summary>
        public virtual void Reset()
        {
            try
            {
                this.ValueFinal = float.NaN;

                // Criticities are cleared so stale feedback from a previous session cannot pick
                // the first maximum.
                this.CriticityMax.Reset();

                for (int i = 0; i < this.CriticityList.Count; i++)
                {
                    this.CriticityList[i].Intensity = 0.0f;
                }

                this.ComputeInitValue();

                // Comparisons with NaN are false, so a NaN init value skips this clamp and is
                // handled by the next check.
                if (this.ValueInit < this.ValueMin || this.ValueInit > this.ValueMax)
                {
                    Diagnostics.LogWarning("The computed init value of agent {3} is out of range. {0} not in [{1},{2}].", this.ValueInit, this.ValueMin, this.ValueMax, this.Name);
                    this.ValueInit = Mathf.Clamp(this.ValueInit, this.ValueMin, this.ValueMax);
                }

                if (float.IsNaN(this.ValueInit))
                {
                    Diagnostics.LogError("The computed init value of agent {0} (context: {1}) is NaN it will be forced to 0.", this.Name, this.ContextObject != null ? this.ContextObject.ToString() : "null");
                    // Clamped so 0 is used only when it lies inside [ValueMin, ValueMax]; with a
                    // range of [5, 10] the init value becomes 5.
                    this.ValueInit = Mathf.Clamp(0.0f, this.ValueMin, this.ValueMax);
                }

                for (int i = 0; i < this.InfluenceList.Count; i++)
                {
                    this.InfluenceList[i].Reset();
                }

                this.Value = Mathf.Clamp(this.ValueInit, this.ValueMin, this.ValueMax);
                if (this.adaptativeValueTracker != null)
                {
                    // Seeds the tracker with the unclamped init value; it has already been clamped
                    // above unless it was NaN before being replaced.
                    this.adaptativeValueTracker.AdvancedAdaptativeValueTracker.Value = this.ValueInit;
                }

                this.Enable = true;
            }
            catch (Exception e)
            {
                Diagnostics.LogError("Agent error. {0}", e.ToString());
            }
        }

        /// <summary>
        /// Methode calcule le nouveau Objectif et la Value
        /// </summary>
        public void Run() // method beginning all the computations
        {
            // Order matters: own criticity needs the current value, the maximum needs every
            // criticity, and the tracker needs the maximum's trend.
            this.ComputeValue();
            this.ComputeMyCriticity();
            this.SelectCriticityMax();
            this.AdjustValueWithAdaptativeValueTracker();

            // @note: Don't move this action which involve the to propagate influence back before the ratio adjustment by considering 
            // adaptative value tracker. Else the influence will be calculated node ordered.
            this.ComputeInfluenceFeedback();

            this.ValueFinal = this.Value;
        }

        protected virtual void ComputeInitValue() // coputation of initial value wich have to be overiden
        {
            // Default start is 0; subclasses override to compute it, and Reset clamps the result
            // into the range.
            this.ValueInit = 0.0f;
        }

        protected virtual void ComputeValue()
        {
        }

        /// <summary>
        /// Compute a feedback with BackPropagate
        /// </summary>
        private void ComputeInfluenceFeedback()
        {
            // No origin means every criticity was near zero this run, so nothing is sent back.
            if (this.CriticityMax.Origin == null)
            {
                return;
            }

            for (int i = 0; i < this.influenceModule.Count; i++)
            {
                IInfluence influence = this.influenceModule[i];
                // Called once per influence, so an origin receiving several influences from this
                // agent is notified several times.
                this.RefreshInfluence(influence.Origin, this.CriticityMax); // refresh the influence value and adapt it to seminal values
            }
        }

        /// <summary>
        /// Calcul la criticité en fonction de la constraint curve et de la value de l'agent
        /// </summary>
        private void ComputeMyCriticity()
        {
            // Normalisation of the range of the Curve and Value
            // @note: range of curve is [0;1]
            float valueInCurveRange = Mathf.Clamp(this.Value, this.ValueMin, this.ValueMax);
            // Assumes ValueMax differs from ValueMin; equal bounds divide by zero.
            float length = this.ValueMax - this.ValueMin; 
            // Maps the value onto the curve's [0,1] input, e.g. min 0, max 200, value 50 gives
            // 0.25.
            valueInCurveRange = (valueInCurveRange - this.ValueMin) / length;

            float value = this.ConstraintCurve.Evaluate(valueInCurveRange); 
            // Samples 0.001 either side to estimate the slope on each side of the point.
            float valueBelow = this.ConstraintCurve.Evaluate(valueInCurveRange - 0.001f); 
            float valueAbove = this.ConstraintCurve.Evaluate(valueInCurveRange + 0.001f); 

            float deltaBelow = valueBelow - value;
            float deltaAbove = valueAbove - value;
             
            float slopeBelow = deltaBelow / -0.001f;
            float slopeAbove = deltaAbove / 0.001f;
            
            float trend = 0.0f;
            // Slopes of opposite sign mean a local peak or trough of the curve, where neither
            // direction helps, so trend stays 0.
            if (slopeBelow * slopeAbove < 0)
            {
                //@note: noise
                trend = 0.0f;
            }
            else if (((slopeBelow > 0) && (slopeAbove >= 0)) || ((slopeBelow >= 0) && (slopeAbove > 0)))
            {
                // decrease
                trend = -1.0f;
            }
            else if (((slopeBelow < 0) && (slopeAbove <= 0)) || ((slopeBelow <= 0) && (slopeAbove < 0)))
            {
                // increase
                trend = 1.0f;
            }

            // Only the intensity is clamped to [0,1]; the trend comes from the unclamped curve.
            value = Mathf.Clamp01(value);

            for (int i = 0; i < this.CriticityList.Count; i++)
            {
                var criticity = this.CriticityList[i];
                // Only the agent's own entry is updated here; the other entries come from
                // OnInfluenceRefreshed.
                if (criticity.Origin.Equals(this))
                {
                    criticity.Intensity = value;
                    criticity.Trend = trend;
                    break;
                }
            }
        }

        /// <summary>
        /// Adjust value of agent with adaptative value tracker
        /// </summary>
        private void AdjustValueWithAdaptativeValueTracker() // utilisation adaptative value tracker le ratio feedback,la value trop haute / basse, trop grande ou petit , constante
        {
            // Without a dominant criticity the value is left as ComputeValue produced it.
            if (this.CriticityMax.Origin == null)
            {
                return;
            }

            if (this.adaptativeValueTracker == null)
            {
                return;
            }

            // The tracker starts from the clamped current value, so a value pushed outside the
            // range by ComputeValue is pulled back in first.
            this.adaptativeValueTracker.AdvancedAdaptativeValueTracker.Value = Mathf.Clamp(this.Value, this.ValueMin, this.ValueMax);
            if (this.CriticityMax.Trend < 0)
            {
                this.adaptativeValueTracker.AdjustValue(AdaptativeValueTrackerFeedback.Lower);
            }

            if (this.CriticityMax.Trend > 0)
            {
                this.adaptativeValueTracker.AdjustValue(AdaptativeValueTrackerFeedback.Greater);
            }

            if (this.CriticityMax.Trend == 0)
            {
                this.adaptativeValueTracker.AdjustValue(AdaptativeValueTrackerFeedback.Good);
            }

            // The tracker's result becomes the value that Run stores in ValueFinal.
            this.Value = (float)this.adaptativeValueTracker.Value;
        }

        /// <summary>
        /// Create an adpative value tracker for this agent.
        /// </summary>
        /// <param name="valueMin"></param>
        /// <param name="valueMax"></param>
        private void CreateAdaptativeValueTracker(float valueMin, float valueMax)
        {
            if (this.AgentDefinition.DisableAdjustValueTracker)
            {
                return;
            }

            // Step bounds scale with the range: for [0, 100] the smallest step is 0.4 and the
            // largest 50.
            double lowerIntervalBound = (valueMax - valueMin) / 250.0f;
            double upperIntervalBound = (valueMax - valueMin) / 2.0;

            var builder = new AdaptativeValueTrackerBuilder();
            this.adaptativeValueTracker = builder.Build(valueMin, valueMax, lowerIntervalBound, upperIntervalBound); // ADAPTATIVE VALUE TRACKER VALUE BETWEEN MIN & MAX
        }

        /// <summary>
        /// Ecoute l'event de l'agent precedent si modif de criticité
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="owner"></param>
        /// <param name="influenceIntensity"></param>
        /// <param name="influenceTrend"></param>
        private void OnInfluenceRefreshed(object sender, Agent owner, float influenceIntensity, float influenceTrend)
        {
            Agent parentAgent = sender as Agent;
            // Every origin subscribed to this destination receives each raise, so only the agent
            // the feedback is addressed to keeps it.
            if (this.Equals(owner)) // comparateur context et path. l'influence   dont le maxCriticityval a changé
            {
                for (int i = 0; i < this.CriticityList.Count; i++)
                {
                    ICriticity criticity = this.CriticityList[i];
                    // Writes the slot created by AddCriticity for this destination; if none
                    // matches, the feedback is dropped.
                    if (criticity.Origin.Equals(sender as Agent))
                    {
                        criticity.Intensity = influenceIntensity;
                        criticity.Trend = influenceTrend;
                        break;
                    }
                }
            }
        }

        /// <see cref="InfluenceRefreshedEventHandler"/>
        private void RefreshInfluence(Agent agentOwner, ICriticity maxCriticity)
        {
            if (agentOwner == null)
            {
                throw new ArgumentNullException("agentOwner");
            }

            IInfluence influence = null;
            // The first influence from that origin is used.
            for (int i = 0; i < this.influenceModule.Count; i++)
            {
                if (this.influenceModule[i].Origin.Equals(agentOwner))
                {
                    influence = this.influenceModule[i];
                    break;
                }
            }

            if (influence == null)
            {
                Diagnostics.LogError("Influence Owner " + agentOwner.Path + "doens't exist ");
            }

            var refreshed = this.InfluenceRefreshed;
            if (refreshed != null && maxCriticity != null)
            {
                refreshed(this, agentOwner, influence.GetBackpropagationIntensity(maxCriticity), influence.GetBackpropagationTrend(maxCriticity));
            }
        }

        /// <summary>
        /// Select the criticity of biggest Value during processing
        /// </summary>
        private void SelectCriticityMax()
        {
            // Cannot be empty after Initialize, which always adds the agent's own entry.
            if (this.CriticityList.Count == 0)
            {
                return;
            }

            this.CriticityMax.Intensity = this.CriticityList[0].Intensity; // prendre la premier element
            this.CriticityMax.Trend = this.CriticityList[0].Trend;
            this.CriticityMax.Origin = this.CriticityList[0].Origin;
            for (int i = 1; i < this.CriticityList.Count; i++) // trouver la criticité donc l'intensité est le plus haut
            {
                ICriticity criticity = this.CriticityList[i];
                // Strictly greater, so on a tie the earlier entry (the agent's own at index 0) is
                // kept.
                if (criticity.Intensity > this.CriticityMax.Intensity)
                {
                    this.CriticityMax.Intensity = criticity.Intensity;
                    this.CriticityMax.Trend = criticity.Trend;
                    this.CriticityMax.Origin = criticity.Origin;
                }
            }

            // Near-zero maximums are cleared so Origin becomes null and the tracker and feedback
            // steps are skipped.
            if (Math.Abs(this.CriticityMax.Intensity) < float.Epsilon)
            {
                this.CriticityMax.Reset();
            }

            // Intensities are zeroed after selection, so each run counts only the feedback
            // received since the previous one.
            for (int i = 0; i < this.CriticityList.Count; i++)
            {
                this.CriticityList[i].Intensity = 0.0f;
            }
        }

        #endregion
    }
}
