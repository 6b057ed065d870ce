/*
 * Keeps one empire's domestic politics: a Senate, an Election, a map of Councils keyed by the GUID
 * of the entity that owns each one, and the list of population event modifiers that are running.
 * Each order type goes through two methods: a Preprocessor that checks the order, may fill in
 * generated GUIDs, and returns false to reject it, and an IEnumerator Processor that checks again
 * and then applies it. OnInitialize creates the Senate and Election, subscribes to events and
 * registers turn passes, most of which forward to the Senate. OnLoad, OnLoadGame and OnRelease
 * rebuild and tear down that state.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Agency;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Serialization;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Each attribute pairs an order type with a name, and the class defines one method pair for that
/// name: the name followed by Preprocessor returns bool, and the name followed by Processor returns
/// IEnumerator.
/// </summary>
[OrderProcessor(typeof(OrderActivateLaw), "ActivateLaw")]
[OrderProcessor(typeof(OrderApplyCouncilsElectionResult), "ApplyCouncilsElectionResult")]
[OrderProcessor(typeof(OrderApplyElectionAction), "ApplyElectionAction")]
[OrderProcessor(typeof(OrderApplySenateElectionResult), "ApplySenateElectionResult")]
[OrderProcessor(typeof(OrderCancelLaw), "CancelLaw")]
[OrderProcessor(typeof(OrderChooseNextElectionAction), "ChooseNextElectionAction")]
[OrderProcessor(typeof(OrderCreateOppositeSenator), "CreateOppositeSenator")]
[OrderProcessor(typeof(OrderExecuteSenatorInteraction_Assassinate), "ExecuteSenatorInteraction_Assassinate")]
[OrderProcessor(typeof(OrderExecuteSenatorInteraction_Dismiss), "ExecuteSenatorInteraction_Dismiss")]
[OrderProcessor(typeof(OrderExecuteSenatorInteraction_MakeACoup), "ExecuteSenatorInteraction_MakeACoup")]
[OrderProcessor(typeof(OrderExecuteSenatorInteraction_Seduce), "ExecuteSenatorInteraction_Seduce")]
[OrderProcessor(typeof(OrderSwapGovernment), "SwapGovernment")]
[OrderProcessor(typeof(OrderUpdateSenateElectionResult), "UpdateSenateElectionResult")]
    public class DepartmentOfDomesticAffairs : Agency
    {
        public static readonly StaticString TechnologyGovernmentGameplayDescriptorName = (StaticString)"TechnologyGovernmentGameplay";
        /// <summary>
        /// Shared by every instance because it is static. The first OnLoad that finds it null fills
        /// it through InitializeSimulationPaths, with one SimulationPath per politics name, and
        /// later loads reuse it.
        /// </summary>
        public static Dictionary<StaticString, SimulationPath> SimulationPathsPerPolitics;
        /// <summary>
        /// Starts as null in OnInitialize. Senate_OnGovernmentChanged replaces it when the active
        /// government resolves a survey process definition, and OnRelease disposes it.
        /// StartSurveyElectionProcess only warns while it is null.
        /// </summary>
        private ElectionProcess surveyElectionProcess;
        private DepartmentOfScience departmentOfScience;
        /// <summary>
        /// Latch for DepartmentOfScience_TechnologyUnlocked. Once it is true, later technology
        /// unlocks do not raise the government-gameplay event again for this instance.
        /// </summary>
        private bool privateGovernmentGameplayUnlocked;
        /// <summary>
        /// Running modifiers, with no duplicates as long as additions go through
        /// RegisterPopulationEventModifier. The end-of-turn passes walk it backwards and remove
        /// finished entries, and both dump methods sort it in place.
        /// </summary>
        private readonly List<PopulationEventModifier> populationEventModifiers = new List<PopulationEventModifier>();
        /// <summary>
        /// Two-level table built in OnLoad: source politics name, then target politics name, then
        /// the property name formed as source + "To" + target. With politics A and B it holds AToA,
        /// AToB, BToA and BToB.
        /// </summary>
        private readonly Dictionary<StaticString, Dictionary<StaticString, StaticString>> politicsMultiplierPropertyNames = new Dictionary<StaticString, Dictionary<StaticString, StaticString>>();
        /// <summary>
        /// Subscribed to in OnInitialize. OnRelease unsubscribes and clears the field only while
        /// the referenced service is still alive.
        /// </summary>
        private Cyrotor.WeakReference<IEventService> eventService;
        /// <summary>
        /// Keyed by the owner's GUID and saved through SerializeElements. AddCouncilTo and
        /// BindCouncilTo throw on a GUID that is already present, so each owner has at most one
        /// entry.
        /// </summary>
        private Dictionary<GameEntityGUID, Council> councils = new Dictionary<GameEntityGUID, Council>();

        public event EventHandler<ElectionCompletedEventArgs> OnElectionComplete;
        public event EventHandler<ElectionProcessingStateChangeEventArgs> OnElectionProcessingStateChange;

        /// <summary>
        /// Yields the dictionary values lazily. Adding or removing councils while a caller is still
        /// enumerating makes the Dictionary enumerator throw.
        /// </summary>
        public IEnumerable<Council> Councils
        {
            get
            {
                foreach (Council council in councils.Values)
                {
                    yield return council;
                }
            }
        }

        /// <summary>
        /// Resolves each council key through the entity repository when enumerated. Keys with no
        /// entity, or whose entity is not an ICouncilOwner, are skipped silently, so this can yield
        /// fewer items than CouncilCount. It needs GameEntityRepository, which OnInitialize sets
        /// and OnRelease clears.
        /// </summary>
        public IEnumerable<ICouncilOwner> CouncilOwners
        {
            get
            {
                foreach (GameEntityGUID guid in councils.Keys)
                {
                    IGameEntity entity;
                    if (GameEntityRepository.Target.TryGetValue(guid, out entity))
                    {
                        ICouncilOwner councilOwner = entity as ICouncilOwner;
                        if (councilOwner != null)
                        {
                            yield return councilOwner;
                        }
                    }
                }
            }
        }

        public int CouncilCount
        {
            get
            {
                return this.councils.Count;
            }
        }

        public Senate Senate { get; private set; }
        public Election Election { get; private set; }

        public ElectionProcess SurveyElectionProcess
        {
            get
            {
                return this.surveyElectionProcess;
            }
        }

        /// <summary>
        /// Reads an empire simulation property and rounds it to the nearest integer, so only values
        /// that round to 1 count as unlocked: 0.7 gives true, 1.6 rounds to 2 and gives false, 0.2
        /// gives false.
        /// </summary>
        public bool GovernmentGameplayUnlocked
        {
            get
            {
                return UnityEngine.Mathf.RoundToInt(this.empire.GetPropertyValue(SimulationProperties.Empire.GovernmentGameplayUnlocked)) == 1;
            }
        }

        /// <summary>
        /// Weak reference to the repository service. OnInitialize sets it and OnRelease sets it to
        /// null, so council and law lookups only work between those two calls.
        /// </summary>
        private Cyrotor.WeakReference<IGameEntityRepositoryService> GameEntityRepository { get; set; }

        private IDatabase<LawDefinition> LawDefinitionDatabase { get; set; }

        public DepartmentOfDomesticAffairs(Empire empire)
            : base(empire)
        {
        }

        #region Dump functions
        /// <summary>
        /// Writes one line per resolvable council, then the Senate's own dump indented by two
        /// spaces, then the modifiers. The modifiers are sorted in place, so the live list keeps
        /// the sorted order for the turn passes that walk it later.
        /// </summary>
        public override void DumpAsText(StringBuilder content, string indent)
        {
            foreach (Council council in this.Councils)
            {
                content.AppendFormat("{0}[Council#{1}] {2} representatives\r\n", indent, council.Owner.GUID, council.RepresentativesCount);
            }

            content.AppendFormat("{0}[Senate]\r\n", indent);
            this.Senate.DumpAsText(content, indent + "  ");

            content.AppendFormat("{0}[PopulationEventModifiers]\r\n", indent);
            populationEventModifiers.Sort();
            // The first variable holds the count taken once before the loop, and i walks from zero
            // to that count.
            for (int index = populationEventModifiers.Count, i = 0; i < index; i++)
            {
                // Modifiers without a definition are left out of the dump because their name
                // cannot be printed.
                if (populationEventModifiers[i].Definition == null)
                {
                    continue;
                }

                PopulationPoliticalScoreEventModifier modifier = populationEventModifiers[i] as PopulationPoliticalScoreEventModifier;
                if (modifier != null)
                {
                    // Political-score modifiers whose Power is zero, or smaller in magnitude than
                    // float.Epsilon, are left out. A Power of 0.0 is skipped, while 0.01 is
                    // printed together with its population-scaled power.
                    if (System.Math.Abs(modifier.Power) < float.Epsilon)
                    {
                        continue;
                    }

                    // The "R" format prints the float so that it parses back to the same value,
                    // which keeps dumps comparable digit for digit.
                    content.Append(indent + modifier.Definition.Name + ", " + modifier.Population.Name + ", " + modifier.PowerAccordingToPopulation.ToString("R") + "\r\n");
                }
                else
                {
                    PopulationEventModifier eventModifier = populationEventModifiers[i];
                    content.Append(indent + eventModifier.Definition.Name + ", " + eventModifier.Population.Name + "\r\n");
                }
            }
        }

        /// <summary>
        /// Produces a binary form of the same content as DumpAsText, using the same filters on
        /// modifiers. Sections are written back to back with no counts between them: the base
        /// bytes, then a GUID and a representative count per council, then the names of each
        /// modifier and, for political-score modifiers, the scaled power.
        /// </summary>
        public override byte[] DumpAsBytes()
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the
                // base dump is followed directly by the council entries.
                writer.Write(base.DumpAsBytes());

                foreach (var council in this.Councils)
                {
                    // The GUID is cast to UInt64 so that each council contributes a fixed eight
                    // bytes before its representative count.
                    writer.Write((UInt64)council.Owner.GUID);
                    writer.Write(council.RepresentativesCount);
                }


                // The same in-place sort as in DumpAsText. Both dumps therefore list modifiers in
                // the same order.
                populationEventModifiers.Sort();
                for (int index = populationEventModifiers.Count, i = 0; i < index; i++)
                {
                    if (populationEventModifiers[i].Definition == null)
                    {
                        continue;
                    }

                    PopulationPoliticalScoreEventModifier modifier = populationEventModifiers[i] as PopulationPoliticalScoreEventModifier;
                    if (modifier != null)
                    {
                        if (System.Math.Abs(modifier.Power) < float.Epsilon)
                        {
                            continue;
                        }

                        writer.Write(modifier.Definition.Name);
                        writer.Write(modifier.Population.Name);
                        writer.Write(modifier.PowerAccordingToPopulation);
                    }
                    else
                    {
                        PopulationEventModifier eventModifier = populationEventModifiers[i];
                        writer.Write(eventModifier.Definition.Name);
                        writer.Write(eventModifier.Population.Name);
                    }
                }
            }
            // MemoryStream.ToArray still returns the buffer after disposing the writer has closed
            // the stream, so copying here, after the using block, is valid.
            byte[] result = stream.ToArray();
            stream.Close();
            return result;
        }
        #endregion

        #region Serializable

        public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeAttributes(serializer, versionProvider);
        }

        /// <summary>
        /// The values returned by the serializer are stored back, so whatever it hands back
        /// replaces the current Senate and council map. The Senate element comes before the
        /// Councils element.
        /// </summary>
        public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            base.SerializeElements(serializer, versionProvider);
            this.Senate = serializer.SerializeElement<Senate>("Senate", this.Senate);
            this.councils = serializer.SerializeElement<GameEntityGUID, Council>("Councils", councils);
        }
        #endregion

        #region Order processors
        /// <summary>
        /// Checks that the law definition exists and that the Senate allows its activation, logging
        /// the failure flags it collects. It then generates the law's GUID and stores it on the
        /// order, so the processor creates the law under that GUID.
        /// </summary>
        private bool ActivateLawPreprocessor(OrderActivateLaw order)
        {
            LawDefinition lawDefinition;
            if (!this.LawDefinitionDatabase.TryGetValue(order.LawDefinitionName, out lawDefinition))
            {
                Diagnostics.LogError("Order preprocessing failed because law definition '{0}' could not be found.", order.LawDefinitionName);
                return false;
            }

            List<StaticString> failureFlags = new List<StaticString>();
            // CanActivateLaw fills failureFlags with the reasons for refusal. They are joined with
            // commas only for the warning text.
            if (!Senate.CanActivateLaw(Senate, lawDefinition, ref failureFlags))
            {
                Diagnostics.LogWarning("Order preprocessing failed because the law '{0}' is not activable (failureFlags={1}).", order.LawDefinitionName, string.Join(",", failureFlags.Select(s => s.ToString()).ToArray()));
                return false;
            }

            // The GUID is generated at preprocessing time and carried on the order. The processor
            // refuses to run if it is invalid.
            order.LawGUID = this.GameEntityRepository.Target.GenerateGUID();
            if (!order.LawGUID.IsValid)
            {
                Game.LogError("Order processing failed because no valid GUID could be generated.");
                return false;
            }

            return true;

        }

        /// <summary>
        /// Looks up the definition again and checks the GUID carried over from the preprocessor,
        /// then activates the law on the Senate and sends events. The event service is fetched
        /// through Services here rather than through the weak-reference field.
        /// </summary>
        private IEnumerator ActivateLawProcessor(OrderActivateLaw order)
        {
            LawDefinition lawDefinition;
            if (!this.LawDefinitionDatabase.TryGetValue(order.LawDefinitionName, out lawDefinition))
            {
                Diagnostics.LogError("Order processing failed because law definition '{0}' could not be found.", order.LawDefinitionName);
                yield break;
            }

            if (!order.LawGUID.IsValid)
            {
                Game.LogError("Order processor failed because the law GUID is not valid.");
                yield break;
            }

            this.Senate.ActivateLaw(lawDefinition, order.LawGUID);

            IEventService eventService = Services.GetService<IEventService>();
            // A forced activation raises EventForcedLawActivated instead of EventLawActivated, so
            // listeners can tell the two apart.
            if (order.IsForced)
            {
                eventService.Notify(new EventForcedLawActivated(this.Empire, lawDefinition));
            }
            else
            {
                eventService.Notify(new EventLawActivated(this.Empire, lawDefinition));
            }

            // The score event is sent only when the law definition names a score provider. A null
            // or empty reference sends nothing.
            if (!string.IsNullOrEmpty(lawDefinition.ScoreProviderReference))
            {
                eventService.Notify(new ScoreProviderEvent(this.Empire, lawDefinition.ScoreProviderReference));
            }
        }

        /// <summary>
        /// Every entry must resolve to an ICouncilOwner that has a council accepting the result.
        /// One bad entry rejects the whole order, and an empty list is accepted.
        /// </summary>
        private bool ApplyCouncilsElectionResultPreprocessor(OrderApplyCouncilsElectionResult order)
        {
            for (int i = 0; i < order.CouncilElectionResults.Count; ++i)
            {
                IGameEntity gameEntity;
                if (!this.GameEntityRepository.Target.TryGetValue(order.CouncilElectionResults[i].StarSystemGUID, out gameEntity))
                {
                    Diagnostics.LogError("Order preprocessing failed because the election result's game entity could not be found.");
                    return false;
                }

                ICouncilOwner starSystem = gameEntity as ICouncilOwner;
                if (starSystem == null)
                {
                    Diagnostics.LogError("Order preprocessing failed because the election result's game entity was not an ICouncilOwner.");
                    return false;
                }
                // The council comes from the owner's own GetCouncil, not from this class's
                // councils map.
                Council council = starSystem.GetCouncil();
                if (council == null)
                {
                    Diagnostics.LogError("Order preprocessing failed because the election result's StarSystem did not define a valid Council.");
                    return false;
                }

                Senate.ElectionResultCode errorCode = council.IsElectionResultValid(order.CouncilElectionResults[i].ElectionResult);
                if (errorCode != Senate.ElectionResultCode.Ok)
                {
                    Diagnostics.LogError("Order preprocessing failed because the election result was not valid (result={0}).", errorCode);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Parses each council result in list order. On the first entry that fails to resolve, it
        /// stops: entries already parsed stay applied, and the election state is not advanced.
        /// </summary>
        private IEnumerator ApplyCouncilsElectionResultProcessor(OrderApplyCouncilsElectionResult order)
        {
            for (int i = 0; i < order.CouncilElectionResults.Count; ++i)
            {
                IGameEntity gameEntity;
                if (!this.GameEntityRepository.Target.TryGetValue(order.CouncilElectionResults[i].StarSystemGUID, out gameEntity))
                {
                    Diagnostics.LogWarning("Order preprocessing failed because the election result's game entity could not be found.");
                    yield break;
                }

                ICouncilOwner starSystem = gameEntity as ICouncilOwner;
                if (starSystem == null)
                {
                    Diagnostics.LogWarning("Order preprocessing failed because the election result's game entity was not a ColonizedStarSystem.");
                    yield break;
                }
                Council council = starSystem.GetCouncil();
                if (council == null)
                {
                    Diagnostics.LogWarning("Order preprocessing failed because the election result's StarSystem did not define a valid Council.");
                    yield break;
                }
                council.ParseElectionResult(order.CouncilElectionResults[i].ElectionResult, true);
            }

            // Runs only after every entry has been parsed. An empty result list still moves the
            // election to ProcessedCouncilElections.
            this.Election.ChangeState(Election.ElectionProcessingState.ProcessedCouncilElections);
        }

        /// <summary>
        /// Accepts the order only for a known election action, only while the election is in
        /// SelectingElectionAction, and only if the Senate allows the action. The processor leaves
        /// that state once it succeeds, so at most one action is applied per selection phase.
        /// </summary>
        private bool ApplyElectionActionPreprocessor(OrderApplyElectionAction order)
        {
            Game.AssertNotNull(order);
            if (StaticString.IsNullOrEmpty(order.ElectionActionName))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid ElectionActionName", this.empire, order.GetType());
                return false;
            }

            IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>();
            ElectionActionDefinition electionActionDefinition;
            if (!database.TryGetValue(order.ElectionActionName, out electionActionDefinition))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ElectionAction #{2}", this.empire, order.GetType(), order.ElectionActionName);
                return false;
            }

            if (this.Election.CurrentElectionProcessingState != Election.ElectionProcessingState.SelectingElectionAction)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the ElectionAction has already been selected.", this.empire, order.GetType());
                return false;
            }

            if (!Senate.CanApplyElectionAction(this.Senate, electionActionDefinition, null))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot apply ElectionAction on context", this.empire, order.GetType());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Steps run in order: validate, pay every cost, apply effects, record the action info,
        /// advance the state, count money-based actions against the chosen politics, notify. If a
        /// cost transfer fails, the coroutine stops before any effect is applied, but costs already
        /// transferred earlier in the loop are not returned.
        /// </summary>
        private IEnumerator ApplyElectionActionProcessor(OrderApplyElectionAction order)
        {
            Game.AssertNotNull(order);
            order.Log();

            if (StaticString.IsNullOrEmpty(order.ElectionActionName))
            {
                Game.LogError("Processor failed because the election action name is unset.");
                yield break;
            }

            IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>();
            PoliticsDefinition selectedPoliticsDefinition = null;
            // PoliticsName is optional. When it is empty, no politics is selected. When it is set
            // but not found, the order aborts.
            if (!StaticString.IsNullOrEmpty(order.PoliticsName) && !politicsDatabase.TryGetValue(order.PoliticsName, out selectedPoliticsDefinition))
            {
                Game.LogError("Processor failed because the politics could not be found in database.");
                yield break;
            }

            IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>();
            ElectionActionDefinition electionActionDefinition;
            if (!database.TryGetValue(order.ElectionActionName, out electionActionDefinition))
            {
                Game.LogError("Processor failed because the election action could not be found in database.");
                yield break;
            }

            if (!Senate.CanApplyElectionAction(this.Senate, electionActionDefinition, null))
            {
                Game.LogError("Processor failed because the election action cannot be applied on context.");
                yield break;
            }

            DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(departmentOfTheTreasury);

            if (electionActionDefinition.Costs != null)
            {
                for (int index = 0; index < electionActionDefinition.Costs.Length; ++index)
                {
                    ICost cost = electionActionDefinition.Costs[index];
                    // Each cost is adjusted by GetProductionCostWithBonus for the Senate, then
                    // transferred as a negative amount from the Senate. A cost that computes to 10
                    // becomes a transfer of -10.
                    float amount = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.Senate, electionActionDefinition, cost);
                    if (!departmentOfTheTreasury.TryTransferResources(this.Senate, cost.ResourceName, -amount))
                    {
                        Game.LogError("Processor failed because the election action cost could be be transfered.");
                        yield break;
                    }
                }
            }

            // The outcome returned by ApplyEffects is kept on the ElectionActionInfo, which is
            // created just below.
            ElectionActionOutcome.OutcomeResult outcomeResult = electionActionDefinition.ApplyEffects(this.Senate);
            this.Election.ElectionActionInfo = new ElectionActionInfo(electionActionDefinition, selectedPoliticsDefinition);
            this.Election.ElectionActionInfo.OutcomeResult = outcomeResult;
            // Moving to SelectedElectionAction makes the preprocessor reject any further
            // ApplyElectionAction order in this phase.
            this.Election.ChangeState(Election.ElectionProcessingState.SelectedElectionAction);

            // The per-politics counter is updated only when a politics was chosen, the action has
            // a target type other than None, and at least one of its costs is paid in EmpireMoney.
            if (this.Election.ElectionActionInfo.SelectedPolitics != null && electionActionDefinition.Target != ElectionActionDefinition.TargetType.None)
            {
                bool usesMoney = false;
                if (electionActionDefinition.Costs != null)
                {
                    for (int index = 0; index < electionActionDefinition.Costs.Length; ++index)
                    {
                        if (electionActionDefinition.Costs[index].ResourceName == DepartmentOfTheTreasury.Resources.EmpireMoney)
                        {
                            usesMoney = true;
                            break;
                        }
                    }
                }

                if (usesMoney)
                {
                    // The property name is the template filled in with the selected politics name.
                    // Its current value is read, increased by one and written back as the base
                    // value, so 2 becomes 3, and Refresh recomputes the empire's properties.
                    string propertyName = string.Format(SimulationProperties.Empire.MoneyBasedElectionActionsOnPolitics, this.Election.ElectionActionInfo.SelectedPolitics.Name);
                    float usedAgainst = empire.GetPropertyValue(propertyName);
                    usedAgainst++;
                    empire.SetPropertyBaseValue(propertyName, usedAgainst);
                    empire.Refresh();
                }
            }

            IEventService eventService = Services.GetService<IEventService>();
            if (eventService != null)
            {
                eventService.Notify(new EventElectionActionApplied(this.empire, electionActionDefinition));
            }
        }

        /// <summary>
        /// A null result throws instead of returning false. Otherwise the result must be valid for
        /// the Senate. Each candidate then gets a newly generated GUID, and the first invalid GUID
        /// rejects the order. Unlike other preprocessors, this one already writes the result into
        /// the Election before returning true.
        /// </summary>
        private bool ApplySenateElectionResultPreprocessor(OrderApplySenateElectionResult order)
        {
            if (order.ElectionResult == null)
            {
                throw new NullReferenceException("Election result is null.");
            }
            if (this.Senate == null)
            {
                Diagnostics.LogError("The empire does not have a senate.");
                return false;
            }
            Senate.ElectionResultCode errorCode = this.Senate.IsElectionResultValid(order.ElectionResult);
            if (errorCode != Senate.ElectionResultCode.Ok)
            {
                Diagnostics.LogError("Election result is invalid (result={0}).", errorCode);
                return false;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            for (int i = 0; i < order.ElectionResult.CandidatesCount; ++i)
            {
                ElectionResult.CandidateData candidate = order.ElectionResult.Candidates[i];
                candidate.GUID = gameEntityRepositoryService.GenerateGUID();
                if (!candidate.GUID.IsValid)
                {
                    Game.LogError("Preprocessor failed because the generated GUID is not valid.");
                    return false;
                }
            }
            // The result is stored on the Election at preprocessing time, and the processor stores
            // it again before parsing it.
            this.Election.OverwriteSenateElectionResult(order.ElectionResult);

            return true;
        }

        /// <summary>
        /// Stores the result, has the Senate parse it with the flag set to true, and then advances
        /// the election to ProcessedSenateElections. Compare UpdateSenateElectionResultProcessor,
        /// which parses with false and changes no state.
        /// </summary>
        private IEnumerator ApplySenateElectionResultProcessor(OrderApplySenateElectionResult order)
        {
            if (order.ElectionResult == null)
            {
                throw new NullReferenceException("Election result is null.");
            }
            if (this.Senate == null)
            {
                Diagnostics.LogError("The empire does not have a senate.");
                yield break;
            }

            this.Election.OverwriteSenateElectionResult(order.ElectionResult);
            this.Senate.ParseElectionResult(order.ElectionResult, true);
            this.Election.ChangeState(Election.ElectionProcessingState.ProcessedSenateElections);
        }

        /// <summary>
        /// Validates the GUID, the entity and its type, then asks the Senate whether the law can be
        /// cancelled, respecting CanStopForced. A refusal is overridden when the only failure flag
        /// is FailureCost and the order does not come from user interaction.
        /// </summary>
        private bool CancelLawPreprocessor(OrderCancelLaw order)
        {
            if (!order.LawGUID.IsValid)
            {
                Game.LogWarning("Order preprocessor failed because the law GUID is not valid.");
                return false;
            }

            IGameEntity gameEntity;
            if (!this.GameEntityRepository.Target.TryGetValue(order.LawGUID, out gameEntity))
            {
                Game.LogWarning("Order preprocessor failed because the law entity (#{0}) could not be retrieved from the repository.", order.LawGUID);
                return false;
            }

            ActiveLaw law = gameEntity as ActiveLaw;
            if (law == null)
            {
                Game.LogWarning("Order preprocessor failed because the law entity is not of type ActiveLaw.");
                return false;
            }

            List<StaticString> failureFlags = new List<StaticString>();
            if (!Senate.CanCancelLaw(this.Senate, law, order.CanStopForced, ref failureFlags))
            {
                // Examples: flags [FailureCost] from a quest pass; [FailureCost] from user
                // interaction fail; [FailureCost, any other flag] fail whatever the source; any
                // single flag other than FailureCost fails.
                if (failureFlags.Count != 1 || failureFlags[0] != ActiveLaw.Tags.FailureCost || order.FromUserInteraction) // Order from a quest does not require credits.
                {
                    Diagnostics.LogWarning("Order preprocessing failed because the law is not cancelable (failureFlags={0}).", string.Join(",", failureFlags.Select(s => s.ToString()).ToArray()));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Repeats the preprocessor's lookups and logs errors instead of warnings when they fail,
        /// then cancels the law.
        /// </summary>
        private IEnumerator CancelLawProcessor(OrderCancelLaw order)
        {
            if (!order.LawGUID.IsValid)
            {
                Game.LogError("Order processor failed because the law GUID is not valid.");
                yield break;
            }

            IGameEntity gameEntity;
            if (!this.GameEntityRepository.Target.TryGetValue(order.LawGUID, out gameEntity))
            {
                Game.LogError("Order processor failed because the law entity could not be retrieved from the repository.");
                yield break;
            }

            ActiveLaw law = gameEntity as ActiveLaw;
            if (law == null)
            {
                Game.LogError("Order processor failed because the law entity is not of type ActiveLaw.");
                yield break;
            }

            // RaiseGuiEvent is passed on to the senate, while RaiseQuestEvent only decides the
            // EventLawAbrogated notification below. The definition is read first: cancelling
            // disposes the law.
            LawDefinition lawDefinition = law.LawDefinition;
            this.Senate.CancelLaw(law, order.FromUserInteraction, order.CanStopForced, order.RaiseGuiEvent);
            if (order.RaiseQuestEvent)
            {
                IEventService eventService = Services.GetService<IEventService>();
                if (eventService != null)
                {
                    eventService.Notify(new EventLawAbrogated(empire, lawDefinition));
                }
            }
        }

        /// <summary>
        /// Runs the same name, database and applicability checks as ApplyElectionActionPreprocessor
        /// but without the election-state check, so the next action can be chosen in any state.
        /// </summary>
        private bool ChooseNextElectionActionPreprocessor(OrderChooseNextElectionAction order)
        {
            if (StaticString.IsNullOrEmpty(order.ElectionActionName))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid ElectionActionName", this.empire, order.GetType());
                return false;
            }

            IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>();
            ElectionActionDefinition electionActionDefinition;
            if (!database.TryGetValue(order.ElectionActionName, out electionActionDefinition))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ElectionAction #{2}", this.empire, order.GetType(), order.ElectionActionName);
                return false;
            }

            if (!Senate.CanApplyElectionAction(this.Senate, electionActionDefinition, null))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot apply ElectionAction on context", this.empire, order.GetType());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only records the chosen action and optional politics as NextElectionActionInfo. Nothing
        /// is paid and no effect is applied here. A missing definition stops the coroutine without
        /// logging.
        /// </summary>
        private IEnumerator ChooseNextElectionActionProcessor(OrderChooseNextElectionAction order)
        {
            IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>();
            ElectionActionDefinition electionActionDefinition;
            if (!database.TryGetValue(order.ElectionActionName, out electionActionDefinition))
            {
                yield break;
            }

            IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>();
            PoliticsDefinition selectedPoliticsDefinition = null;
            if (!StaticString.IsNullOrEmpty(order.PoliticsName) && !politicsDatabase.TryGetValue(order.PoliticsName, out selectedPoliticsDefinition))
            {
                Game.LogError("Processor failed because the politics could not be found in database.");
                yield break;
            }

            this.Election.NextElectionActionInfo = new ElectionActionInfo(electionActionDefinition, selectedPoliticsDefinition);
        }

        /// <summary>
        /// Always accepts the order and only generates the senator GUID. Its validity is checked by
        /// the processor.
        /// </summary>
        private bool CreateOppositeSenatorPreprocessor(OrderCreateOppositeSenator order)
        {
            order.SenatorGUID = this.GameEntityRepository.Target.GenerateGUID();
            return true;
        }

        /// <summary>
        /// Picks a reference politics and creates one senator of the politics opposed to it, then
        /// unlocks that opposed politics. The reference is the prime senator's politics when there
        /// is one; otherwise it is the politics with the highest score in the Senate's last
        /// election snapshot.
        /// </summary>
        private IEnumerator CreateOppositeSenatorProcessor(OrderCreateOppositeSenator order)
        {
            Game.Log(order.ToString());

            if (!order.SenatorGUID.IsValid)
            {
                Game.LogError("Order processor failed because the SenatorGUID is not valid.");
                yield break;
            }

            IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>();
            if (politicsDatabase == null)
            {
                Game.LogError("Order processor failed because the PoliticsDefinition database is not valid.");
                yield break;
            }

            // A missing Senate throws, unlike the other checks in this coroutine, which log and
            // stop.
            if (this.Senate == null)
            {
                throw new ArgumentNullException("senate");
            }

            PoliticsDefinition politicsDefinition = null;
            if (this.Senate.PrimeSenator != null)
            {
                politicsDefinition = this.Senate.PrimeSenator.Politics;
            }
            else
            {
                float bestPoliticalScore = 0f;
                StaticString currentPoliticsName = StaticString.Empty;
                foreach (ElectionSnapshot.PoliticalScore politicalScore in this.Senate.LastElectionSnapshot)
                {
                    // The comparison is >=, so on a tie the later entry wins. Scores A 0.3, B 0.5,
                    // C 0.5 select C. The scan starts from 0, so a negative score is never
                    // selected.
                    if (politicalScore.Score >= bestPoliticalScore)
                    {
                        currentPoliticsName = politicalScore.PoliticsName;
                        bestPoliticalScore = politicalScore.Score;
                    }
                }
                // The winning name is mapped back to a definition by scanning the Senate's
                // PoliticsDefinitions. If nothing matches, politicsDefinition stays null and the
                // coroutine logs and stops.
                for (int i = 0; i < this.Senate.PoliticsDefinitions.Length; i++)
                {
                    if (this.Senate.PoliticsDefinitions[i].Name == currentPoliticsName)
                    {
                        politicsDefinition = this.Senate.PoliticsDefinitions[i];
                        break;
                    }
                }
            }

            if (politicsDefinition == null)
            {
                Game.LogError("Order processor failed because no politics could be chosen.");
                yield break;
            }

            // The senator is created from the opposed definition with 1 and true, and
            // UnlockPolitics then receives that same opposed definition.
            this.Senate.CreateSenator(order.SenatorGUID, politicsDefinition.OpposedPoliticsDefinition, 1, true);
            this.Senate.UnlockPolitics(politicsDefinition.OpposedPoliticsDefinition, false, false);
        }

        /// <summary>
        /// Shared pattern of the four senator interactions: valid GUID, entity found in the
        /// repository, entity is a Senator, interaction definition found, Senate allows the
        /// interaction, and the interaction's own PreProcess accepts it. A missing interaction
        /// definition returns false without logging.
        /// </summary>
        private bool ExecuteSenatorInteraction_AssassinatePreprocessor(OrderExecuteSenatorInteraction_Assassinate order)
        {
            if (!order.TargetedSenator.IsValid)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator GUID is not valid.");
                return false;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(order.TargetedSenator, out gameEntity))
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator cannot be found in the repository.");
                return false;
            }

            Senator targetedSenator = gameEntity as Senator;
            if (targetedSenator == null)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator entity is not a character.");
                return false;
            }

            IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>();
            SenatorInteractionDefinition interaction;
            if (!database.TryGetValue(OrderExecuteSenatorInteraction_Assassinate.SenatorInteractionName, out interaction))
            {
                return false;
            }

            List<StaticString> failureFlags = new List<StaticString>();
            if (!Senate.CanExecuteSenatorInteraction(this.Senate, targetedSenator, interaction, ref failureFlags))
            {
                Diagnostics.LogError("Order preprocessing failed because the interaction cannot be executed.");
                return false;
            }

            // PreProcess receives the order by ref through a local variable of type Order. Changes
            // made to the object are seen on the order, but a new reference assigned by PreProcess
            // stays in the local variable.
            Order preProcessOrder = order;
            if (!interaction.PreProcess(this.empire, targetedSenator, ref preProcessOrder))
            {
                Diagnostics.LogError("Order preprocessing failed during execution.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the target lookups, then hands the empire, the senator and the order to the
        /// interaction's Process. A false result is logged and ends the coroutine.
        /// </summary>
        private IEnumerator ExecuteSenatorInteraction_AssassinateProcessor(OrderExecuteSenatorInteraction_Assassinate order)
        {
            if (!order.TargetedSenator.IsValid)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator GUID is not valid.");
                yield break;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(order.TargetedSenator, out gameEntity))
            {
                Diagnostics.LogError("Order processing failed because the targeted senator cannot be found in the repository.");
                yield break;
            }

            Senator targetedSenator = gameEntity as Senator;
            if (targetedSenator == null)
            {
                Diagnostics.LogError("Order processing failed because the targeted senator entity is not a character.");
                yield break;
            }

            IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>();
            SenatorInteractionDefinition interaction;
            bool found = database.TryGetValue(OrderExecuteSenatorInteraction_Assassinate.SenatorInteractionName, out interaction);

            if (!interaction.Process(this.empire, targetedSenator, order))
            {
                Diagnostics.LogError("Order processing failed during execution.");
                yield break;
            }
        }

        /// <summary>
        /// Same checks as the Assassinate preprocessor, but looked up with the Dismiss interaction
        /// name.
        /// </summary>
        private bool ExecuteSenatorInteraction_DismissPreprocessor(OrderExecuteSenatorInteraction_Dismiss order)
        {
            if (!order.TargetedSenator.IsValid)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator GUID is not valid.");
                return false;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(order.TargetedSenator, out gameEntity))
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator cannot be found in the repository.");
                return false;
            }

            Senator targetedSenator = gameEntity as Senator;
            if (targetedSenator == null)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator entity is not a character.");
                return false;
            }

            IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>();
            SenatorInteractionDefinition interaction;
            if (!database.TryGetValue(OrderExecuteSenatorInteraction_Dismiss.SenatorInteractionName, out interaction))
            {
                return false;
            }

            List<StaticString> failureFlags = new List<StaticString>();
            if (!Senate.CanExecuteSenatorInteraction(this.Senate, targetedSenator, interaction, ref failureFlags))
            {
                Diagnostics.LogError("Order preprocessing failed because the interaction cannot be executed.");
                return false;
            }

            Order preProcessOrder = order;
            if (!interaction.PreProcess(this.empire, targetedSenator, ref preProcessOrder))
            {
                Diagnostics.LogError("Order preprocessing failed during execution.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the Assassinate processor, with extra requirements when the order reports
        /// success.
        /// </summary>
        private IEnumerator ExecuteSenatorInteraction_DismissProcessor(OrderExecuteSenatorInteraction_Dismiss order)
        {
            if (!order.TargetedSenator.IsValid)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator GUID is not valid.");
                yield break;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(order.TargetedSenator, out gameEntity))
            {
                Diagnostics.LogError("Order processing failed because the targeted senator cannot be found in the repository.");
                yield break;
            }

            Senator targetedSenator = gameEntity as Senator;
            if (targetedSenator == null)
            {
                Diagnostics.LogError("Order processing failed because the targeted senator entity is not a character.");
                yield break;
            }

            // On a successful order, the replacement senator's GUID, politics, personality and
            // affinity must all be set on the order before Process runs. Nothing in this class
            // sets them; it only checks them. An order that did not succeed skips these checks.
            if (order.Success)
            {
                if (!order.NewSenatorGUID.IsValid)
                {
                    Diagnostics.LogError("Order processing failed because the new senator GUID is not valid.");
                    yield break;
                }
                if (StaticString.IsNullOrEmpty(order.NewSenatorPolitics))
                {
                    Diagnostics.LogError("Order processing failed because the new senator politics is unset.");
                    yield break;
                }
                if (StaticString.IsNullOrEmpty(order.NewSenatorPersonality))
                {
                    Diagnostics.LogError("Order processing failed because the new senator personality is unset.");
                    yield break;
                }
                if (StaticString.IsNullOrEmpty(order.NewSenatorAffinity))
                {
                    Diagnostics.LogError("Order processing failed because the new senator affinity is unset.");
                    yield break;
                }
            }

            IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>();
            SenatorInteractionDefinition interaction;
            bool found = database.TryGetValue(OrderExecuteSenatorInteraction_Dismiss.SenatorInteractionName, out interaction);

            if (!interaction.Process(this.empire, targetedSenator, order))
            {
                Diagnostics.LogError("Order processing failed during execution.");
                yield break;
            }
        }

        /// <summary>
        /// Same checks as the other interaction preprocessors, looked up with the MakeACoup
        /// interaction name.
        /// </summary>
        private bool ExecuteSenatorInteraction_MakeACoupPreprocessor(OrderExecuteSenatorInteraction_MakeACoup order)
        {
            if (!order.TargetedSenator.IsValid)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator GUID is not valid.");
                return false;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(order.TargetedSenator, out gameEntity))
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator cannot be found in the repository.");
                return false;
            }

            Senator targetedSenator = gameEntity as Senator;
            if (targetedSenator == null)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator entity is not a character.");
                return false;
            }

            IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>();
            SenatorInteractionDefinition interaction;
            if (!database.TryGetValue(OrderExecuteSenatorInteraction_MakeACoup.SenatorInteractionName, out interaction))
            {
                return false;
            }

            List<StaticString> failureFlags = new List<StaticString>();
            if (!Senate.CanExecuteSenatorInteraction(this.Senate, targetedSenator, interaction, ref failureFlags))
            {
                Diagnostics.LogError("Order preprocessing failed because the interaction cannot be executed.");
                return false;
            }

            Order preProcessOrder = order;
            if (!interaction.PreProcess(this.empire, targetedSenator, ref preProcessOrder))
            {
                Diagnostics.LogError("Order preprocessing failed during execution.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the targeted senator again and passes the order to the MakeACoup interaction's
        /// Process.
        /// </summary>
        private IEnumerator ExecuteSenatorInteraction_MakeACoupProcessor(OrderExecuteSenatorInteraction_MakeACoup order)
        {
            if (!order.TargetedSenator.IsValid)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator GUID is not valid.");
                yield break;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(order.TargetedSenator, out gameEntity))
            {
                Diagnostics.LogError("Order processing failed because the targeted senator cannot be found in the repository.");
                yield break;
            }

            Senator targetedSenator = gameEntity as Senator;
            if (targetedSenator == null)
            {
                Diagnostics.LogError("Order processing failed because the targeted senator entity is not a character.");
                yield break;
            }
            IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>();
            SenatorInteractionDefinition interaction;
            bool found = database.TryGetValue(OrderExecuteSenatorInteraction_MakeACoup.SenatorInteractionName, out interaction);

            if (!interaction.Process(this.empire, targetedSenator, order))
            {
                Diagnostics.LogError("Order processing failed during execution.");
                yield break;
            }
        }

        /// <summary>
        /// Same checks as the other interaction preprocessors, looked up with the Seduce
        /// interaction name.
        /// </summary>
        private bool ExecuteSenatorInteraction_SeducePreprocessor(OrderExecuteSenatorInteraction_Seduce order)
        {
            if (!order.TargetedSenator.IsValid)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator GUID is not valid.");
                return false;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(order.TargetedSenator, out gameEntity))
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator cannot be found in the repository.");
                return false;
            }

            Senator targetedSenator = gameEntity as Senator;
            if (targetedSenator == null)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator entity is not a character.");
                return false;
            }

            IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>();
            SenatorInteractionDefinition interaction;
            if (!database.TryGetValue(OrderExecuteSenatorInteraction_Seduce.SenatorInteractionName, out interaction))
            {
                return false;
            }

            List<StaticString> failureFlags = new List<StaticString>();
            if (!Senate.CanExecuteSenatorInteraction(this.Senate, targetedSenator, interaction, ref failureFlags))
            {
                Diagnostics.LogError("Order preprocessing failed because the interaction cannot be executed.");
                return false;
            }

            Order preProcessOrder = order;
            if (!interaction.PreProcess(this.empire, targetedSenator, ref preProcessOrder))
            {
                Diagnostics.LogError("Order preprocessing failed during execution.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the targeted senator again and passes the order to the Seduce interaction's
        /// Process.
        /// </summary>
        private IEnumerator ExecuteSenatorInteraction_SeduceProcessor(OrderExecuteSenatorInteraction_Seduce order)
        {
            if (!order.TargetedSenator.IsValid)
            {
                Diagnostics.LogError("Order preprocessing failed because the targeted senator GUID is not valid.");
                yield break;
            }

            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(order.TargetedSenator, out gameEntity))
            {
                Diagnostics.LogError("Order processing failed because the targeted senator cannot be found in the repository.");
                yield break;
            }

            Senator targetedSenator = gameEntity as Senator;
            if (targetedSenator == null)
            {
                Diagnostics.LogError("Order processing failed because the targeted senator entity is not a character.");
                yield break;
            }

            IDatabase<SenatorInteractionDefinition> database = Databases.GetDatabase<SenatorInteractionDefinition>();
            SenatorInteractionDefinition interaction;
            bool found = database.TryGetValue(OrderExecuteSenatorInteraction_Seduce.SenatorInteractionName, out interaction);

            if (!interaction.Process(this.empire, targetedSenator, order))
            {
                Diagnostics.LogError("Order processing failed during execution.");
                yield break;
            }
        }

        /// <summary>
        /// DefinitionName must name a known government. NextGovernmentDefinitionName is optional,
        /// but when set it must be known and the Senate must allow moving from the current
        /// government's definition to it. No cost is checked at this stage.
        /// </summary>
        private bool SwapGovernmentPreprocessor(OrderSwapGovernment order)
        {
            Game.AssertNotNull(order);
            IDatabase<GovernmentDefinition> database = Databases.GetDatabase<GovernmentDefinition>();
            GovernmentDefinition governmentDefinition;
            if (!database.TryGetValue(order.DefinitionName, out governmentDefinition))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve GovernmentDefinition {2}", this.empire, order.GetType(), order.DefinitionName);
                return false;
            }

            if (!StaticString.IsNullOrEmpty(order.NextGovernmentDefinitionName))
            {
                GovernmentDefinition nextgovernmentDefinition;
                if (!database.TryGetValue(order.NextGovernmentDefinitionName, out nextgovernmentDefinition))
                {
                    Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve GovernmentDefinition {2}", this.empire, order.GetType(), order.NextGovernmentDefinitionName);
                    return false;
                }

                List<StaticString> failureFlags = new List<StaticString>();
                if (!Senate.CanChangeGovernment(this.Senate, this.Senate.Government.Definition, nextgovernmentDefinition, ref failureFlags))
                {
                    Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The prerequisites to activate the government {2} are not fulfilled", this.empire, order.GetType(), order.NextGovernmentDefinitionName);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves both definitions again, deducts the next government's costs from the empire,
        /// then installs both definitions on the Senate and marks that the government has changed.
        /// When no next government is named, nothing is paid.
        /// </summary>
        private IEnumerator SwapGovernmentProcessor(OrderSwapGovernment order)
        {
            Game.AssertNotNull(order);
            order.Log();

            IDatabase<GovernmentDefinition> database = Databases.GetDatabase<GovernmentDefinition>();
            GovernmentDefinition governmentDefinition;
            if (!database.TryGetValue(order.DefinitionName, out governmentDefinition))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve GovernmentDefinition {2}", this.empire, order.GetType(), order.DefinitionName);
                yield break;
            }

            GovernmentDefinition nextGovernmentDefinition = null;
            if (!StaticString.IsNullOrEmpty(order.NextGovernmentDefinitionName))
            {
                if (!database.TryGetValue(order.NextGovernmentDefinitionName, out nextGovernmentDefinition))
                {
                    Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve GovernmentDefinition {2}", this.empire, order.GetType(), order.NextGovernmentDefinitionName);
                    yield break;
                }
            }

            // Pay
            DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
            if (nextGovernmentDefinition != null)
            {
                for (int i = 0; i < nextGovernmentDefinition.Costs.Length; ++i)
                {
                    // Each cost is evaluated in the Treasury's cost interpreter context and
                    // transferred as a negative amount from the empire. The boolean returned by
                    // TryTransferResources is not used here.
                    float amount = nextGovernmentDefinition.Costs[i].GetValue(DepartmentOfTheTreasury.CostInterpreterContext);
                    departmentOfTheTreasury.TryTransferResources(this.empire, nextGovernmentDefinition.Costs[i].ResourceName, -amount);
                }
            }
            // Senate_OnGovernmentChanged in this class is the handler attached to the Senate's
            // OnGovernmentChanged event, and it rebuilds the election processes.
            this.Senate.SetGovernment(governmentDefinition, nextGovernmentDefinition, false);
            this.Senate.HasChangedGovernment = true;
        }

        /// <summary>
        /// Like ApplySenateElectionResultPreprocessor, but instead of generating GUIDs it requires
        /// every candidate to have one already. The preprocessor leaves the Election untouched.
        /// </summary>
        private bool UpdateSenateElectionResultPreprocessor(OrderUpdateSenateElectionResult order)
        {
            if (order.ElectionResult == null)
            {
                throw new NullReferenceException("Election result is null.");
            }
            if (this.Senate == null)
            {
                Diagnostics.LogError("The empire does not have a senate.");
                return false;
            }
            Senate.ElectionResultCode errorCode = this.Senate.IsElectionResultValid(order.ElectionResult);
            if (errorCode != Senate.ElectionResultCode.Ok)
            {
                Diagnostics.LogError("Election result is invalid (result={0}).", errorCode);
                return false;
            }

            bool resultHasGUIDs = true;
            for (int i = 0; i < order.ElectionResult.CandidatesCount; ++i)
            {
                // The &= accumulates over all candidates, so a single Zero GUID among three
                // candidates makes the whole check false. With no candidates, the check stays
                // true.
                resultHasGUIDs &= order.ElectionResult.Candidates[i].GUID != GameEntityGUID.Zero;
            }
            if (!resultHasGUIDs)
            {
                Diagnostics.LogError("All candidates don't have a GUID set.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only re-parses the result on the Senate with the flag set to false. The stored Election
        /// result and the processing state are not changed.
        /// </summary>
        private IEnumerator UpdateSenateElectionResultProcessor(OrderUpdateSenateElectionResult order)
        {
            if (order.ElectionResult == null)
            {
                throw new NullReferenceException("Election result is null.");
            }
            if (this.Senate == null)
            {
                Diagnostics.LogError("The empire does not have a senate.");
                yield break;
            }

            this.Senate.ParseElectionResult(order.ElectionResult, false);
        }
        #endregion

        /// <summary>
        /// Two dictionary lookups in the table built by OnLoad: ("A", "B") returns "AToB". If
        /// either name is missing, the method logs the missing name and returns null. Before
        /// OnLoad, the table is empty and every call returns null.
        /// </summary>
        public StaticString GetPoliticsMultiplierPropertyName(StaticString politicsDefinitionName, StaticString otherPoliticsDefinitionName)
        {
            Dictionary<StaticString, StaticString> propertyNames;
            if (!this.politicsMultiplierPropertyNames.TryGetValue(politicsDefinitionName, out propertyNames))
            {
                Game.LogError("Could not retrieve property names associated to PoliticsDefinition '{0}'", politicsDefinitionName);
                return null;
            }

            StaticString politicsMultiplierPropertyName;
            if (!propertyNames.TryGetValue(otherPoliticsDefinitionName, out politicsMultiplierPropertyName))
            {
                Game.LogError("Could not retrieve property names associated to PoliticsDefinition '{0}'", otherPoliticsDefinitionName);
                return null;
            }

            return politicsMultiplierPropertyName;
        }

        /// <summary>
        /// A provider that targets a population gets modifiers created for that population; any
        /// other provider gets modifiers created from the raising context alone. Both cases start
        /// the modifiers at once.
        /// </summary>
        public void StartPopulationEvent(PopulationEventDefinition eventDefinition, IPopulationEventProvider provider)
        {
            PopulationEventRaisingContext context = provider.PopulationEventRaisingContext;

            ITargetedPopulationEventProvider targetedPopulationEventProvider = provider as ITargetedPopulationEventProvider;
            IEnumerable<PopulationEventModifier> eventModifiers = targetedPopulationEventProvider != null ? eventDefinition.CreatePopulationEventModifiers(targetedPopulationEventProvider.Population, context) : eventDefinition.CreatePopulationEventModifiers(context);
            StartPopulationEventModifiers(eventModifiers);
        }

        /// <summary>
        /// Registers each modifier before calling OnStart. A modifier already in the list is not
        /// added twice, but OnStart is still called on it.
        /// </summary>
        public void StartPopulationEventModifiers(IEnumerable<PopulationEventModifier> modifiers)
        {
            foreach (PopulationEventModifier modifier in modifiers)
            {
                Game.AssertNotNull(modifier);
                RegisterPopulationEventModifier(modifier);
                modifier.OnStart();
            }
        }

        /// <summary>
        /// Removes the population's active modifiers from this list without calling OnEnd or
        /// Release on them. A null population throws.
        /// </summary>
        public void EndPopulationEventModifiersRelatedToPopulation(Population population)
        {
            if (population == null)
            {
                throw new ArgumentNullException("population");
            }

            foreach (PopulationEventModifier populationEventModifier in population.ActivePopulationEventModifiers)
            {
                if (!this.populationEventModifiers.Contains(populationEventModifier))
                {
                    // This modifier has already ended (presumably because it was propagated from a subpopulation).
                    continue;
                }

                this.populationEventModifiers.Remove(populationEventModifier);
            }
        }

        /// <summary>
        /// Rebuilds the list after loading from the populations of every council owner that
        /// resolves. Each modifier is given the game through LoadGame before it is registered. It
        /// is called from OnLoadGame after unresolvable councils have been removed.
        /// </summary>
        private void LoadPopulationEventModifiers(Game game)
        {

            foreach (ICouncilOwner councilOwner in CouncilOwners)
            {
                foreach (KeyValuePair<StaticString, Population> pair in councilOwner.PopulationsByAffinity)
                {
                    Population population = pair.Value;

                    for (int index = 0; index < population.ActivePopulationEventModifiers.Count; index++)
                    {
                        PopulationEventModifier eventModifier = population.ActivePopulationEventModifiers[index];
                        eventModifier.LoadGame(game);
                        RegisterPopulationEventModifier(eventModifier);
                    }
                }
            }
        }

        /// <summary>
        /// List.Contains is a linear scan, so registration costs time in proportion to the number
        /// of running modifiers. It keeps the list free of duplicates.
        /// </summary>
        private void RegisterPopulationEventModifier(PopulationEventModifier populationEventModifier)
        {
            if (!this.populationEventModifiers.Contains(populationEventModifier))
            {
                this.populationEventModifiers.Add(populationEventModifier);
            }
        }

        /// <summary>
        /// Ignores empire events that belong to another empire; events that are not EmpireEvents
        /// pass through. Only events that implement IPopulationEventProvider with a non-null
        /// definition list start anything. Each non-null definition starts its modifiers, and null
        /// entries are warned about and skipped.
        /// </summary>
        private void IEventService_EventRaised(object sender, EventRaisedEventArgs e)
        {
            EmpireEvent empireEvent = e.RaisedEvent as EmpireEvent;
            if (empireEvent != null && empireEvent.Empire != this.empire)
            {
                return;
            }

            IPopulationEventProvider provider = e.RaisedEvent as IPopulationEventProvider;
            if (provider == null || provider.PopulationEventDefinitions == null)
            {
                return;
            }

            foreach (PopulationEventDefinition eventDefinition in provider.PopulationEventDefinitions)
            {
                if (eventDefinition == null)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.GuiEvent, "Population event definition is null on context #{0}. Check that it is defined in XML. Ignoring...", provider.PopulationEventRaisingContext.Context.GUID);
                    continue;
                }

                // Debug
                if (GameManager.Preferences.PopulationCompleteLogs)
                {
                    Game.Log("[PopulationEvent] ({0}) {1}: {2}", this.empire.LocalizedName, e.RaisedEvent.GetType(), eventDefinition.ToString());
                }

                this.StartPopulationEvent(eventDefinition, provider);
            }
        }

        #region Agency Managment
        /// <summary>
        /// Registered under GameClientState_Turn_PreResourceCollection in OnInitialize. OnEndTurn
        /// runs on every listed modifier, including finished ones that
        /// EndFinishedPopulationEventModifiers has not removed yet.
        /// </summary>
        private IEnumerator GameClientState_Turn_End_UpdatePopulationEventModifiers(string context, string name)
        {
            // Update in reverse order to avoid modifying the list of active event modifiers while reading it.
            for (int i = populationEventModifiers.Count - 1; i >= 0; i--)
            {
                populationEventModifiers[i].OnEndTurn();
            }

            yield break;
        }

        private IEnumerator GameClientState_Turn_End_EndFinishedPopulationEventModifiers(string context, string name)
        {
            // This has to be done after all resources have been collected but before temporal computations that occur in OnEndTurn so that OnTurnBegin
            // can be called before any resource collection occurs.
            for (int i = populationEventModifiers.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps indices valid after RemoveAt. With [a, b, c] and b
                // finished: c is kept, b gets OnEnd(false) and is removed, then a is visited at
                // index 0. Entries that are already ended are removed without OnEnd.
                if (populationEventModifiers[i].IsEnded) // This can already have ended if it has been recursively ended by its sub-populations.
                {
                    populationEventModifiers.RemoveAt(i);
                }
                else if (populationEventModifiers[i].IsFinished)
                {
                    populationEventModifiers[i].OnEnd(false);
                    populationEventModifiers.RemoveAt(i);
                }
            }

            yield break;
        }
        #endregion

        /// <summary>
        /// Looks up the definition by name and passes it to the Senate. An unknown name only logs
        /// an error.
        /// </summary>
        public void UnlockLaw(StaticString lawDefinitionName)
        {
            LawDefinition lawDefinition = null;
            if (!this.LawDefinitionDatabase.TryGetValue(lawDefinitionName, out lawDefinition))
            {
                Diagnostics.LogError("Cannot unlock law '{0}', law definition could not be found.", lawDefinitionName);
                return;
            }

            this.Senate.UnlockLaw(lawDefinition);
        }

        /// <summary>
        /// Activates a law directly through the Senate's ProcessActivateLaw, without the
        /// preprocessor's activability checks or the events sent by ActivateLawProcessor. Returns
        /// null when the definition is unknown.
        /// </summary>
        public ActiveLaw ActivateLaw(StaticString lawDefinitionName, GameEntityGUID lawGUID)
        {
            LawDefinition lawDefinition = null;
            if (!this.LawDefinitionDatabase.TryGetValue(lawDefinitionName, out lawDefinition))
            {
                Diagnostics.LogError("Cannot activate law '{0}', law definition could not be found.", lawDefinitionName);
                return null;
            }

            return this.Senate.ProcessActivateLaw(lawDefinition, lawGUID);
        }

        /// <summary>
        /// Reads this class's councils map by the owner's GUID. A null owner throws, and an owner
        /// with no council returns null.
        /// </summary>
        public Council GetCouncil(ICouncilOwner owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            Council council = null;
            if (!this.councils.TryGetValue(owner.GUID, out council))
            {
                return null;
            }
            return council;
        }

        /// <summary>
        /// Same lookup by raw GUID. An invalid GUID throws ArgumentException instead of returning
        /// null.
        /// </summary>
        public Council GetCouncil(GameEntityGUID guid)
        {
            if (!guid.IsValid)
            {
                throw new ArgumentException("Invalid guid.");
            }

            Council council = null;
            if (!this.councils.TryGetValue(guid, out council))
            {
                return null;
            }
            return council;
        }

        /// <summary>
        /// Returns a new dictionary, so callers can change it without affecting the Senate. Each
        /// support value is scaled by 100, so 0.35 becomes 35.
        /// </summary>
        public Dictionary<StaticString, float> GetPoliticsScores()
        {
            Dictionary<StaticString, float> result = new Dictionary<StaticString, float>();
            foreach (KeyValuePair<StaticString, float> pair in this.Senate.PopulationPoliticsSupport)
            {
                result[pair.Key] = pair.Value * 100f;
            }
            return result;
        }

        /// <summary>
        /// Creates a fresh Council for the context and stores it under the context's GUID. A second
        /// council for the same GUID throws.
        /// </summary>
        public void AddCouncilTo<T>(T context) where T : SimulationObjectWrapper, ICouncilOwner
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (this.councils.ContainsKey(context.GUID))
            {
                throw new ArgumentException("The context already has a council.", "context");
            }

            this.councils.Add(context.GUID, new Council(context));
        }

        /// <summary>
        /// Removes the entry and returns the removed council, or null if the context had none. The
        /// council is not released here, so whoever receives it takes over responsibility for it.
        /// </summary>
        public Council RemoveCouncilFrom<T>(T context) where T : SimulationObjectWrapper, ICouncilOwner
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            Council council = null;
            if (this.councils.TryGetValue(context.GUID, out council))
            {
                this.councils.Remove(context.GUID);
                Diagnostics.Log("[DepartmentOfDomesticAffairs] A council has been removed (empire: #{0}, context: '{1}'.", base.Empire.Index, context.Name);
            }

            return council;
        }

        /// <summary>
        /// Like AddCouncilTo, but stores an existing Council instance supplied by the caller
        /// instead of creating one. A GUID that already has a council throws.
        /// </summary>
        public void BindCouncilTo<T>(T context, Council council) where T : SimulationObjectWrapper, ICouncilOwner
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (this.councils.ContainsKey(context.GUID))
            {
                throw new ArgumentException("The context already has a council.", "context");
            }

            this.councils.Add(context.GUID, council);
        }

        /// <summary>
        /// Raises the event with the Election's current processing state, and only when a handler
        /// is attached.
        /// </summary>
        public void NotifyElectionProcessingStateChanges()
        {
            if (this.OnElectionProcessingStateChange != null)
            {
                this.OnElectionProcessingStateChange(this, new ElectionProcessingStateChangeEventArgs(Election.CurrentElectionProcessingState));
            }
        }

        public void NotifyElectionComplete(ElectionResult senateElectionResult)
        {
            if (this.OnElectionComplete != null)
            {
                this.OnElectionComplete(this, new ElectionCompletedEventArgs(senateElectionResult));
            }
        }

        /// <summary>
        /// Acts only when the eliminated empire is this one. Every running modifier is released,
        /// then the list is cleared, so the turn passes find nothing left to update.
        /// </summary>
        public void OnEmpireEliminated(Empire empire, bool authorized)
        {
            if (empire == this.empire)
            {
                for (int i = 0; i < this.populationEventModifiers.Count; i++)
                {
                    this.populationEventModifiers[i].Release();
                }
                this.populationEventModifiers.Clear();
            }
        }

        /// <summary>
        /// Runs the survey process chosen by the last government change and waits for it to finish.
        /// Without one, it warns and returns at once.
        /// </summary>
        public IEnumerator StartSurveyElectionProcess()
        {
            DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
            if (SurveyElectionProcess == null)
            {
                Game.LogWarning("Undefined survey process.");
                yield break;
            }

            yield return SurveyElectionProcess.StartElectionProcess(null, Empire, empire, departmentOfTheInterior, Senate, Senate, Senate, Senate, null);
        }

        /// <summary>
        /// Skips everything for an eliminated empire. The survey runs first when the Senate
        /// schedules it for this turn, and its pending flag is cleared before it starts. The
        /// election then runs only for a local player; for a remote player the state is set to
        /// SelectingElectionAction and the coroutine ends.
        /// </summary>
        public IEnumerator ProcessElections()
        {
            if (this.empire.HasBeenEliminated)
            {
                Game.Log("Empire#{0} is tagged as eliminated. Skipping elections.", this.empire.Index);
                yield break;
            }

            if (this.Senate.ProcessSurveyThisTurn)
            {
                // The flag is cleared before the survey runs, so a survey requested as soon as
                // possible is not repeated on the next turn.
                this.Senate.ProcessSurveyAsap = false;
                yield return this.StartSurveyElectionProcess();
            }

            if (this.Senate.ProcessElectionThisTurn)
            {
                // The anticipated-election flag is cleared once this turn's election is taken on,
                // whichever branch follows.
                this.Senate.ForceAnticipatedElectionsAsap = false;
                Player player = ((MajorEmpire)base.Empire).Player;
                if (player.Location != PlayerLocation.Local)
                {
                    this.Election.ChangeState(Election.ElectionProcessingState.SelectingElectionAction);
                    yield break;
                }

                IPlayerControllerRepositoryService repositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                Game.AssertNotNull(repositoryService);

                MajorEmpire majorEmpire = this.empire as MajorEmpire;
                Game.AssertNotNull(majorEmpire);

                ISessionService sessionService = Services.GetService<ISessionService>();
                Game.AssertNotNull(sessionService);
                // Interactive mode is used for a graphical player whom the AI does not play, or
                // for any graphical player outside a single-player session. Every other case,
                // including non-graphical players, runs headless with the AI controller.
                if (majorEmpire.Player.Type == PlayerType.Graphical && (majorEmpire.Player.AiExecutionMode == Cyrotor.AI.Common.AIPlayerExecutionMode.Disabled || sessionService.Session.SessionMode != SessionMode.Single))
                {
                    this.Election.ChangeMode(Election.ElectionMode.Interactive);
                    this.Election.SetPlayerController(this.empire.PlayerControllers.Client);
                }
                else
                {
                    this.Election.ChangeMode(Election.ElectionMode.HeadlessAI);
                    Game.AssertNotNull(this.empire.PlayerControllers.AI);
                    this.Election.SetPlayerController(this.empire.PlayerControllers.AI);
                }
                // The coroutine waits here until the election run completes, which in interactive
                // mode includes the player's choice.
                yield return this.Election.Run(); // wait for player's choice
            }
        }

        /// <summary>
        /// Order matters. The databases and services are cached first; the Senate is created and
        /// its OnGovernmentChanged handler attached before the Election is built; then turn passes
        /// are registered. Each dependency array names passes that must run first, so
        /// RefreshPopulationPolitics waits for ComputeGrowth and both politics passes wait for
        /// RefreshPopulationPolitics.
        /// </summary>
        protected override IEnumerator OnInitialize()
        {
            yield return base.OnInitialize();
            this.LawDefinitionDatabase = Databases.GetDatabase<LawDefinition>();
            this.GameEntityRepository = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
            this.eventService = Services.GetServiceWeakRef<IEventService>();
            this.eventService.Target.EventRaised += this.IEventService_EventRaised;
            this.Senate = new Senate(this.empire);
            this.Senate.OnGovernmentChanged += this.Senate_OnGovernmentChanged;
            this.Election = new Election(this);
            this.surveyElectionProcess = null;
            this.departmentOfScience = this.empire.GetAgency<DepartmentOfScience>();
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
            }

            // The registered pass names do not always match the methods: "TerminateCompletedLaws"
            // runs the ProcessCompletedLaws method, and UpdateGovernment runs in
            // GameClientState_Turn_Elections.
            base.Empire.RegisterPass("GameServerState_Turn_Ended", "ActiveForcedLaws", GameSererState_Turn_Ended_ActiveForcedLaws, new string[0]);
            base.Empire.RegisterPass("GameClientState_Turn_Begin", "TerminateCompletedLaws", GameClientState_Turn_Begin_ProcessCompletedLaws, new string[0]);
            base.Empire.RegisterPass("GameClientState_Turn_Begin", "UnlockPolitics", GameClientState_Turn_Begin_UnlockPolitics, new string[0]);
            base.Empire.RegisterPass("GameClientState_Turn_Begin", "UpdateUnlockedLaws", GameClientState_Turn_Begin_UpdateUnlockedLaws, new string[0]);
           
            base.Empire.RegisterPass("GameClientState_Turn_Elections", "UpdateGovernment", GameClientState_Turn_End_UpdateGovernment, new string[0]);
            base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdatePopulationEventModifiers", GameClientState_Turn_End_UpdatePopulationEventModifiers, new string[0]);
            base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "CancelInvalidLaws", GameClientState_Turn_End_CancelInvalidLaws, new string[0]);

            // Ending finished modifiers depends on UpdatePopulationEventModifiers and
            // ComputeBuildConstruction, so OnEndTurn has already run for this turn.
            base.Empire.RegisterPass("GameClientState_Turn_End", "EndFinishedPopulationEventModifiers", GameClientState_Turn_End_EndFinishedPopulationEventModifiers, new string[] { "UpdatePopulationEventModifiers", "ComputeBuildConstruction" });
            base.Empire.RegisterPass("GameClientState_Turn_End", "RefreshEmpirePoliticsSupport", GameClientState_Turn_End_RefreshEmpirePoliticsSupport, new string[] { "RefreshPopulationPolitics" });
            base.Empire.RegisterPass("GameClientState_Turn_End", "CollectPoliticsUnlockTrends", GameClientState_Turn_End_CollectPoliticsUnlockTrends, new string[] { "RefreshPopulationPolitics" });
            base.Empire.RegisterPass("GameClientState_Turn_End", "RefreshPopulationPolitics", GameClientState_Turn_End_RefreshPopulationPolitics, new string[] { "ComputeGrowth" });
        }

        #region Loading
        /// <summary>
        /// Fills the shared simulation paths once, reloads the Senate, and builds the
        /// politics-by-politics property name table. With three politics the table holds nine
        /// names. Dictionary.Add throws on a key that is already present, so OnLoad must run only
        /// once per instance.
        /// </summary>
        protected override IEnumerator OnLoad()
        {
            yield return base.OnLoad();
            if (SimulationPathsPerPolitics == null)
            {
                InitializeSimulationPaths();
            }

            Game.AssertNotNull(this.Senate);
            this.Senate.OnLoad();

            IDatabase<PoliticsDefinition> politicsDatabase = Databases.GetDatabase<PoliticsDefinition>();

            Game.AssertNotNull(politicsDatabase);
            PoliticsDefinition[] politics = politicsDatabase.GetValues();
            for (int i = 0; i < politics.Length; i++)
            {
                PoliticsDefinition fromPolitics = politics[i];
                this.politicsMultiplierPropertyNames.Add(fromPolitics.Name, new Dictionary<StaticString, StaticString>());

                for (int j = 0; j < politics.Length; j++)
                {
                    PoliticsDefinition toPolitics = politics[j];
                    this.politicsMultiplierPropertyNames[fromPolitics.Name].Add(toPolitics.Name, (StaticString)string.Format("{0}To{1}", fromPolitics.Name, toPolitics.Name));
                }
            }
        }

        /// <summary>
        /// Reconnects each saved council to its owner entity. Keys that fail are collected during
        /// the loop and removed afterwards, because removing from the dictionary during foreach
        /// would invalidate its enumerator. The Senate loads next, and the modifiers are reloaded
        /// last, from the cleaned council map.
        /// </summary>
        protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
        {
            yield return base.OnLoadGame(game);
            List<GameEntityGUID> failureList = new List<GameEntityGUID>();
            foreach (var pair in councils)
            {
                GameEntityGUID entityId = pair.Key;
                Council council = pair.Value;
                IGameEntity entity = null;
                if (!this.GameEntityRepository.Target.TryGetValue(entityId, out entity))
                {
                    Game.LogError("Council {0} failed to retrieve its ColonizedStarSystem. It will be deleted.", entityId);
                    failureList.Add(pair.Key);
                    continue;
                }

                ICouncilOwner councilOwner = entity as ICouncilOwner;
                if (councilOwner == null)
                {
                    Game.LogError("Council {0}'s owner is not a ICouncilOwner. It will be deleted.", entityId);
                    failureList.Add(pair.Key);
                    continue;
                }

                council.OnLoad(councilOwner);
            }

            for (int i = 0; i < failureList.Count; ++i)
            {
                GameEntityGUID guid = failureList[i];
                Council council = councils[guid];
                councils.Remove(guid);
                // A council whose owner cannot be resolved is released once it is out of the map,
                // so no entry points to a released council.
                council.Release();
            }

            this.Senate.OnLoadGame((Game)game);
            this.LoadPopulationEventModifiers((Game)game);
        }

        /// <summary>
        /// Modifiers are released through the council owners before GameEntityRepository is set to
        /// null, because CouncilOwners needs the repository to resolve owners. Event handlers are
        /// then detached, and the Senate, Election and survey process are disposed.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();

            foreach (ICouncilOwner councilOwner in CouncilOwners)
            {
                foreach (KeyValuePair<StaticString, Population> pair in councilOwner.PopulationsByAffinity)
                {
                    Population population = pair.Value;
                    for (int index = 0; index < population.ActivePopulationEventModifiers.Count; index++)
                    {
                        PopulationEventModifier eventModifier = population.ActivePopulationEventModifiers[index];
                        eventModifier.Release();
                    }
                }
            }

            this.LawDefinitionDatabase = null;
            this.GameEntityRepository = null;
            // When the event service is no longer alive, the handler is not removed and the field
            // keeps its dead reference.
            if (this.eventService != null && this.eventService.IsAlive)
            {
                this.eventService.Target.EventRaised -= this.IEventService_EventRaised;
                this.eventService = null;
            }
            if (this.Senate != null)
            {
                this.Senate.OnGovernmentChanged -= this.Senate_OnGovernmentChanged;
                this.Senate.Dispose();
                this.Senate = null;
            }
            if (this.Election != null)
            {
                this.Election.Dispose();
                this.Election = null;
            }
            if (this.surveyElectionProcess != null)
            {
                this.surveyElectionProcess.Dispose();
                this.surveyElectionProcess = null;
            }
            if (this.departmentOfScience != null)
            {
                this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
                this.departmentOfScience = null;
            }
            if (this.councils != null)
            {
                this.councils.Clear();
            }
        }

        /// <summary>
        /// Builds one Senator path per politics name, skipping duplicate names. For a politics
        /// named X the path is "../ClassEmpire,EmpireTypeMajor/ClassSenate/ClassSenator,X". The
        /// lock is taken on the dictionary that was just created, around the filling loop.
        /// </summary>
        private static void InitializeSimulationPaths()
        {
            IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>();

            PoliticsDefinition[] politicsArray = database.GetValues();
            SimulationPathsPerPolitics = new Dictionary<StaticString, SimulationPath>();
            lock (SimulationPathsPerPolitics)
            {
                for (int i = 0; i < politicsArray.Length; i++)
                {
                    PoliticsDefinition politics = politicsArray[i];
                    if (!(SimulationPathsPerPolitics.ContainsKey(politics.Name)))
                    {
                        string path = string.Format("../ClassEmpire,EmpireTypeMajor/ClassSenate/ClassSenator,{0}", politics.Name);
                        SimulationPath simulationPath = new SimulationPath(path);
                        SimulationPathsPerPolitics.Add(politics.Name, simulationPath);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Asserts that the event service exists before notifying, unlike the other notifications,
        /// which skip when it is null.
        /// </summary>
        private void NotifyGovernmentGameplayUnlocked()
        {
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventGameplayUnlockedGovernment(this.empire));
        }

        /// <summary>
        /// Ignores changes that leave no active government. Otherwise it resolves council and
        /// senate election processes from the active definition and passes both to the Election;
        /// either can be null when its reference does not resolve. An Anarchy government takes its
        /// survey process from the next government's definition instead of its own.
        /// </summary>
        private void Senate_OnGovernmentChanged(object sender, GovernmentChangeEventArgs e)
        {
            if (e.ActiveGovernment != null)
            {
                ElectionProcess electionProcess = null;
                ElectionProcess senateElectionProcess = null;
                ElectionProcessDefinition electionProcessDefinition = null;

                XmlNamedReference.GetInstanceFromXmlReference(e.ActiveGovernment.Definition.CouncilElectionProcessReference, ref electionProcessDefinition);
                if (electionProcessDefinition != null)
                {
                    electionProcess = new ElectionProcess(electionProcessDefinition);
                }

                // The shared variable is reset before each lookup, so a lookup that resolves
                // nothing does not reuse the previous definition.
                electionProcessDefinition = null;
                XmlNamedReference.GetInstanceFromXmlReference(e.ActiveGovernment.Definition.SenateElectionProcessReference, ref electionProcessDefinition);
                if (electionProcessDefinition != null)
                {
                    senateElectionProcess = new ElectionProcess(electionProcessDefinition);
                }

                this.Election.SetElectionProcesses(electionProcess, senateElectionProcess);
                electionProcessDefinition = null;

                if (e.ActiveGovernment.Definition.Tags.Contains(GovernmentDefinition.Tag.Anarchy))
                {
                    if (e.ActiveGovernment.NextGovernmentDefinition != null)
                    {
                        XmlNamedReference.GetInstanceFromXmlReference(e.ActiveGovernment.NextGovernmentDefinition.SurveyElectionProcessReference, ref electionProcessDefinition);
                    }
                }
                else
                {
                    XmlNamedReference.GetInstanceFromXmlReference(e.ActiveGovernment.Definition.SurveyElectionProcessReference, ref electionProcessDefinition);
                }
                // The survey process is replaced only when a definition resolves. If none does,
                // the previous survey process stays in place.
                if (electionProcessDefinition != null)
                {
                    this.surveyElectionProcess = new ElectionProcess(electionProcessDefinition);
                }
            }
        }

        #region IAgency pass methods
        /// <summary>
        /// Forwards the pass to the Senate's implementation through ISenatePasses and waits for it.
        /// </summary>
        private IEnumerator GameClientState_Turn_End_RefreshEmpirePoliticsSupport(string context, string name)
        {
            yield return ((ISenatePasses)this.Senate).GameClientState_Turn_End_RefreshEmpirePoliticsSupport(context, name);
        }

        private IEnumerator GameClientState_Turn_End_CollectPoliticsUnlockTrends(string context, string name)
        {
            yield return ((ISenatePasses)this.Senate).GameClientState_Turn_End_CollectPoliticsUnlockTrends(context, name);
        }
        #endregion

        /// <summary>
        /// Checks the unlock property on every unlocked technology. The first time it reads as
        /// unlocked, the latch is set and the event is sent once.
        /// </summary>
        private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
        {
            if (this.GovernmentGameplayUnlocked && !this.privateGovernmentGameplayUnlocked)
            {
                this.privateGovernmentGameplayUnlocked = true;
                this.NotifyGovernmentGameplayUnlocked();
            }
        }

        /// <summary>
        /// Forwards the server-side pass registered as "ActiveForcedLaws" to the Senate.
        /// </summary>
        private IEnumerator GameSererState_Turn_Ended_ActiveForcedLaws(string context, string name)
        {
            yield return ((ISenatePasses)this.Senate).GameSererState_Turn_Ended_ActiveForcedLaws(context, name);
        }

        /// <summary>
        /// Forwards the pass registered as "CancelInvalidLaws" in the pre-resource-collection phase
        /// to the Senate.
        /// </summary>
        private IEnumerator GameClientState_Turn_End_CancelInvalidLaws(string context, string name)
        {
            yield return ((ISenatePasses)this.Senate).GameClientState_Turn_End_CancelInvalidLaws(context, name);
        }

        private IEnumerator GameClientState_Turn_Begin_ProcessCompletedLaws(string context, string name)
        {
            yield return ((ISenatePasses)this.Senate).GameClientState_Turn_Begin_ProcessCompletedLaws(context, name);
        }

        private IEnumerator GameClientState_Turn_Begin_UpdateUnlockedLaws(string context, string name)
        {
            yield return ((ISenatePasses)this.Senate).GameClientState_Turn_Begin_UpdateUnlockedLaws(context, name);
        }

        private IEnumerator GameClientState_Turn_Begin_UnlockPolitics(string context, string name)
        {
            yield return ((ISenatePasses)this.Senate).GameClientState_Turn_Begin_UnlockPolitics(context, name);
        }

        private IEnumerator GameClientState_Turn_End_UpdateGovernment(string context, string name)
        {
            yield return ((ISenatePasses)this.Senate).GameClientState_Turn_End_UpdateGovernment(context, name);
        }

        /// <summary>
        /// For each council owner, refreshes the politics scores of its star system populations,
        /// then splits the council's representatives by whether any senator shares their politics.
        /// Counts {A: 3, B: 2} with only A senators set 3 with a party and 2 without.
        /// </summary>
        private IEnumerator GameClientState_Turn_End_RefreshPopulationPolitics(string context, string name)
        {
            foreach (ICouncilOwner owner in CouncilOwners)
            {
                // Refresh POP politics scores.
                foreach (Population population in owner.PopulationsByAffinity.Values)
                {
                    PopulationStarSystem pop = population as PopulationStarSystem;
                    if (pop == null)
                    {
                        continue;
                    }
                    pop.RefreshPoliticsScores();
                }

                // Refresh equivalent properties on the star system.
                SimulationObjectWrapper summarySimulationObject = owner as SimulationObjectWrapper;
                if (summarySimulationObject != null)
                {
                    Council council = owner.GetCouncil();
                    int haveMatchingPoliticPopCount = 0;
                    int notHaveMatchingPoliticPopCount = 0;
                    foreach (KeyValuePair<StaticString, int> representativeCount in council.GetRepresentativeCountByPolitics())
                    {
                        // The Any check scans every senator for each politics in the council.
                        bool matchingPolitics = Senate.Senators.Any(senator => senator.Politics.Name == representativeCount.Key);
                        if (matchingPolitics)
                        {
                            haveMatchingPoliticPopCount += representativeCount.Value;
                        }
                        else
                        {
                            notHaveMatchingPoliticPopCount += representativeCount.Value;
                        }
                    }

                    summarySimulationObject.SetPropertyBaseValue(SimulationProperties.StarSystem.RepresentativeWithPartyInSenateCount, haveMatchingPoliticPopCount);
                    summarySimulationObject.SetPropertyBaseValue(SimulationProperties.StarSystem.RepresentativeWithoutPartyInSenateCount, notHaveMatchingPoliticPopCount);
                }
            }

            yield break;
        }
    }
