/*
 * Manages one empire's research: a queue of technology constructions, the simulation object that
 * records what has been researched, the links and stages unlocked on the way, and the orders that
 * queue, move, cancel, buy out or directly unlock research. Turn passes registered during
 * initialization feed research stock into the queue head, complete it, cancel what is no longer
 * available, cascade stage, link and auto-unlocks, and refresh bonuses and suggestions. Every
 * unlock goes through UnlockTechnology, which adds descriptors, updates the queue and in-progress
 * list, shares the unlock over ShareScience relations, then raises events and recomputes dependent
 * state. A static per-technology count, shared by all instances, records how many major empires
 * have unlocked each technology.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Agency;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Each attribute pairs an order type with a name that matches a Preprocessor/Processor method pair
/// below, for example QueueResearch with QueueResearchPreprocessor and QueueResearchProcessor.
/// </summary>
[OrderProcessor(typeof(OrderQueueResearch), "QueueResearch")]
[OrderProcessor(typeof(OrderCancelResearch), "CancelResearch")]
[OrderProcessor(typeof(OrderMoveResearch), "MoveResearch")]
[OrderProcessor(typeof(OrderUnlockTechnology), "UnlockTechnology")]
[OrderProcessor(typeof(OrderInteractWithTechnologyLink), "InteractWithTechnologyLink")]
[OrderProcessor(typeof(OrderBuyoutTechnology), "BuyoutTechnology")]
[SerializationVersion(2)]
public class DepartmentOfScience : Agency, ISerializable
{
	public static readonly StaticString AdvancedResearchLaw = "LawP02L00";
	/// <summary>
	/// Name of the descriptor OnLoad adds to the research simulation object, and of the tag it
	/// checks first so the descriptor is added only once.
	/// </summary>
	private static readonly StaticString ReadOnlyClassResearch = "ClassResearch";

	/// <summary>
	/// Read-only view over suggestedTechnologies, created on first access; it stays live because
	/// Clear and Add in ComputeSuggestedTechnologies act on the same list.
	/// </summary>
	private ReadOnlyCollection<TechnologyDefinition> readonlySuggestedTechnologies;

	/// <summary>
	/// Best candidate per technology quadrant for a human-controlled major empire, rebuilt by
	/// ComputeSuggestedTechnologies; resolved from suggestedTechnologyNames after a load.
	/// </summary>
	private List<TechnologyDefinition> suggestedTechnologies = new List<TechnologyDefinition>();

	/// <summary>
	/// Names that mirror suggestedTechnologies; this is the form that is serialized, from version 2
	/// of the save format.
	/// </summary>
	private List<StaticString> suggestedTechnologyNames = new List<StaticString>();

	/// <summary>
	/// Reused between calls to ComputeSuggestedTechnologies; it is cleared and refilled with the
	/// helper variable values each time.
	/// </summary>
	private InterpreterContext scoreInterpreterContext = new InterpreterContext();

	/// <summary>
	/// Reused cost context that holds the empire's simulation object under the context name and
	/// "StockLocation" when production costs with bonuses are evaluated.
	/// </summary>
	private InterpreterContext costInterpreterContext = new InterpreterContext();

	/// <summary>
	/// Rebuilt from the empire before helper variables are read, so the values reflect the empire's
	/// current state.
	/// </summary>
	private TechnologyHelperOperationContext technologyHelperContext = new TechnologyHelperOperationContext();

	/// <summary>
	/// Every research construction created for this empire, including ones removed from the queue
	/// by cancellation, so stock already invested survives and is reused if the same technology is
	/// queued again.
	/// </summary>
	private readonly List<Construction> researchesInProgress = new List<Construction>();

	private readonly List<TechnologyLinkDefinition> technologyLinks = new List<TechnologyLinkDefinition>();

	private readonly List<TechnologyDefinition> technologies = new List<TechnologyDefinition>();

	private readonly List<TechnologyStageDefinition> technologyStages = new List<TechnologyStageDefinition>();

	/// <summary>
	/// Technology names this empire unlocked since the last flush, without duplicates;
	/// ComputeEmpireTechnologiesUnlock adds each of them once to the shared static counts and then
	/// empties the list.
	/// </summary>
	private List<StaticString> turnEmpireTechnologiesUnlocks = new List<StaticString>();

	/// <summary>
	/// Names bought out since the last PreResourceCollection pass; serialized from version 1 and
	/// read by HasBuyoutTechnologyThisTurn.
	/// </summary>
	private List<StaticString> technologiesBuyoutsThisTurn = new List<StaticString>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private IDatabase<ScienceConstructibleElement> technologyDatabase;

	private IDatabase<TechnologyLinkDefinition> technologyLinkDatabase;

	private IDatabase<SimulationDescriptor> descriptorDatabase;

	/// <summary>
	/// Services are held through weak references; OnInitialize asserts that the repository,
	/// end-turn and entity services are alive when they are fetched.
	/// </summary>
	private Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> eventService;

	private Cyrotor.WeakReference<IEndTurnService> endTurnService;

	private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

	/// <summary>
	/// Simulation object that carries research descriptors and properties; technology and stage
	/// states are read from it, and OnLoad makes it a child of the empire.
	/// </summary>
	private SimulationObjectWrapper researchSimulationObjectWrapper;

	private ReadOnlyCollection<Construction> researchesInProgressReadOnly = null;

	private ReadOnlyCollection<TechnologyLinkDefinition> technologyLinksReadOnly = null;

	private ReadOnlyCollection<TechnologyDefinition> technologiesReadOnly = null;

	/// <summary>
	/// Set in OnLoadGame and used as the divisor in GetOmniscienceDescriptor.
	/// </summary>
	private int majorEmpiresCount;

	/// <summary>
	/// Ascending percentage thresholds read from the registry in OnLoadGame;
	/// GetOmniscienceDescriptor picks the first one the unlock percentage does not exceed.
	/// </summary>
	private int[] omniscienceThresholds;

	/// <summary>
	/// Static, so it is shared by every DepartmentOfScience: technology name to the number of major
	/// empires that have unlocked it. It is only incremented at flush time and is wholly cleared
	/// when any instance is released.
	/// </summary>
	private static Dictionary<StaticString, int> empiresTechnologiesUnlocks = new Dictionary<StaticString, int>();

	public delegate void ConstructionChangeEventHandler(object sender, ConstructionChangeEventArgs e);

	public delegate void TechnologyLinkUnlockedEventHandler(object sender, TechnologyLinkDefinition technologyLink);

	public delegate void TechnologyUnlockedEventHandler(object sender, ConstructibleElement technology);

	public event ConstructionChangeEventHandler ResearchQueueChanged;

	public event TechnologyUnlockedEventHandler TechnologyUnlocked;

	public event TechnologyLinkUnlockedEventHandler TechnologyLinkUnlocked;

	public SimulationObjectWrapper ResearchSimulationObjectWrapper
	{
		get
		{
			return this.researchSimulationObjectWrapper;
		}
	}

	/// <summary>
	/// Replaced by the deserialized queue on load; OnInitialize creates an empty one so a new game
	/// starts with no research.
	/// </summary>
	public ConstructionQueue ResearchQueue { get; private set; }

	/// <summary>
	/// The float simulation property is rounded to the nearest integer; 0 is returned before the
	/// wrapper exists, that is before OnLoad.
	/// </summary>
	public int TechnologyQuadrantGlobalProgress
	{
		get
		{
			if (this.ResearchSimulationObjectWrapper == null)
			{
				return 0;
			}
			return (int)Math.Round((double)this.ResearchSimulationObjectWrapper.GetPropertyValue(SimulationProperties.Research.TechnologyQuadrantGlobalProgress));
		}
	}

	public int TechnologyTotalStageUnlocked
	{
		get
		{
			if (this.ResearchSimulationObjectWrapper == null)
			{
				return 0;
			}
			return (int)Math.Round((double)this.ResearchSimulationObjectWrapper.GetPropertyValue(SimulationProperties.Research.TechnologyTotalStageUnlocked));
		}
	}

	public int UnlockedTechnologyCount
	{
		get
		{
			return (int)Math.Round((double)this.researchSimulationObjectWrapper.GetPropertyValue(SimulationProperties.Research.UnlockedTechnologyCount));
		}
	}

	/// <summary>
	/// Becomes true in ComputeUnlockResearches once no visible technology is left that meets its
	/// prerequisites and is Available, InProgress or Queued; while true, EndTurnValidator no longer
	/// asks for a research.
	/// </summary>
	public bool AllResearchCompleted { get; private set; }

	/// <summary>
	/// Lazily created read-only view over the live list, so callers see later additions and
	/// removals without getting a new collection.
	/// </summary>
	public ReadOnlyCollection<Construction> ResearchesInProgress
	{
		get
		{
			if (this.researchesInProgressReadOnly == null)
			{
				this.researchesInProgressReadOnly = this.researchesInProgress.AsReadOnly();
			}
			return this.researchesInProgressReadOnly;
		}
	}

	public ReadOnlyCollection<TechnologyLinkDefinition> TechnologyLinks
	{
		get
		{
			if (this.technologyLinksReadOnly == null)
			{
				this.technologyLinksReadOnly = this.technologyLinks.AsReadOnly();
			}
			return this.technologyLinksReadOnly;
		}
	}

	public ReadOnlyCollection<TechnologyDefinition> Technologies
	{
		get
		{
			if (this.technologiesReadOnly == null)
			{
				this.technologiesReadOnly = this.technologies.AsReadOnly();
			}
			return this.technologiesReadOnly;
		}
	}

	public ReadOnlyCollection<TechnologyDefinition> SuggestedTechnologies
	{
		get
		{
			if (this.readonlySuggestedTechnologies == null)
			{
				this.readonlySuggestedTechnologies = this.suggestedTechnologies.AsReadOnly();
			}
			return this.readonlySuggestedTechnologies;
		}
	}

	public bool HasLinkVision
	{
		get
		{
			return base.Empire.SimulationObject.Tags.Contains(FactionTrait.ScanningTraitTag);
		}
	}

	public bool HasOmniscience
	{
		get
		{
			return base.Empire.SimulationObject.Tags.Contains(FactionTrait.AffinityGameplaySophons);
		}
	}

	public DepartmentOfScience(Empire owner) : base(owner)
	{
	}

	/// <summary>
	/// Returns how many major empires had been counted for this technology at the last flush; a
	/// name not yet in the dictionary yields 0.
	/// </summary>
	public static int GetEmpiresTechnologyUnlocks(StaticString technologyDefinitionName)
	{
		int count;
		if (!DepartmentOfScience.empiresTechnologiesUnlocks.TryGetValue(technologyDefinitionName, out count))
		{
			return 0;
		}
		return count;
	}

	/// <summary>
	/// Appends one line per queued construction with its index, name padded to 40 characters and
	/// stocks; nothing is written after the base dump when the queue is empty.
	/// </summary>
	public override void DumpAsText(StringBuilder content, string indent)
	{
		base.DumpAsText(content, indent);
		if (this.ResearchQueue.Length > 0)
		{
			content.AppendFormat("{0}[ResearchQueue]\r\n", indent);
			for (int i = 0; i < this.ResearchQueue.Length; i++)
			{
				Construction construction = this.ResearchQueue.PeekAt(i);
				// Builds "stock name, " for every stock, using the "R" round-trip format so float
				// values print exactly.
				string resourceStocks = construction.CurrentStocks.Aggregate(string.Empty, (string accumulated, ResourceStock resourceStock) => accumulated + string.Format("{0} {1}, ", resourceStock.Stock.ToString("R"), resourceStock.ResourceName));
				if (resourceStocks.Length > 0)
				{
					// Removes the trailing ", " left by the aggregation; for example "40
					// EmpireResearch, " becomes "40 EmpireResearch".
					resourceStocks = resourceStocks.Substring(0, resourceStocks.Length - 2);
				}
				content.AppendFormat("{0} [{1}] {2,-40} (stocks: {3})\r\n", indent, i, construction.ConstructibleElement.Name, resourceStocks);
			}
		}
	}

	/// <summary>
	/// Writes the base dump, then for each queued construction its index, its name and every stock
	/// as a resource name and value pair.
	/// </summary>
	public override byte[] DumpAsBytes()
	{
		byte[] result;
		using (MemoryStream memoryStream = new MemoryStream())
		{
			using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
			{
				binaryWriter.Write(base.DumpAsBytes());
				if (this.ResearchQueue.Length > 0)
				{
					for (int i = 0; i < this.ResearchQueue.Length; i++)
					{
						Construction construction = this.ResearchQueue.PeekAt(i);
						// Only the index separates entries; the number of stock pairs is not
						// written, so the layout matches the cost count of each element.
						binaryWriter.Write(i);
						binaryWriter.Write(construction.ConstructibleElement.Name);
						for (int j = 0; j < construction.CurrentStocks.Length; j++)
						{
							IStock stock = construction.CurrentStocks[j];
							binaryWriter.Write(stock.ResourceName);
							binaryWriter.Write(stock.Stock);
						}
					}
				}
			}
			byte[] buffer = memoryStream.ToArray();
			memoryStream.Close();
			result = buffer;
		}
		return result;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	/// <summary>
	/// Element order is fixed: the skipped era number, the completion flag, the wrapper, the queue,
	/// the in-progress list, then elements gated by the version number. Load and save follow the
	/// same sequence, so a new element must go at the end behind a version check.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// This element is read past and not kept.
		serializer.Skip("CurrentTechnologyEraNumber");
		this.AllResearchCompleted = serializer.SerializeElement<bool>("AllResearchCompleted", this.AllResearchCompleted);
		this.researchSimulationObjectWrapper = serializer.SerializeElement<SimulationObjectWrapper>("ResearchSimulationObjectWrapper", this.researchSimulationObjectWrapper);
		this.ResearchQueue = serializer.SerializeElement<ConstructionQueue>("ResearchQueue", this.ResearchQueue);
		// Deserialized constructions have no simulation context; each is bound to the empire's
		// simulation object before the queue is used.
		if (serializer.Mode == Serializer.SerializationMode.Load)
		{
			for (int i = 0; i < this.ResearchQueue.PendingConstructions.Count; i++)
			{
				Construction construction = this.ResearchQueue.PendingConstructions[i];
				construction.SetContext(this.empire.SimulationObject, this.empire);
			}
		}
		// Loaded into the existing readonly list under the "Research" element name, so the list
		// field itself is never replaced.
		serializer.SerializeElement<Construction>("ResearchesInProgress", this.researchesInProgress, "Research");
		if (serializer.Mode == Serializer.SerializationMode.Load)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			for (int j = 0; j < this.researchesInProgress.Count; j++)
			{
				Construction inProgressConstruction = this.researchesInProgress[j];
				inProgressConstruction.SetContext(this.empire.SimulationObject, this.empire);
				// A construction can be both queued and in progress; it is registered with the
				// entity repository only when its GUID is not there yet, which avoids a duplicate
				// registration.
				if (!gameEntityRepositoryService.Contains(inProgressConstruction.GUID))
				{
					gameEntityRepositoryService.Register(inProgressConstruction);
				}
			}
		}
		// The version comes from the SerializationVersion attribute on save; older saves skip the
		// elements they lack and keep the field defaults.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.technologiesBuyoutsThisTurn = serializer.SerializeElement<StaticString>("TechnologiesBuyoutsThisTurn", this.technologiesBuyoutsThisTurn);
		}
		if (versionNumber >= 2u)
		{
			this.suggestedTechnologyNames = serializer.SerializeElement<StaticString>("SuggestedTechnologies", this.suggestedTechnologyNames);
		}
	}

	/// <summary>
	/// Fills scoreByName with each scored technology's helper formula result divided by its
	/// research cost. Helper variables required by any technology are collected once, evaluated
	/// against a freshly built helper context and registered for the interpreter. Technologies
	/// without score tokens are not written, and an existing entry is kept when its formula throws.
	/// </summary>
	public void CalculateAllTechnologyHelperScores(Dictionary<StaticString, float> scoreByName)
	{
		// A list with a Contains check so a variable shared by several technologies is evaluated
		// only once.
		List<TechnologyHelperVariableDefinition> helperVariables = new List<TechnologyHelperVariableDefinition>();
		for (int i = 0; i < this.technologies.Count; i++)
		{
			TechnologyDefinition technologyDefinition = this.technologies[i];
			if (technologyDefinition.RequiredTechnologyHelperVariables != null)
			{
				for (int j = 0; j < technologyDefinition.RequiredTechnologyHelperVariables.Length; j++)
				{
					TechnologyHelperVariableDefinition technologyHelperVariableDefinition = technologyDefinition.RequiredTechnologyHelperVariables[j];
					if (technologyHelperVariableDefinition == null)
					{
						Data.LogError("Could not retrieve TechnologyHelperVariableDefinition '{0}'", new object[]
						{
							technologyDefinition.RequiredTechnologyScoreVariablesReferences[j].Name
						});
					}
					else if (!helperVariables.Contains(technologyHelperVariableDefinition))
					{
						helperVariables.Add(technologyHelperVariableDefinition);
					}
				}
			}
		}
		// Must run before GetValue below, which reads the helper context.
		this.technologyHelperContext.Build(this.empire);
		InterpreterContext interpreterContext = new InterpreterContext();
		for (int k = 0; k < helperVariables.Count; k++)
		{
			interpreterContext.Register(helperVariables[k].Name, helperVariables[k].GetValue(this.technologyHelperContext));
		}
		// Local contexts, unlike ComputeSuggestedTechnologies which reuses the member contexts, so
		// this method does not disturb their contents.
		InterpreterContext costContext = new InterpreterContext();
		costContext.Register(InterpreterContext.ContextName, base.Empire.SimulationObject);
		costContext.Register("StockLocation", base.Empire.SimulationObject);
		for (int l = 0; l < this.technologies.Count; l++)
		{
			TechnologyDefinition scoredTechnology = this.technologies[l];
			if (scoredTechnology.TechnologyHelperScoreTokens != null)
			{
				float researchCost = 0f;
				if (scoredTechnology.Costs != null)
				{
					for (int m = 0; m < scoredTechnology.Costs.Length; m++)
					{
						ICost cost = scoredTechnology.Costs[m];
						// Only costs in EmpireResearch count toward the research cost; other
						// resources are ignored by the score.
						if (!(cost.ResourceName != DepartmentOfTheTreasury.Resources.EmpireResearch))
						{
							float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, scoredTechnology, cost, costContext);
							researchCost += productionCostWithBonus;
						}
					}
				}
				// Example: a formula result of 30 over a bonus-adjusted research cost of 120 gives
				// 0.25; a higher value means more result per unit of research.
				if (researchCost > 0f)
				{
					try
					{
						float score = (float)Interpreter.Execute(scoredTechnology.TechnologyHelperScoreTokens, interpreterContext);
						scoreByName[scoredTechnology.Name] = score / researchCost;
					}
					catch (Exception ex)
					{
						Game.LogError("TechnologyDefinition '{0}' HelperFormula raised an exception.", new object[]
						{
							scoredTechnology.Name
						});
						Game.LogException(ex);
					}
				}
				else
				{
					// A technology with no research cost gets the highest possible score, so it
					// ranks above every costed one.
					scoreByName[scoredTechnology.Name] = float.MaxValue;
				}
			}
		}
	}

	/// <summary>
	/// Looks the name up in the technology database and forwards it; a null or empty name returns
	/// silently, while an unknown name logs an error and unlocks nothing.
	/// </summary>
	public void UnlockTechnology(string technologyName, bool silent = false, bool displayNotification = true, bool displayStageNotification = true, bool countTowardsFirstUnlocks = true, bool applyPopulationEvents = true, bool forceSuggestedTechnologiesRefresh = false)
	{
		if (string.IsNullOrEmpty(technologyName))
		{
			return;
		}
		ScienceConstructibleElement technology;
		if (!this.technologyDatabase.TryGetValue(technologyName, out technology))
		{
			Game.LogError("No technology named '{0}'.", new object[]
			{
				technologyName
			});
			return;
		}
		this.UnlockTechnology(technology, silent, displayNotification, displayStageNotification, countTowardsFirstUnlocks, applyPopulationEvents, forceSuggestedTechnologiesRefresh);
	}

	/// <summary>
	/// Central unlock path used by completion, buyout, orders, cascades and shared science. It adds
	/// the descriptors, lifts the quadrant's actual stage number, drops the technology from the
	/// queue and the in-progress list, counts a first unlock, refreshes the empire, repeats the
	/// unlock for every ShareScience partner, then runs OnTechnologyUnlocked and, when needed,
	/// recomputes suggestions. Element names are compared, so any construction for the same
	/// technology is removed.
	/// </summary>
	public void UnlockTechnology(ScienceConstructibleElement technology, bool silent = false, bool displayNotification = true, bool displayStageNotification = true, bool countTowardsFirstUnlocks = true, bool applyPopulationEvents = true, bool forceSuggestedTechnologiesRefresh = false)
	{
		if (technology == null)
		{
			throw new ArgumentNullException("technology");
		}
		// Unlocking an already researched technology does nothing; this also ends the unlock when
		// a partner shares it back.
		if (this.GetTechnologyState(technology) == ScienceConstructibleElement.State.Researched)
		{
			return;
		}
		// An element with no descriptors is left untouched: it is not unlocked, not dequeued and
		// raises no event.
		if (technology.Descriptors == null)
		{
			return;
		}
		for (int i = 0; i < technology.Descriptors.Length; i++)
		{
			this.researchSimulationObjectWrapper.AddDescriptor(technology.Descriptors[i], false);
		}
		// For a stage the quadrant's actual stage number only grows; unlocking stage 2 after stage
		// 3 keeps it at 3.
		TechnologyStageDefinition technologyStageDefinition = technology as TechnologyStageDefinition;
		if (technologyStageDefinition != null)
		{
			Game.AssertNotNull(technologyStageDefinition.TechnologyQuadrant);
			float actualStageNumber = this.researchSimulationObjectWrapper.GetPropertyValue(technologyStageDefinition.TechnologyQuadrant.ActualStageNumberPropertyName);
			if (actualStageNumber < technologyStageDefinition.StageNumber)
			{
				this.researchSimulationObjectWrapper.SetPropertyBaseValue(technologyStageDefinition.TechnologyQuadrant.ActualStageNumberPropertyName, (float)technologyStageDefinition.StageNumber);
			}
		}
		// A technology unlocked by other means while still queued leaves the queue here; its
		// construction is also dropped from the in-progress list just below.
		if (this.ResearchQueue.Contains(technology))
		{
			this.ResearchQueue.Remove(technology);
		}
		this.researchesInProgress.RemoveAll((Construction match) => match.ConstructibleElement.Name == technology.Name);
		// The shared count is only flushed at turn end, so each empire that unlocks the technology
		// during the turn in which it is first unlocked still reads 0 here and increments its own
		// TechnologiesUnlockedFirst.
		if (technology is TechnologyDefinition && countTowardsFirstUnlocks && DepartmentOfScience.GetEmpiresTechnologyUnlocks(technology.Name) == 0)
		{
			int technologiesUnlockedFirst = (int)base.Empire.GetPropertyValue(SimulationProperties.Empire.TechnologiesUnlockedFirst);
			technologiesUnlockedFirst++;
			base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.TechnologiesUnlockedFirst, (float)technologiesUnlockedFirst);
		}
		// The refresh comes before sharing and events so listeners read simulation values that
		// already include the new descriptors.
		base.Empire.Refresh(false);
		DepartmentOfForeignAffairs agency = this.empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(agency);
		// Only relations that have a state and the ShareScience ability pass the technology on.
		for (int j = 0; j < agency.DiplomaticRelations.Count; j++)
		{
			DiplomaticRelation diplomaticRelation = agency.DiplomaticRelations[j];
			if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.ShareScience))
			{
				Empire otherEmpire = diplomaticRelation.GetOtherEmpire();
				Game.AssertNotNull(otherEmpire);
				DepartmentOfScience otherDepartmentOfScience = otherEmpire.GetAgency<DepartmentOfScience>();
				if (otherDepartmentOfScience != null)
				{
					// Partners receive the same silent, notification and population-event flags;
					// stage notifications are off, the unlock counts toward their first unlocks
					// and their suggestion refresh is not forced.
					otherDepartmentOfScience.UnlockTechnology(technology, silent, displayNotification, false, true, applyPopulationEvents, false);
				}
			}
		}
		// Runs after the refresh and the sharing, so link, stage and event handling see the
		// updated state.
		this.OnTechnologyUnlocked(technology, silent, displayNotification, displayStageNotification, applyPopulationEvents);
		TechnologyDefinition technologyDefinition = technology as TechnologyDefinition;
		// Suggestions are recomputed only for a major empire and only when forced or when the
		// unlocked technology was one of the current suggestions.
		if (technologyDefinition != null && this.empire is MajorEmpire && (forceSuggestedTechnologiesRefresh || this.suggestedTechnologies.Contains(technologyDefinition)))
		{
			this.ComputeSuggestedTechnologies();
		}
	}

	/// <summary>
	/// Adds the link's descriptors to the research object, refreshes it when there were any, then
	/// runs OnTechnologyLinkUnlocked, which also checks for new auto-unlocks. Linking twice is a
	/// no-op because of the researched check.
	/// </summary>
	public void UnlockTechnologyLink(TechnologyLinkDefinition technologyLink, bool silent = false)
	{
		if (technologyLink == null)
		{
			throw new NullReferenceException("technologyLinkDefinition");
		}
		if (technologyLink.IsResearched(base.Empire))
		{
			return;
		}
		if (technologyLink.Descriptors != null)
		{
			for (int i = 0; i < technologyLink.Descriptors.Length; i++)
			{
				this.researchSimulationObjectWrapper.AddDescriptor(technologyLink.Descriptors[i], false);
			}
			this.researchSimulationObjectWrapper.Refresh(false);
		}
		this.OnTechnologyLinkUnlocked(technologyLink, silent);
	}

	/// <summary>
	/// The construction is taken out of the queue and reported as Cancelled before the unlock, with
	/// technology and stage notifications off and a forced suggestion refresh.
	/// </summary>
	public void CompletePendingResearch(ScienceConstructibleElement technology)
	{
		Construction construction = this.ResearchQueue.Get(technology);
		Game.AssertNotNull(construction);
		this.ResearchQueue.Remove(construction);
		this.OnResearchQueueChanged(construction, ConstructionChangeEventAction.Cancelled);
		this.UnlockTechnology(technology, false, false, false, true, true, true);
	}

	/// <summary>
	/// States are tested in order: researched on the research object first, then availability for
	/// the empire; anything else is NotAvailable.
	/// </summary>
	public TechnologyLinkDefinition.State GetTechnologyLinkState(TechnologyLinkDefinition technologyLink)
	{
		if (technologyLink == null)
		{
			throw new NullReferenceException("technologyLink");
		}
		if (technologyLink.IsResearched(this.researchSimulationObjectWrapper))
		{
			return TechnologyLinkDefinition.State.Researched;
		}
		if (technologyLink.IsAvailable(this.empire))
		{
			return TechnologyLinkDefinition.State.Available;
		}
		return TechnologyLinkDefinition.State.NotAvailable;
	}

	/// <summary>
	/// An unknown name yields NotAvailable, so callers cannot tell a missing definition from a
	/// locked one.
	/// </summary>
	public ScienceConstructibleElement.State GetTechnologyState(string technologyName)
	{
		ScienceConstructibleElement technology;
		if (!this.technologyDatabase.TryGetValue(technologyName, out technology))
		{
			return ScienceConstructibleElement.State.NotAvailable;
		}
		return this.GetTechnologyState(technology);
	}

	/// <summary>
	/// Researched always wins. A stage is decided from counts and quadrant numbers alone. A
	/// technology is NotAvailable until its stage is researched, then the queue head gives
	/// InProgress, any other queue place gives Queued, a failing prerequisite gives NotAvailable or
	/// Disabled, and a queued incompatible technology gives Disabled.
	/// </summary>
	public ScienceConstructibleElement.State GetTechnologyState(ScienceConstructibleElement constructible)
	{
		Game.AssertNotNull(constructible);
		if (constructible.IsResearched(this.researchSimulationObjectWrapper))
		{
			return ScienceConstructibleElement.State.Researched;
		}
		TechnologyDefinition technologyDefinition = constructible as TechnologyDefinition;
		if (technologyDefinition == null)
		{
			TechnologyStageDefinition technologyStageDefinition = constructible as TechnologyStageDefinition;
			Game.AssertNotNull(technologyStageDefinition);
			// A stage with no count property has no count requirement and is Available as soon as
			// it is not researched.
			if (StaticString.IsNullOrEmpty(technologyStageDefinition.CountPropertyName))
			{
				return ScienceConstructibleElement.State.Available;
			}
			// Example: a stage that needs 5 unlocked technologies with a count of 5 is Available;
			// with a count of 3 it is Researched only when the quadrant's virtual stage number is
			// at least its own stage number, otherwise NotAvailable.
			int unlockedCount = (int)Math.Round((double)this.researchSimulationObjectWrapper.GetPropertyValue(technologyStageDefinition.CountPropertyName));
			if (unlockedCount >= technologyStageDefinition.UnlockTechnologyCount)
			{
				return ScienceConstructibleElement.State.Available;
			}
			int virtualStageNumber = (int)Math.Round((double)this.researchSimulationObjectWrapper.GetPropertyValue(technologyStageDefinition.TechnologyQuadrant.VirtualStageNumberPropertyName));
			if (virtualStageNumber >= technologyStageDefinition.StageNumber)
			{
				return ScienceConstructibleElement.State.Researched;
			}
			return ScienceConstructibleElement.State.NotAvailable;
		}
		// Recursive call on the stage: technologies of an unresearched stage are NotAvailable
		// whatever their queue position.
		if (technologyDefinition.TechnologyStage != null && this.GetTechnologyState(technologyDefinition.TechnologyStage) != ScienceConstructibleElement.State.Researched)
		{
			return ScienceConstructibleElement.State.NotAvailable;
		}
		Game.AssertNotNull(this.ResearchQueue);
		// The head of the queue is the research currently in progress.
		Construction currentResearch = this.ResearchQueue.Peek();
		if (currentResearch != null)
		{
			// A head construction without an element makes every technology NotAvailable.
			if (currentResearch.ConstructibleElement == null)
			{
				return ScienceConstructibleElement.State.NotAvailable;
			}
			if (currentResearch.ConstructibleElement.Name == technologyDefinition.Name)
			{
				return ScienceConstructibleElement.State.InProgress;
			}
		}
		if (this.ResearchQueue.Contains(technologyDefinition))
		{
			return ScienceConstructibleElement.State.Queued;
		}
		// The first failing prerequisite decides the state; only an inverted technology
		// prerequisite turns the result into Disabled.
		if (technologyDefinition.Prerequisites != null)
		{
			for (int i = 0; i < technologyDefinition.Prerequisites.Length; i++)
			{
				Prerequisite prerequisite = technologyDefinition.Prerequisites[i];
				if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(base.Empire, prerequisite, ConstructionFlags.Prerequisite))
				{
					TechnologyPrerequisite technologyPrerequisite = prerequisite as TechnologyPrerequisite;
					if (technologyPrerequisite != null && technologyPrerequisite.Inverted)
					{
						return ScienceConstructibleElement.State.Disabled;
					}
					return ScienceConstructibleElement.State.NotAvailable;
				}
			}
		}
		// A technology becomes Disabled while any of its incompatible technologies is in the
		// queue, not only when that one is researched.
		List<ScienceConstructibleElement> incompatibleTechnologies = technologyDefinition.GetIncompatibleTechnologies();
		if (incompatibleTechnologies != null)
		{
			for (int j = 0; j < incompatibleTechnologies.Count; j++)
			{
				if (this.ResearchQueue.Exists(incompatibleTechnologies[j].Name))
				{
					return ScienceConstructibleElement.State.Disabled;
				}
			}
		}
		return ScienceConstructibleElement.State.Available;
	}

	/// <summary>
	/// True only for names bought out since the last PreResourceCollection pass cleared the list.
	/// </summary>
	public bool HasBuyoutTechnologyThisTurn(StaticString technologyName)
	{
		return this.technologiesBuyoutsThisTurn.Contains(technologyName);
	}

	/// <summary>
	/// Refreshes the research object and, for a major empire, adds pending unlocks to the shared
	/// static counts right away instead of waiting for the turn-end pass.
	/// </summary>
	public void PostFactionTraitCommandsExecution()
	{
		this.ResearchSimulationObjectWrapper.Refresh(false);
		if (this.empire is MajorEmpire)
		{
			this.ComputeEmpireTechnologiesUnlock();
		}
	}

	/// <summary>
	/// Fetches databases and services, registers the end-turn validator and the turn passes, then
	/// creates an empty queue. Each pass's array lists the passes of the same state that must run
	/// before it.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.technologyDatabase = Databases.GetDatabase<ScienceConstructibleElement>(false);
		this.technologyLinkDatabase = Databases.GetDatabase<TechnologyLinkDefinition>(false);
		this.descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		this.technologyLinks.AddRange(this.technologyLinkDatabase.GetValues());
		this.eventService = Services.GetServiceWeakRef<Cyrotor.Unity.Event.IEventService>();
		this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
		Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);
		this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		Game.Assert(this.endTurnService != null && this.endTurnService.IsAlive);
		this.gameEntityRepository = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
		Game.Assert(this.gameEntityRepository != null && this.gameEntityRepository.IsAlive);
		// Lets EndTurnValidator hold back the end of turn while the queue is empty; OnRelease
		// unregisters it.
		this.endTurnService.Target.RegisterValidator(new Func<bool, bool>(this.EndTurnValidator));
		this.departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		// At introduction, stages already available are unlocked without stage notifications.
		base.Empire.RegisterPass("GameClientState_Introduction", "ComputeUnlockStages", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Introduction_ComputeUnlockStages), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "ClearTechnologiesBuyoutThisTurn", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ClearTechnologiesBuyoutThisTurn), new string[0]);
		// Turn-end order: ComputeResearch puts stock into the queue, ComputeUnlockResearches
		// completes research, then stage unlocks, shared counts for major empires, cancellations
		// and auto-unlocks each follow the passes they name.
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeResearch", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeResearch), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeUnlockResearches", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeUnlockResearches), new string[]
		{
			"ComputeResearch"
		});
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeUnlockStages", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeUnlockStages), new string[]
		{
			"ComputeUnlockResearches"
		});
		if (this.empire is MajorEmpire)
		{
			base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeEmpireUnlocks", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeEmpireUnlocks), new string[]
			{
				"ComputeUnlockStages"
			});
		}
		// Cancellation waits for completion so the head completed this turn is not cancelled
		// first.
		base.Empire.RegisterPass("GameClientState_Turn_End", "CancelUnavailableResearches", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_CancelUnavailableResearches), new string[]
		{
			"ComputeUnlockResearches"
		});
		// Auto-unlocks wait for both research and stage completion, so technologies freed by
		// either are considered.
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeAutoUnlock", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_ComputeAutoUnlock), new string[]
		{
			"ComputeUnlockResearches",
			"ComputeUnlockStages"
		});
		// Omniscience bonuses are refreshed at every turn start, and also on any queue change
		// through OnResearchQueueChanged.
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "RefreshOmniscienceEffects", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_RefreshOmniscienceEffects), new string[0]);
		if (this.empire is MajorEmpire)
		{
			base.Empire.RegisterPass("GameClientState_Turn_Begin", "ComputeSuggestedTechnologies", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_Begin_ComputeSuggestedTechnologies), new string[0]);
		}
		// New game default; on load SerializeElements replaces it with the saved queue.
		this.ResearchQueue = new ConstructionQueue();
		yield break;
	}

	/// <summary>
	/// Only fills suggestions when none exist, for example after a load that found no saved names.
	/// </summary>
	private IEnumerator GameClientState_Turn_Begin_ComputeSuggestedTechnologies(string context, string name)
	{
		if (this.suggestedTechnologies.Count == 0)
		{
			this.ComputeSuggestedTechnologies();
		}
		yield break;
	}

	/// <summary>
	/// Clears lists, drops services and databases and disposes the queue and the research object.
	/// Clearing the static counts here affects every other department as well, so the counts are
	/// rebuilt from each empire's researched technologies on load.
	/// </summary>
	protected override void OnRelease()
	{
		base.OnRelease();
		this.technologyStages.Clear();
		this.technologyLinks.Clear();
		this.technologies.Clear();
		this.researchesInProgress.Clear();
		this.suggestedTechnologies.Clear();
		this.eventService = null;
		this.playerControllerRepository = null;
		this.gameEntityRepository = null;
		if (this.endTurnService != null && this.endTurnService.IsAlive)
		{
			// The validator is unregistered only while the service is still alive; otherwise the
			// weak reference is kept.
			this.endTurnService.Target.UnregisterValidator(new Func<bool, bool>(this.EndTurnValidator));
			this.endTurnService = null;
		}
		this.technologyDatabase = null;
		this.technologyLinkDatabase = null;
		this.descriptorDatabase = null;
		this.departmentOfTheTreasury = null;
		if (this.ResearchQueue != null)
		{
			this.ResearchQueue.Dispose();
			this.ResearchQueue = null;
		}
		if (this.researchSimulationObjectWrapper != null)
		{
			this.researchSimulationObjectWrapper.Dispose();
			this.researchSimulationObjectWrapper = null;
		}
		DepartmentOfScience.empiresTechnologiesUnlocks.Clear();
	}

	/// <summary>
	/// Ensures the research object exists and carries the ClassResearch descriptor, attaches it to
	/// the empire, sorts database elements into technologies and stages, drops constructions whose
	/// element no longer resolves, and for a major empire queues every researched technology for
	/// the shared counts.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		if (this.researchSimulationObjectWrapper == null)
		{
			this.researchSimulationObjectWrapper = new SimulationObjectWrapper("Research");
		}
		// A loaded research object already has the tag, so the descriptor is not added twice.
		if (!this.researchSimulationObjectWrapper.SimulationObject.Tags.Contains(DepartmentOfScience.ReadOnlyClassResearch))
		{
			SimulationDescriptor element;
			if (this.descriptorDatabase.TryGetValue(DepartmentOfScience.ReadOnlyClassResearch, out element))
			{
				this.researchSimulationObjectWrapper.AddDescriptor(element, false);
			}
			else
			{
				Game.LogError("Cannot retrieve the 'ClassResearch' descriptor from database.", new object[0]);
			}
		}
		// The research object becomes a child of the empire, so the empire refresh right after
		// takes research descriptors into account.
		base.Empire.AddChild(this.researchSimulationObjectWrapper);
		base.Empire.Refresh(false);
		// Technology and link references are initialized before states are evaluated below.
		ScienceConstructibleElement.InitializeTechnologyReferences();
		TechnologyLinkDefinition.InitializeTechnologyReferences();
		// technologies and technologyStages are filled from the database here; elements of other
		// types are left out of both lists.
		ConstructibleElement[] technologyDefinitions = this.technologyDatabase.GetValues();
		if (technologyDefinitions != null)
		{
			for (int i = 0; i < technologyDefinitions.Length; i++)
			{
				ConstructibleElement constructibleElement = technologyDefinitions[i];
				TechnologyDefinition technologyDefinition = constructibleElement as TechnologyDefinition;
				if (technologyDefinition != null)
				{
					this.technologies.Add(technologyDefinition);
				}
				else
				{
					TechnologyStageDefinition technologyStageDefinition = constructibleElement as TechnologyStageDefinition;
					if (technologyStageDefinition != null)
					{
						this.technologyStages.Add(technologyStageDefinition);
					}
				}
			}
		}
		// Iterates over a copy because invalid constructions are removed from the queue inside the
		// loop.
		List<Construction> pendingConstructions = new List<Construction>(this.ResearchQueue.PendingConstructions);
		for (int i = 0; i < pendingConstructions.Count; i++)
		{
			Construction construction = pendingConstructions[i];
			construction.OnLoad();
			if (construction.ConstructibleElement == null)
			{
				Game.LogWarning("Construction {0} is invalid, removing it from the research queue", new object[]
				{
					construction
				});
				this.ResearchQueue.Remove(construction);
			}
		}
		// Backward loop so removing at the current index does not skip the next construction; an
		// invalid one is also unregistered from the entity repository.
		for (int j = this.researchesInProgress.Count - 1; j >= 0; j--)
		{
			Construction inProgressConstruction = this.researchesInProgress[j];
			inProgressConstruction.OnLoad();
			if (inProgressConstruction.ConstructibleElement == null)
			{
				Game.LogWarning("Construction {0} is invalid, removing it from the researches in progress list", new object[]
				{
					inProgressConstruction
				});
				this.researchesInProgress.Remove(inProgressConstruction);
				this.gameEntityRepository.Target.Unregister(inProgressConstruction);
			}
		}
		// Rebuilds this empire's share of the static counts, cleared by OnRelease;
		// ComputeEmpireTechnologiesUnlock in OnLoadGame flushes them.
		if (this.empire is MajorEmpire)
		{
			this.RefreshAllEmpireTechnologiesUnlock();
		}
		yield break;
	}

	/// <summary>
	/// Passes the game to every queued and in-progress construction, flushes pending unlock counts,
	/// reads the major empire count and omniscience thresholds, and resolves saved suggestion names
	/// into definitions.
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game rawGame)
	{
		yield return base.OnLoadGame(rawGame);
		Game game = (Game)rawGame;
		foreach (Construction construction in this.ResearchQueue.PendingConstructions)
		{
			construction.OnLoadGame(game);
		}
		foreach (Construction inProgressConstruction in this.researchesInProgress)
		{
			inProgressConstruction.OnLoadGame(game);
		}
		if (this.empire is MajorEmpire)
		{
			this.ComputeEmpireTechnologiesUnlock();
		}
		// Needed by GetOmniscienceDescriptor, which asserts it is positive.
		this.majorEmpiresCount = game.MajorEmpiresCount;
		// The registry array is used when present; otherwise the default list of thresholds is
		// parsed.
		this.omniscienceThresholds = Runtime.Registry.GetArrayValue<int>("Gameplay/Empire/Agencies/DepartmentOfScience/OmniscienceThresholds", "0;25;50;100");
		// Backward loop so RemoveAt on an unresolved name does not skip the next entry.
		for (int k = this.suggestedTechnologyNames.Count - 1; k >= 0; k--)
		{
			ScienceConstructibleElement element;
			if (this.technologyDatabase.TryGetValue(this.suggestedTechnologyNames[k], out element))
			{
				this.suggestedTechnologies.Add(element as TechnologyDefinition);
			}
			else
			{
				Game.LogError("Could not retrieve Suggested technology '{0}', removing it.", new object[]
				{
					this.suggestedTechnologyNames[k]
				});
				this.suggestedTechnologyNames.RemoveAt(k);
			}
		}
		yield break;
	}

	/// <summary>
	/// Records the name at most once per flush, so one empire adds at most one to a technology's
	/// shared count.
	/// </summary>
	private void IncrementEmpiresTechnologyUnlocks(TechnologyDefinition technology)
	{
		StaticString item = technology.Name;
		if (!this.turnEmpireTechnologiesUnlocks.Contains(item))
		{
			this.turnEmpireTechnologiesUnlocks.Add(item);
		}
	}
	
	/// <summary>
	/// Remaining turns for one technology, computed by the treasury with no prerequisite check
	/// names.
	/// </summary>
	public int GetTechnologyRemainingTurn(TechnologyDefinition technologyDefinition)
	{
		Game.AssertNotNull(this.ResearchQueue);
		List<IStock> stocks = new List<IStock>();
		Construction construction = this.ResearchQueue.Get(technologyDefinition);
		// The queued construction is preferred so stock already invested lowers the result; an
		// unqueued technology is estimated from its definition alone.
		ICostProvider element = (ICostProvider)construction ?? technologyDefinition;
		int result = 0;
		float worstStock = 0f;
		float worstCost = 0f;
		bool checkPrerequisites = false;
		DepartmentOfTheTreasury.GetRemainingTurns(this.empire, this.empire, null, null, element, stocks, out result, out worstStock, out worstCost, out checkPrerequisites, new string[0]);
		return result;
	}

	/// <summary>
	/// Returns running totals, so each entry is the turns until that technology is done after the
	/// earlier ones. Example: individual estimates 3, 2 and 4 give 3, 5 and 9.
	/// </summary>
	public int[] GetTechnologiesRemainingTurns(TechnologyDefinition[] technologyDefinitions)
	{
		Game.AssertNotNull(this.ResearchQueue);
		int cumulatedTurns = 0;
		int[] cumulatedRemainingTurns = new int[technologyDefinitions.Length];
		Array.Clear(cumulatedRemainingTurns, 0, cumulatedRemainingTurns.Length);
		List<IStock> stocks = new List<IStock>();
		for (int i = 0; i < technologyDefinitions.Length; i++)
		{
			Construction construction = this.ResearchQueue.Get(technologyDefinitions[i]);
			ICostProvider element = (ICostProvider)construction ?? technologyDefinitions[i];
			int remainingTurns = 0;
			float worstStock = 0f;
			float worstCost = 0f;
			bool checkPrerequisites = false;
			DepartmentOfTheTreasury.GetRemainingTurns(this.empire, this.empire, null, null, element, stocks, out remainingTurns, out worstStock, out worstCost, out checkPrerequisites, new string[0]);
			cumulatedTurns += remainingTurns;
			cumulatedRemainingTurns[i] = cumulatedTurns;
		}
		return cumulatedRemainingTurns;
	}

	/// <summary>
	/// Variant that passes the technology as element and prerequisite source with a caller-supplied
	/// prerequisite context and the array prerequisite flags.
	/// </summary>
	public int GetTechnologyRemainingTurn(TechnologyDefinition technologyDefinition, PrerequisiteContext prerequisiteContext)
	{
		Game.AssertNotNull(this.ResearchQueue);
		Construction construction = this.ResearchQueue.Get(technologyDefinition);
		ICostProvider element = (ICostProvider)construction ?? technologyDefinition;
		int result = 0;
		DepartmentOfTheTreasury.GetRemainingTurns(this.empire, this.empire, technologyDefinition, technologyDefinition, element, prerequisiteContext, out result, ConstructionFlags.PrerequisiteAsArray);
		return result;
	}

	/// <summary>
	/// Maps how widely a technology is already known to an omniscience descriptor; technologies
	/// tagged as excluded get none.
	/// </summary>
	public SimulationDescriptor GetOmniscienceDescriptor(TechnologyDefinition technologyDefinition)
	{
		if (technologyDefinition.Tags.Contains(ConstructibleTags.TagNoOmniscience))
		{
			return null;
		}
		Game.Assert(this.majorEmpiresCount > 0, "Invalid number of major empires");
		int empiresTechnologyUnlocks = DepartmentOfScience.GetEmpiresTechnologyUnlocks(technologyDefinition.Name);
		// Example with thresholds 0, 25, 50 and 100 and 8 major empires: 3 unlocks give 37.5, the
		// first threshold not below it is 50, so "OmniscienceBonus50PercentsOrLess" is looked up.
		// A value above the last threshold returns null.
		float unlockPercent = 100f * empiresTechnologyUnlocks / this.majorEmpiresCount;
		for (int i = 0; i < this.omniscienceThresholds.Length; i++)
		{
			if (unlockPercent <= this.omniscienceThresholds[i])
			{
				string descriptorName = "OmniscienceBonus" + this.omniscienceThresholds[i].ToString() + "PercentsOrLess";
				SimulationDescriptor result;
				if (!this.descriptorDatabase.TryGetValue(descriptorName, out result))
				{
					Game.LogError("Could not find Descriptor '{0}'", new object[]
					{
						descriptorName
					});
				}
				return result;
			}
		}
		return null;
	}

	/// <summary>
	/// A quadrant is fully researched when no visible technology in it that meets its prerequisites
	/// is still Available, InProgress or Queued.
	/// </summary>
	public bool IsTechnologyQuadrantFullyResearched(StaticString quadrantName)
	{
		ScienceConstructibleElement[] values = this.technologyDatabase.GetValues();
		for (int i = 0; i < values.Length; i++)
		{
			TechnologyDefinition technologyDefinition = values[i] as TechnologyDefinition;
			// Technologies with no stage or no quadrant pass this filter for every quadrant name.
			if (technologyDefinition != null && technologyDefinition.Visibility == TechnologyDefinitionVisibility.Visible && PrerequisiteHelper.CheckPrerequisites(base.Empire, technologyDefinition) && (technologyDefinition.TechnologyStage == null || technologyDefinition.TechnologyStage.TechnologyQuadrant == null || !(technologyDefinition.TechnologyStage.TechnologyQuadrant.Name != quadrantName)))
			{
				ScienceConstructibleElement.State technologyState = this.GetTechnologyState(technologyDefinition);
				if (technologyState == ScienceConstructibleElement.State.Available || technologyState == ScienceConstructibleElement.State.InProgress || technologyState == ScienceConstructibleElement.State.Queued)
				{
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Highest stage number among researched stages of the quadrant, or 0 when none is researched;
	/// stages without a quadrant count for every name.
	/// </summary>
	public int GetCurrentStageNumber(StaticString quadrantName)
	{
		int result = 0;
		ScienceConstructibleElement[] values = this.technologyDatabase.GetValues();
		for (int i = 0; i < values.Length; i++)
		{
			TechnologyStageDefinition technologyStageDefinition = values[i] as TechnologyStageDefinition;
			if (technologyStageDefinition != null && (technologyStageDefinition.TechnologyQuadrant == null || !(technologyStageDefinition.TechnologyQuadrant.Name != quadrantName)))
			{
				ScienceConstructibleElement.State technologyState = this.GetTechnologyState(technologyStageDefinition);
				if (technologyState == ScienceConstructibleElement.State.Researched && technologyStageDefinition.StageNumber > result)
				{
					result = technologyStageDefinition.StageNumber;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Used on load: every researched technology is queued for the shared counts and its unlocked
	/// improvements are announced again to the empire.
	/// </summary>
	private void RefreshAllEmpireTechnologiesUnlock()
	{
		DepartmentOfDevelopment agency = this.empire.GetAgency<DepartmentOfDevelopment>();
		for (int i = 0; i < this.technologies.Count; i++)
		{
			TechnologyDefinition technologyDefinition = this.technologies[i];
			if (this.GetTechnologyState(technologyDefinition) == ScienceConstructibleElement.State.Researched)
			{
				this.IncrementEmpiresTechnologyUnlocks(technologyDefinition);
				ScienceConstructibleElement technology = null;
				if (this.technologyDatabase.TryGetValue(technologyDefinition.Name, out technology))
				{
					this.NotifyEmpireImprovementUnlock(technology, agency);
				}
			}
		}
	}

	/// <summary>
	/// The bonus follows the head of the queue: an empty queue removes every OmniscienceBonus
	/// descriptor, otherwise the head's descriptor replaces the current one or, when there is none,
	/// the bonus is removed.
	/// </summary>
	private void RefreshOmniscienceEffects()
	{
		if (this.ResearchQueue.Length <= 0)
		{
			this.empire.RemoveDescriptorByType("OmniscienceBonus");
			this.empire.Refresh(false);
			return;
		}
		Construction construction = this.ResearchQueue.Peek();
		TechnologyDefinition technologyDefinition = construction.ConstructibleElement as TechnologyDefinition;
		Game.AssertNotNull(technologyDefinition);
		SimulationDescriptor omniscienceDescriptor = this.GetOmniscienceDescriptor(technologyDefinition);
		if (omniscienceDescriptor != null)
		{
			this.empire.SwapDescriptor(omniscienceDescriptor);
		}
		else
		{
			this.empire.RemoveDescriptorByType("OmniscienceBonus");
		}
		this.empire.Refresh(false);
	}

	/// <summary>
	/// Blocks ending the turn only for the active player's empire when not forced, and only if it
	/// has a home system, an empty queue and research left; it then raises the technology-needed
	/// event.
	/// </summary>
	private bool EndTurnValidator(bool force)
	{
		if (this.playerControllerRepository.Target.ActivePlayerController.Empire == base.Empire && !force)
		{
			DepartmentOfTheInterior agency = base.Empire.GetAgency<DepartmentOfTheInterior>();
			if (agency != null && agency.HomeSystemNode != null && this.ResearchQueue.Length == 0 && !this.AllResearchCompleted)
			{
				this.eventService.Target.Notify(new EventTechnologyNeeded(base.Empire));
				// The end of turn goes through only if that notification is set to silent.
				return GuiNotification.IsSilent<NotificationTechnologyNeeded>();
			}
		}
		return true;
	}

	/// <summary>
	/// Follow-up work after an unlock. The order matters: links referencing the technology,
	/// improvement notifications, the local event, the pending shared count, events on the event
	/// service, then the stage cascade, and finally a call to the service for the active player.
	/// </summary>
	private void OnTechnologyUnlocked(ConstructibleElement technology, bool silent = false, bool displayNotification = true, bool displayStageNotification = true, bool applyPopulationEvents = true)
	{
		if (technology == null)
		{
			throw new ArgumentNullException("technology");
		}
		ScienceConstructibleElement scienceConstructibleElement = (ScienceConstructibleElement)technology;
		// Linking may unlock further technologies through ComputeUnlockAutoTechnologies, so this
		// can recurse back into UnlockTechnology.
		this.ComputeUnlockLinks(scienceConstructibleElement);
		this.NotifyEmpireImprovementUnlock(scienceConstructibleElement, null);
		TechnologyDefinition technologyDefinition = technology as TechnologyDefinition;
		// The silent flag only suppresses this event; the event service notifications below are
		// still sent.
		if (!silent && this.TechnologyUnlocked != null)
		{
			this.TechnologyUnlocked(this, technology);
		}
		// Minor empires never add to the shared counts.
		if (technologyDefinition != null && this.empire is MajorEmpire)
		{
			this.IncrementEmpiresTechnologyUnlocks(technologyDefinition);
		}
		if (this.eventService.IsAlive)
		{
			if (technologyDefinition != null)
			{
				this.eventService.Target.Notify(new EventTechnologyUnlocked(this.empire, technologyDefinition, displayNotification, applyPopulationEvents));
			}
			TechnologyStageDefinition technologyStageDefinition = technology as TechnologyStageDefinition;
			if (technologyStageDefinition != null)
			{
				this.eventService.Target.Notify(new EventTechnologyStageUnlocked(this.empire, technologyStageDefinition, displayStageNotification));
			}
		}
		// Stage checks come after the unlock because the new technology may raise a stage's count
		// to its threshold.
		this.ComputeUnlockTechnologyStages(displayStageNotification);
		IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(playerControllerService);
		// The call below is made only when the active player controls this empire; for a
		// technology, the stage name is its stage reference.
		if (playerControllerService.ActivePlayerController != null && playerControllerService.ActivePlayerController.Empire.Index == base.Empire.Index)
		{
			IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
			Game.AssertNotNull(prismGameService);
			bool isStage = technology is TechnologyStageDefinition;
			string stageName;
			if (isStage)
			{
				stageName = technology.Name;
			}
			else
			{
				stageName = technologyDefinition.TechnologyStageReference;
			}
			prismGameService.OnTechnologyUnlock(technology.Name, stageName, isStage);
		}
	}

	/// <summary>
	/// A newly linked technology may make auto-unlock technologies available, so they are checked
	/// before the event is raised.
	/// </summary>
	private void OnTechnologyLinkUnlocked(TechnologyLinkDefinition technologyLink, bool silent = false)
	{
		if (technologyLink == null)
		{
			throw new NullReferenceException("technologyLink");
		}
		this.ComputeUnlockAutoTechnologies();
		if (!silent && this.TechnologyLinkUnlocked != null)
		{
			this.TechnologyLinkUnlocked(this, technologyLink);
		}
	}

	/// <summary>
	/// A Completed action unlocks the element with all notifications and a forced suggestion
	/// refresh before listeners are told; every action ends with an omniscience refresh because the
	/// head may have changed.
	/// </summary>
	private void OnResearchQueueChanged(Construction contruction, ConstructionChangeEventAction action)
	{
		if (contruction == null)
		{
			throw new ArgumentNullException("contruction");
		}
		if (action == ConstructionChangeEventAction.Completed)
		{
			this.UnlockTechnology((ScienceConstructibleElement)contruction.ConstructibleElement, false, true, true, true, true, true);
		}
		if (this.ResearchQueueChanged != null)
		{
			this.ResearchQueueChanged(this, new ConstructionChangeEventArgs(action, null, contruction));
		}
		this.RefreshOmniscienceEffects();
	}

	/// <summary>
	/// Unlocks every link that references the technology and is now Available; interactive links
	/// are left for the InteractWithTechnologyLink order, which charges their costs.
	/// </summary>
	private void ComputeUnlockLinks(ScienceConstructibleElement technology)
	{
		if (technology == null)
		{
			throw new NullReferenceException("technology");
		}
		for (int i = 0; i < this.technologyLinks.Count; i++)
		{
			TechnologyLinkDefinition technologyLinkDefinition = this.technologyLinks[i];
			if (technologyLinkDefinition.ReferencesTechnology(technology))
			{
				if (!(technologyLinkDefinition is InteractiveTechnologyLinkDefinition))
				{
					if (this.GetTechnologyLinkState(technologyLinkDefinition) == TechnologyLinkDefinition.State.Available)
					{
						this.UnlockTechnologyLink(technologyLinkDefinition, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Unlocks every stage whose state is Available. Each unlock calls back here through
	/// OnTechnologyUnlocked, so stages cascade until none is Available.
	/// </summary>
	private void ComputeUnlockTechnologyStages(bool displayStageNotification = true)
	{
		for (int i = 0; i < this.technologyStages.Count; i++)
		{
			TechnologyStageDefinition technologyStageDefinition = this.technologyStages[i];
			ScienceConstructibleElement.State technologyState = this.GetTechnologyState(technologyStageDefinition);
			if (technologyState == ScienceConstructibleElement.State.Available)
			{
				this.UnlockTechnology(technologyStageDefinition, false, true, displayStageNotification, true, true, false);
			}
		}
	}

	private void ComputeUnlockAutoTechnologies()
	{
		ScienceConstructibleElement[] values = this.technologyDatabase.GetValues();
		for (int i = 0; i < values.Length; i++)
		{
			this.ComputeUnlockAutoTechnology(values[i]);
		}
	}

	/// <summary>
	/// Only AutoUnlock elements in the Available state are unlocked, and only after their
	/// prerequisites are checked again with the prerequisite flag.
	/// </summary>
	private void ComputeUnlockAutoTechnology(ScienceConstructibleElement technology)
	{
		if (technology == null)
		{
			throw new NullReferenceException("technology");
		}
		if (!technology.AutoUnlock)
		{
			return;
		}
		if (this.GetTechnologyState(technology) != ScienceConstructibleElement.State.Available)
		{
			return;
		}
		if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.empire, technology, ConstructionFlags.Prerequisite))
		{
			this.UnlockTechnology(technology, false, true, true, true, true, false);
		}
	}

	/// <summary>
	/// Suggests one technology per quadrant for a human major empire. Candidates are visible,
	/// staged technologies that are Available, InProgress or Queued; a zero-cost one wins its
	/// quadrant outright, otherwise the highest formula result per research unit wins, and a
	/// technology without a formula scores minus its cost.
	/// </summary>
	private void ComputeSuggestedTechnologies()
	{
		this.suggestedTechnologies.Clear();
		this.suggestedTechnologyNames.Clear();
		// The lists are cleared first, so AI empires always end with no suggestions.
		if (this.empire.IsControlledByAI)
		{
			return;
		}
		List<TechnologyDefinition> candidateTechnologies = new List<TechnologyDefinition>();
		List<TechnologyHelperVariableDefinition> helperVariables = new List<TechnologyHelperVariableDefinition>();
		for (int i = 0; i < this.technologies.Count; i++)
		{
			TechnologyDefinition technologyDefinition = this.technologies[i];
			ScienceConstructibleElement.State technologyState = this.GetTechnologyState(technologyDefinition);
			// Technologies already in progress or queued stay candidates, so a suggestion can be
			// one already being researched.
			if (technologyState != ScienceConstructibleElement.State.Available && technologyState != ScienceConstructibleElement.State.InProgress && technologyState != ScienceConstructibleElement.State.Queued)
			{
				continue;
			}
			if (technologyDefinition.Visibility != TechnologyDefinitionVisibility.Visible)
			{
				continue;
			}
			if (technologyDefinition.TechnologyStage == null)
			{
				continue;
			}
			candidateTechnologies.Add(technologyDefinition);
			for (int j = 0; j < technologyDefinition.RequiredTechnologyHelperVariables.Length; j++)
			{
				TechnologyHelperVariableDefinition technologyHelperVariableDefinition = technologyDefinition.RequiredTechnologyHelperVariables[j];
				if (technologyHelperVariableDefinition == null)
				{
					Data.LogError("Could not retrieve TechnologyHelperVariableDefinition '{0}'", new object[]
					{
						technologyDefinition.RequiredTechnologyScoreVariablesReferences[j].Name
					});
				}
				else if (!helperVariables.Contains(technologyHelperVariableDefinition))
				{
					helperVariables.Add(technologyHelperVariableDefinition);
				}
			}
		}
		this.technologyHelperContext.Build(this.empire);
		this.scoreInterpreterContext.Clear();
		for (int k = 0; k < helperVariables.Count; k++)
		{
			this.scoreInterpreterContext.Register(helperVariables[k].Name, helperVariables[k].GetValue(this.technologyHelperContext));
		}
		this.costInterpreterContext.Clear();
		this.costInterpreterContext.Register(InterpreterContext.ContextName, base.Empire.SimulationObject);
		this.costInterpreterContext.Register("StockLocation", base.Empire.SimulationObject);
		// Keyed by quadrant name; the winner of each quadrant ends up in the suggestion list.
		Dictionary<StaticString, TechnologyDefinition> bestTechnologyByQuadrant = new Dictionary<StaticString, TechnologyDefinition>();
		Dictionary<StaticString, float> bestScoreByQuadrant = new Dictionary<StaticString, float>();
		for (int l = 0; l < candidateTechnologies.Count; l++)
		{
			TechnologyDefinition candidate = candidateTechnologies[l];
			Game.AssertNotNull(candidate.TechnologyStage);
			Game.AssertNotNull(candidate.TechnologyStage.TechnologyQuadrant);
			StaticString quadrantName = candidate.TechnologyStage.TechnologyQuadrant.Name;
			float researchCost = 0f;
			if (candidate.Costs != null)
			{
				for (int m = 0; m < candidate.Costs.Length; m++)
				{
					ICost cost = candidate.Costs[m];
					if (!(cost.ResourceName != DepartmentOfTheTreasury.Resources.EmpireResearch))
					{
						float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, candidate, cost, this.costInterpreterContext);
						researchCost += productionCostWithBonus;
					}
				}
			}
			// A free technology is stored with the maximum score; a later free one in the same
			// quadrant replaces it.
			if (researchCost <= 0f)
			{
				bestTechnologyByQuadrant[quadrantName] = candidate;
				bestScoreByQuadrant[quadrantName] = float.MaxValue;
			}
			else
			{
				float bestScore;
				if (!bestScoreByQuadrant.TryGetValue(quadrantName, out bestScore))
				{
					bestScore = float.MinValue;
				}
				// Once a quadrant holds the maximum score, costed candidates are no longer
				// evaluated there.
				if (bestScore != float.MaxValue)
				{
					float score = 0f;
					if (candidate.TechnologyHelperScoreTokens != null)
					{
						try
						{
							score = (float)Interpreter.Execute(candidate.TechnologyHelperScoreTokens, this.scoreInterpreterContext);
							score /= researchCost;
						}
						catch (Exception ex)
						{
							Game.LogError("TechnologyDefinition '{0}' HelperFormula raised an exception.", new object[]
							{
								candidate.Name
							});
							Game.LogException(ex);
						}
					}
					else
					{
						// Without a formula the cheaper technology wins: costs of 100 and 200
						// score -100 and -200.
						score = -researchCost;
					}
					// Example: A scores 40 over cost 200 = 0.2 and B without a formula scores
					// -100; A wins. A formula that throws leaves score at 0 for the comparison.
					if (score > bestScore)
					{
						bestTechnologyByQuadrant[quadrantName] = candidate;
						bestScoreByQuadrant[quadrantName] = score;
					}
				}
			}
		}
		// The list follows the dictionary's enumeration order, not any ranking between quadrants.
		foreach (KeyValuePair<StaticString, TechnologyDefinition> quadrantEntry in bestTechnologyByQuadrant)
		{
			this.suggestedTechnologies.Add(quadrantEntry.Value);
			this.suggestedTechnologyNames.Add(quadrantEntry.Value.Name);
		}
	}

	/// <summary>
	/// Adds one to the shared count of every technology recorded since the last flush, creating
	/// entries at 1, then empties the pending list so a later flush does not count it again.
	/// </summary>
	private void ComputeEmpireTechnologiesUnlock()
	{
		if (this.turnEmpireTechnologiesUnlocks.Count > 0)
		{
			for (int i = 0; i < this.turnEmpireTechnologiesUnlocks.Count; i++)
			{
				StaticString key = this.turnEmpireTechnologiesUnlocks[i];
				if (DepartmentOfScience.empiresTechnologiesUnlocks.ContainsKey(key))
				{
					DepartmentOfScience.empiresTechnologiesUnlocks[key]++;
				}
				else
				{
					DepartmentOfScience.empiresTechnologiesUnlocks.Add(key, 1);
				}
			}
			this.turnEmpireTechnologiesUnlocks.Clear();
		}
	}

	/// <summary>
	/// Tells the empire about every element the technology unlocks; callers in a loop pass the
	/// development department so it is not fetched again each time.
	/// </summary>
	private void NotifyEmpireImprovementUnlock(ScienceConstructibleElement technology, DepartmentOfDevelopment departmentOfDevelopment = null)
	{
		if (departmentOfDevelopment == null)
		{
			departmentOfDevelopment = this.empire.GetAgency<DepartmentOfDevelopment>();
		}
		List<ScienceConstructibleElement.Unlockable> unlocksByTechnology = technology.GetUnlocksByTechnology();
		if (unlocksByTechnology != null)
		{
			for (int i = 0; i < unlocksByTechnology.Count; i++)
			{
				this.empire.NotifyUnlock(unlocksByTechnology[i].Element, departmentOfDevelopment);
			}
		}
	}

	/// <summary>
	/// Feeds stock into queued research in queue order. For each non-instant cost with something
	/// missing, the treasury pays up to the missing amount, then research from ShareScience
	/// partners whose queue head is the same technology tops it up. The first construction left
	/// incomplete stops the loop, so later entries receive nothing this turn.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeResearch(string context, string name)
	{
		Game.AssertNotNull(this.ResearchQueue);
		ReadOnlyCollection<Construction> pendingConstructions = this.ResearchQueue.PendingConstructions;
		for (int i = 0; i < pendingConstructions.Count; i++)
		{
			Construction construction = pendingConstructions[i];
			if (construction == null)
			{
				Diagnostics.LogError("A pending research is null.");
			}
			else if (construction.ConstructibleElement == null)
			{
				Diagnostics.LogError("A pending researched technology is null.");
			}
			else if (construction.ConstructibleElement.Costs != null && construction.ConstructibleElement.Costs.Length != 0)
			{
				// Constructions whose prerequisites fail are skipped without stopping the loop;
				// CancelUnavailableResearches removes them later in the turn.
				if (PrerequisiteHelper.CheckPrerequisites(this.empire, construction.ConstructibleElement))
				{
					bool isCompleted = true;
					for (int j = 0; j < construction.ConstructibleElement.Costs.Length; j++)
					{
						// Instant costs are paid when queued and on-completion costs when done, so
						// neither is accumulated here.
						if (!construction.ConstructibleElement.Costs[j].Instant)
						{
							if (!construction.ConstructibleElement.Costs[j].InstantOnCompletion)
							{
								ResourceStock resourceStock = construction.CurrentStocks[j];
								StaticString resourceName = construction.ConstructibleElement.Costs[j].ResourceName;
								float stock = resourceStock.Stock;
								float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, construction.ConstructibleElement, construction.ConstructibleElement.Costs[j], null);
								// Bonus-adjusted cost minus stock already invested; nothing
								// happens for a cost already covered.
								float missingAmount = productionCostWithBonus - stock;
								if (missingAmount > 0f)
								{
									float availableStock;
									if (!this.departmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, resourceName, out availableStock, false))
									{
										Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[]
										{
											resourceName,
											base.Empire.SimulationObject.Name
										});
									}
									else
									{
										float sharedResearch = 0f;
										// Treasury transfer and partner sharing below apply only
										// to EmpireResearch costs.
										if (resourceName != DepartmentOfTheTreasury.Resources.EmpireResearch)
										{
											continue;
										}
										DepartmentOfForeignAffairs foreignAffairs = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
										// Sums the net research of each partner whose current
										// research is the same technology; the amount is only
										// read, nothing is withdrawn from the partner.
										for (int k = 0; k < foreignAffairs.DiplomaticRelations.Count; k++)
										{
											DiplomaticRelation diplomaticRelation = foreignAffairs.DiplomaticRelations[k];
											if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.ShareScience))
											{
												Empire otherEmpire = diplomaticRelation.GetOtherEmpire();
												Game.AssertNotNull(otherEmpire);
												DepartmentOfScience otherScience = otherEmpire.GetAgency<DepartmentOfScience>();
												if (otherScience == null)
												{
													Game.LogWarning("Empire#{0} has no DepartmentOfScience", new object[]
													{
														otherEmpire.Index,
													});
												}
												else if (otherScience.ResearchQueue.Length > 0)
												{
													Construction otherResearch = otherScience.ResearchQueue.PeekAt(0);
													if (otherResearch == null)
													{
														Game.LogError("Research is null", new object[0]);
													}
													else if (otherResearch.ConstructibleElement == null)
													{
														Game.LogError("Cosntructible element is null.", new object[0]);
													}
													else if (otherResearch.ConstructibleElement.Name == construction.ConstructibleElement.Name)
													{
														DepartmentOfTheTreasury otherTreasury = otherEmpire.GetAgency<DepartmentOfTheTreasury>();
														if (otherTreasury == null)
														{
															Game.LogError("Empire does not have a DepartmentOfTheTreasury.", new object[0]);
														}
														else
														{
															float otherNetResearch = 0f;
															if (!otherTreasury.TryGetNetResourceValue(otherEmpire.SimulationObject, resourceName, out otherNetResearch, false))
															{
																Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[]
																{
																	resourceName,
																	otherEmpire.SimulationObject.Name
																});
															}
															else
															{
																sharedResearch += otherNetResearch;
															}
														}
													}
												}
											}
										}
										// Never takes more than the treasury holds: the withdrawal
										// is the smaller of the missing amount and the available
										// stock.
										float transferredAmount = Math.Min(missingAmount, availableStock);
										if (this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, resourceName, -transferredAmount))
										{
											resourceStock.Stock += transferredAmount;
										}
										else
										{
											Diagnostics.LogWarning("Transfer of resource '{0}' is not possible.", new object[]
											{
												construction.ConstructibleElement.Costs[j].ResourceName
											});
										}
										missingAmount = productionCostWithBonus - resourceStock.Stock;
										// Example: cost 100, stock 40, treasury 30 → stock 70
										// after the transfer; with 50 shared the remaining 30 is
										// added, so stock reaches 100 and the cost counts as
										// covered.
										if (missingAmount > 0f && sharedResearch > 0f)
										{
											float sharedAmount = Math.Min(missingAmount, sharedResearch);
											resourceStock.Stock += sharedAmount;
										}
										missingAmount = productionCostWithBonus - resourceStock.Stock;
										isCompleted &= (missingAmount <= 0f);
									}
								}
							}
						}
					}
					// The flag lets ComputeUnlockResearches, which runs next, treat the
					// construction as finished without comparing stocks again.
					construction.ConsiderAsCompleted = isCompleted;
					if (!isCompleted)
					{
						break;
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Removes queued research whose stage is NotAvailable or whose prerequisites fail, raising a
	/// Cancelled change for each.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_CancelUnavailableResearches(string context, string name)
	{
		// Backward loop because entries are removed while iterating by index.
		for (int i = this.ResearchQueue.Length - 1; i >= 0; i--)
		{
			Construction construction = this.ResearchQueue.PeekAt(i);
			if(construction == null)
			{
				throw new NullReferenceException("pendingResearch");
			}
			TechnologyDefinition technologyDefinition = construction.ConstructibleElement as TechnologyDefinition;
			Game.AssertNotNull(technologyDefinition);
			ScienceConstructibleElement.State technologyState = this.GetTechnologyState(technologyDefinition.TechnologyStageReference);
			if (technologyState == ScienceConstructibleElement.State.NotAvailable || !PrerequisiteHelper.CheckPrerequisites(this.empire, construction.ConstructibleElement))
			{
				this.ResearchQueue.Remove(construction);
				this.OnResearchQueueChanged(construction, ConstructionChangeEventAction.Cancelled);
			}
		}
		yield break;
	}

	/// <summary>
	/// Completes research from the head of the queue while possible: a head with failing
	/// prerequisites is cancelled and the next one tried; a complete head is paid, dequeued and
	/// unlocked; an incomplete or unaffordable head stops the loop. Then, unless already set, it
	/// recomputes whether all research is completed.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeUnlockResearches(string context, string name)
	{
		while (this.ResearchQueue.Length > 0)
		{
			Construction construction = this.ResearchQueue.Peek();
			ConstructibleElement constructibleElement = construction.ConstructibleElement as ConstructibleElement;
			// Cancelling here lets the loop go on with the next head in the same turn.
			if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(base.Empire.SimulationObject, constructibleElement, ConstructionFlags.Prerequisite))
			{
				this.ResearchQueue.Remove(construction);
				this.OnResearchQueueChanged(construction, ConstructionChangeEventAction.Cancelled);
			}
			else
			{
				bool isCompleted = true;
				// Set by ComputeResearch when the stocks covered every cost, including shared
				// research.
				if (construction.ConsiderAsCompleted)
				{
					isCompleted = true;
				}
				else if (construction.ConstructibleElement.Costs != null && construction.ConstructibleElement.Costs.Length > 0)
				{
					for (int i = 0; i < construction.ConstructibleElement.Costs.Length; i++)
					{
						if (!construction.ConstructibleElement.Costs[i].Instant)
						{
							if (!construction.ConstructibleElement.Costs[i].InstantOnCompletion)
							{
								ResourceStock resourceStock = construction.CurrentStocks[i];
								float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, construction.ConstructibleElement, construction.ConstructibleElement.Costs[i], null);
								isCompleted &= (productionCostWithBonus <= resourceStock.Stock);
							}
						}
					}
				}
				// Completion costs are all checked before any is paid, so a head that cannot
				// afford one pays nothing and stays at the head.
				if (isCompleted)
				{
					bool canPayOnCompletion = true;
					for (int j = 0; j < construction.ConstructibleElement.Costs.Length; j++)
					{
						if (construction.ConstructibleElement.Costs[j].InstantOnCompletion)
						{
							ICost cost = construction.ConstructibleElement.Costs[j];
							float transferAmount = -DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, construction.ConstructibleElement, cost, null);
							if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire.SimulationObject, cost.ResourceName, ref transferAmount))
							{
								canPayOnCompletion = false;
								break;
							}
						}
					}
					if(!canPayOnCompletion)
					{
						break;
					}
					for (int k = 0; k < construction.ConstructibleElement.Costs.Length; k++)
					{
						if (construction.ConstructibleElement.Costs[k].InstantOnCompletion)
						{
							ICost costOnCompletion = construction.ConstructibleElement.Costs[k];
							float resources = -DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, construction.ConstructibleElement, costOnCompletion, null);
							this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, costOnCompletion.ResourceName, resources);
						}
					}
					// Dequeued and unregistered before the Completed change, whose
					// UnlockTechnology call also drops the construction from the in-progress list.
					this.ResearchQueue.Dequeue();
					this.gameEntityRepository.Target.Unregister(construction);
					base.Empire.Refresh(false);
					this.OnResearchQueueChanged(construction, ConstructionChangeEventAction.Completed);
				}
				else
				{
					break;
				}
			}
		}
		// Once true the flag is never recomputed here; the scan stops at the first technology that
		// keeps it false.
		if (!this.AllResearchCompleted)
		{
			this.AllResearchCompleted = true;
			foreach (ScienceConstructibleElement element in this.technologyDatabase.GetValues())
			{
				TechnologyDefinition technologyDefinition = element as TechnologyDefinition;
				if (technologyDefinition != null)
				{
					if (technologyDefinition.Visibility == TechnologyDefinitionVisibility.Visible)
					{
						if (PrerequisiteHelper.CheckPrerequisites(this.empire, element))
						{
							ScienceConstructibleElement.State technologyState = this.GetTechnologyState(technologyDefinition);
							// Available and InProgress break out of the switch to clear the flag,
							// as does Queued; every other state moves on to the next technology.
							switch (technologyState)
							{
								case ScienceConstructibleElement.State.Available:
									break;
								case ScienceConstructibleElement.State.InProgress:
									break;
								default:
									if (technologyState != ScienceConstructibleElement.State.Queued)
									{
										continue;
									}
									break;
							}
							this.AllResearchCompleted = false;
							break;
						}
					}
				}
			}
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_Introduction_ComputeUnlockStages(string context, string name)
	{
		this.ComputeUnlockTechnologyStages(false);
		yield break;
	}

	/// <summary>
	/// Runs at PreResourceCollection, so HasBuyoutTechnologyThisTurn covers buyouts made since the
	/// previous resource collection.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ClearTechnologiesBuyoutThisTurn(string context, string name)
	{
		this.technologiesBuyoutsThisTurn.Clear();
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ComputeUnlockStages(string context, string name)
	{
		this.ComputeUnlockTechnologyStages(true);
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ComputeEmpireUnlocks(string context, string name)
	{
		this.ComputeEmpireTechnologiesUnlock();
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ComputeAutoUnlock(string context, string name)
	{
		this.ComputeUnlockAutoTechnologies();
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_RefreshOmniscienceEffects(string context, string name)
	{
		this.RefreshOmniscienceEffects();
		yield break;
	}

	/// <summary>
	/// Accepts the order only for an existing construction that allows buyout, is not about to be
	/// cancelled and is not already bought out. For a paid order it stores the bonus-adjusted cost
	/// on the order and checks that the treasury can pay it.
	/// </summary>
	private bool BuyoutTechnologyPreprocessor(OrderBuyoutTechnology order)
	{
		IGameEntity gameEntity;
		if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGameEntityGUID, out gameEntity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			return false;
		}
		if (!(gameEntity is Construction))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Construction", new object[]
			{
				this.empire,
				order.GetType(),
				gameEntity
			});
			return false;
		}
		Construction construction = gameEntity as Construction;
		Game.AssertNotNull(construction);
		if (construction.ConstructibleElement.Tags.Contains(ConstructibleTags.TagNoBuyout))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be bought out", new object[]
			{
				this.empire,
				order.GetType(),
				gameEntity
			});
			return false;
		}
		if (construction.WillBeCancelled())
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is about to be cancelled", new object[]
			{
				this.empire,
				order.GetType(),
				gameEntity
			});
			return false;
		}
		if (construction.IsAlreadyBoughtOut)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is already bought out", new object[]
			{
				this.empire,
				order.GetType(),
				gameEntity
			});
			return false;
		}
		// The cost is computed here and read by the processor, so both use the same amount.
		if (!order.Free)
		{
			order.BuyoutCost = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(construction.ConstructionContext, construction, order.ResourceName);
			DepartmentOfTheTreasury agency = base.Empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(agency);
			float buyoutAmount = -order.BuyoutCost;
			if (!agency.IsTransferOfResourcePossible(base.Empire.SimulationObject, order.ResourceName, ref buyoutAmount))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[]
				{
					this.empire,
					order.GetType(),
					order.BuyoutCost,
					order.ResourceName
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Marks the construction as bought out, charges the stored cost for a paid order, removes and
	/// unregisters it, reports a Buyout change, unlocks the technology without the technology
	/// notification, refreshes node visibility and records the name for this turn.
	/// </summary>
	private IEnumerator BuyoutTechnologyProcessor(OrderBuyoutTechnology order)
	{
		order.Log();
		IGameEntity gameEntity;
		if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGameEntityGUID, out gameEntity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			yield break;
		}
		if (!(gameEntity is Construction))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Construction", new object[]
			{
				this.empire,
				order.GetType(),
				gameEntity
			});
			yield break;
		}
		Construction construction = gameEntity as Construction;
		Game.AssertNotNull(construction);
		// Set before anything else, so the preprocessor rejects a second buyout of the same
		// construction.
		construction.IsAlreadyBoughtOut = true;
		if (!order.Free)
		{
			DepartmentOfTheTreasury agency = base.Empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(agency);
			if (!agency.TryTransferResources(base.Empire.SimulationObject, order.ResourceName, -order.BuyoutCost))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[]
				{
					this.empire,
					order.GetType(),
					order.BuyoutCost,
					order.ResourceName
				});
			}
		}
		this.ResearchQueue.Remove(construction);
		this.gameEntityRepository.Target.Unregister(construction);
		this.OnResearchQueueChanged(construction, ConstructionChangeEventAction.Buyout);
		this.UnlockTechnology(construction.ConstructibleElement as ScienceConstructibleElement, false, false, true, true, true, true);
		INodesVisibilityManagementService nodesVisibilityManagementService = Services.GetService<INodesVisibilityManagementService>();
		Game.AssertNotNull(nodesVisibilityManagementService);
		nodesVisibilityManagementService.RefreshGameNodesVisibility();
		// The element name is read after removal; the construction object itself is still valid
		// here.
		this.technologiesBuyoutsThisTurn.Add(construction.ConstructibleElement.Name);
		yield break;
	}

	/// <summary>
	/// Accepts the order only when the entity exists and is in this empire's research queue.
	/// </summary>
	private bool CancelResearchPreprocessor(OrderCancelResearch order)
	{
		Game.AssertNotNull(order);
		Construction research;
		if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGameEntityGUID, out research))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			return false;
		}
		Game.Assert(this.ResearchQueue != null);
		if (!this.ResearchQueue.Contains(research))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The context's construction queue does not contain the construction.", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Refunds the stock held for instant costs, then removes the construction from the queue. It
	/// stays in researchesInProgress, so progress on non-instant costs is kept for a later
	/// re-queue.
	/// </summary>
	private IEnumerator CancelResearchProcessor(OrderCancelResearch order)
	{
		Game.AssertNotNull(order);
		order.Log();
		Construction research;
		if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGameEntityGUID, out research))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			yield break;
		}
		if (research.ConstructibleElement.Costs != null && research.ConstructibleElement.Costs.Length > 0)
		{
			for (int i = 0; i < research.CurrentStocks.Length; i++)
			{
				// Only instant costs with a positive stock are refunded; the first failed refund
				// ends the order with the research still queued.
				if (research.CurrentStocks[i].Stock > 0f && research.ConstructibleElement.Costs[i].Instant && !this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, research.CurrentStocks[i].ResourceName, research.CurrentStocks[i].Stock))
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not transfer {2} {3}", new object[]
					{
						this.empire,
						order.GetType(),
						research.CurrentStocks[i].Stock,
						research.CurrentStocks[i].ResourceName
					});
					yield break;
				}
			}
		}
		this.ResearchQueue.Remove(research);
		this.OnResearchQueueChanged(research, ConstructionChangeEventAction.Cancelled);
		yield break;
	}

	/// <summary>
	/// Checks the link name, that it is an interactive link, its prerequisites, and that each cost
	/// can be paid on its own; the processor charges these costs.
	/// </summary>
	private bool InteractWithTechnologyLinkPreprocessor(OrderInteractWithTechnologyLink order)
	{
		Game.AssertNotNull(order);
		if (StaticString.IsNullOrEmpty(order.InteractiveTechnologyLinkName))
		{
			Game.LogError("Order preprocessor failed because the definition name is null.", new object[0]);
			return false;
		}
		TechnologyLinkDefinition technologyLinkDefinition;
		if (!this.technologyLinkDatabase.TryGetValue(order.InteractiveTechnologyLinkName, out technologyLinkDefinition))
		{
			Game.LogError("Order preprocessor failed because the link definition could not be retrieved from database.", new object[0]);
			return false;
		}
		InteractiveTechnologyLinkDefinition interactiveTechnologyLinkDefinition = technologyLinkDefinition as InteractiveTechnologyLinkDefinition;
		if (interactiveTechnologyLinkDefinition == null)
		{
			Game.LogError("Order preprocessor failed because the definition is not of type InteractiveTechnologyLinkDefinition.", new object[0]);
			return false;
		}
		if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(this.empire, interactiveTechnologyLinkDefinition, ConstructionFlags.Prerequisite))
		{
			Game.LogError("Order preprocessor failed because prerequisites are not met.", new object[0]);
			return false;
		}
		for (int i = 0; i < interactiveTechnologyLinkDefinition.Costs.Length; i++)
		{
			ICost cost = interactiveTechnologyLinkDefinition.Costs[i];
			float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, interactiveTechnologyLinkDefinition, cost, null);
			float transferAmount = -productionCostWithBonus;
			if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire.SimulationObject, cost.ResourceName, ref transferAmount))
			{
				Game.LogError("Order preprocessor failed because the empire cannot afford the transfer of {0} units of '{1}'.", new object[]
				{
					productionCostWithBonus,
					cost.ResourceName
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks availability again, pays every cost in order and then unlocks the link; a failed
	/// payment ends the order without the unlock.
	/// </summary>
	private IEnumerator InteractWithTechnologyLinkProcessor(OrderInteractWithTechnologyLink order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		if (StaticString.IsNullOrEmpty(order.InteractiveTechnologyLinkName))
		{
			Game.LogError("Order processor failed because the definition name is null.", new object[0]);
			yield break;
		}
		TechnologyLinkDefinition technologyLinkDefinition;
		if (!this.technologyLinkDatabase.TryGetValue(order.InteractiveTechnologyLinkName, out technologyLinkDefinition))
		{
			Game.LogError("Order processor failed because the link definition could not be retrieved from database.", new object[0]);
			yield break;
		}
		InteractiveTechnologyLinkDefinition interactiveTechnologyLinkDefinition = technologyLinkDefinition as InteractiveTechnologyLinkDefinition;
		if (interactiveTechnologyLinkDefinition == null)
		{
			Game.LogError("Order processor failed because the definition is not of type InteractiveTechnologyLinkDefinition.", new object[0]);
			yield break;
		}
		if (!interactiveTechnologyLinkDefinition.IsAvailable(this.empire))
		{
			Game.LogError("Order processor failed because prerequisites are not met.", new object[0]);
			yield break;
		}
		for (int i = 0; i < interactiveTechnologyLinkDefinition.Costs.Length; i++)
		{
			ICost cost = interactiveTechnologyLinkDefinition.Costs[i];
			float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, interactiveTechnologyLinkDefinition, cost, null);
			float resources = -productionCostWithBonus;
			if (!this.departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, cost.ResourceName, resources))
			{
				Game.LogError("Order processor failed because the empire cannot afford the transfer of {0} units of '{1}'.", new object[]
				{
					productionCostWithBonus,
					cost.ResourceName
				});
				yield break;
			}
		}
		this.UnlockTechnologyLink(interactiveTechnologyLinkDefinition, false);
		yield break;
	}

	/// <summary>
	/// Accepts a valid GUID of a construction in this queue whose target index lies in [0, Length);
	/// with 3 queued entries, indices 0 to 2 pass.
	/// </summary>
	private bool MoveResearchPreprocessor(OrderMoveResearch order)
	{
		Game.AssertNotNull(order);
		if (!order.ConstructionGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID is not valid.", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		Construction item;
		if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGUID, out item))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGUID
			});
			return false;
		}
		Game.Assert(this.ResearchQueue != null);
		if (!this.ResearchQueue.Contains(item))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The context's construction queue does not contain the construction #{2}.", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGUID
			});
			return false;
		}
		if (order.IndexOffset < 0 || order.IndexOffset >= this.ResearchQueue.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the target index ({2}) is too high.", new object[]
			{
				this.empire,
				order.GetType(),
				order.IndexOffset
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The queue's Move places the construction at the given index, then the change is raised so
	/// listeners and the omniscience bonus update.
	/// </summary>
	private IEnumerator MoveResearchProcessor(OrderMoveResearch order)
	{
		Game.AssertNotNull(order);
		order.Log();
		Construction item;
		if (!this.gameEntityRepository.Target.TryGetValue(order.ConstructionGUID, out item))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGUID
			});
			yield break;
		}
		this.ResearchQueue.Move(item, order.IndexOffset);
		this.OnResearchQueueChanged(item, ConstructionChangeEventAction.Cancelled);
		yield break;
	}

	/// <summary>
	/// Prepares the order: checks the technology is Available, builds one stock per cost with
	/// progress from an earlier construction of the same technology, sets instant costs to their
	/// full amount after checking the treasury holds it, and picks the construction GUID, new or
	/// reused.
	/// </summary>
	private bool QueueResearchPreprocessor(OrderQueueResearch order)
	{
		Game.AssertNotNull(order);
		Game.Assert(this.technologyDatabase != null);
		ScienceConstructibleElement scienceConstructibleElement;
		if (!this.technologyDatabase.TryGetValue(order.ConstructibleElementName, out scienceConstructibleElement))
		{
			Game.LogError("Order preprocessing failed because the technology {0} is not in the technology database.", new object[]
			{
				order.ConstructibleElementName
			});
			return false;
		}
		ScienceConstructibleElement.State technologyState = this.GetTechnologyState(scienceConstructibleElement);
		if (technologyState != ScienceConstructibleElement.State.Available)
		{
			Game.LogWarning("{0} preprocessing failed because {1} is not available. State = {2}", new object[]
			{
				order.GetType(),
				order.ConstructibleElementName,
				technologyState.ToString()
			});
			return false;
		}
		// Matched by element name: a construction kept from an earlier cancellation brings back
		// its stock.
		Construction construction = this.researchesInProgress.Find((Construction match) => match.ConstructibleElement.Name == scienceConstructibleElement.Name);
		Game.Assert(scienceConstructibleElement != null);
		if (scienceConstructibleElement.Costs == null || scienceConstructibleElement.Costs.Length == 0)
		{
			order.ResourceStocks = new ConstructionResourceStock[0];
		}
		else
		{
			order.ResourceStocks = new ConstructionResourceStock[scienceConstructibleElement.Costs.Length];
			for (int i = 0; i < scienceConstructibleElement.Costs.Length; i++)
			{
				Game.Assert(scienceConstructibleElement.Costs[i] != null);
				order.ResourceStocks[i] = new ConstructionResourceStock(scienceConstructibleElement.Costs[i].ResourceName, base.Empire);
				if (construction != null)
				{
					Game.Assert(construction.CurrentStocks != null && construction.CurrentStocks.Length == scienceConstructibleElement.Costs.Length && construction.CurrentStocks[i] != null);
					order.ResourceStocks[i].Stock = construction.CurrentStocks[i].Stock;
				}
				// An instant cost whose stock cannot be read is logged and left unset, while an
				// unaffordable one rejects the order.
				if (scienceConstructibleElement.Costs[i].Instant)
				{
					Game.Assert(base.Empire != null);
					float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire, scienceConstructibleElement, scienceConstructibleElement.Costs[i], null);
					Game.Assert(this.departmentOfTheTreasury != null);
					float availableStock;
					if (!this.departmentOfTheTreasury.TryGetResourceStockValue(base.Empire.SimulationObject, scienceConstructibleElement.Costs[i].ResourceName, out availableStock, false))
					{
						Game.LogError("Order preprocessing failed because the constructible element '{0}' ask for instant resource '{1}' that can't be retrieve.", new object[]
						{
							scienceConstructibleElement.Name,
							scienceConstructibleElement.Costs[i].ResourceName
						});
					}
					else
					{
						if (productionCostWithBonus > availableStock)
						{
							Game.LogError("Order preprocessing failed because the constructible element {0} ask for '{1}' '{2}' and the resource stock has only '{3}'.", new object[]
							{
								order.ConstructibleElementName,
								productionCostWithBonus,
								scienceConstructibleElement.Costs[i].ResourceName,
								availableStock
							});
							return false;
						}
						// The stock is set to the full cost here; the processor withdraws that
						// amount from the treasury.
						order.ResourceStocks[i].Stock = productionCostWithBonus;
					}
				}
			}
		}
		// A new GUID is generated only when no earlier construction exists; otherwise the old GUID
		// is reused and must still be registered.
		if (construction == null)
		{
			Game.Assert(this.gameEntityRepository != null);
			order.ConstructionGameEntityGUID = this.gameEntityRepository.Target.GenerateGUID();
			if (!order.ConstructionGameEntityGUID.IsValid)
			{
				Game.LogError("Order preprocessing failed because the generated GUID is not valuid.", new object[0]);
				return false;
			}
		}
		else
		{
			order.ConstructionGameEntityGUID = construction.GUID;
			if (!this.gameEntityRepository.Target.Contains(construction.GUID))
			{
				Game.LogError("Order preprocessing failed because the game entity {0} is not in game entity repository service.", new object[]
				{
					construction.GUID
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reuses the in-progress construction with the order's GUID or creates one, copies the
	/// prepared stocks, withdraws instant costs, places it at the tail or the head, registers a new
	/// construction, and raises the Started change and the queued event.
	/// </summary>
	private IEnumerator QueueResearchProcessor(OrderQueueResearch order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		// The preprocessor always sets a GUID, so a zero one means the order was not prepared.
		if (GameEntityGUID.Zero == order.ConstructionGameEntityGUID)
		{
			Game.LogError("Skipping queue construction process because the game entity guid is null.", new object[0]);
			yield break;
		}
		Game.Assert(this.technologyDatabase != null);
		ScienceConstructibleElement scienceConstructibleElement;
		if (!this.technologyDatabase.TryGetValue(order.ConstructibleElementName, out scienceConstructibleElement))
		{
			Game.LogError("Skipping queue construction process because the constructible element {0} is not in the constructible element database.", new object[]
			{
				order.ConstructibleElementName
			});
			yield break;
		}
		Game.Assert(scienceConstructibleElement != null);
		Empire empire = base.Empire as Empire;
		Game.Assert(this.researchesInProgress != null);
		Construction construction = this.researchesInProgress.Find((Construction match) => match.GUID == order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			Game.Assert(empire != null && empire.Faction != null && empire.Faction.AffinityMapping != null);
			construction = new Construction(order.ConstructionGameEntityGUID, scienceConstructibleElement, empire.SimulationObject, empire);
		}
		Game.Assert(this.departmentOfTheTreasury != null);
		if (scienceConstructibleElement.Costs != null && scienceConstructibleElement.Costs.Length > 0)
		{
			Game.Assert(construction.CurrentStocks != null && construction.CurrentStocks.Length == scienceConstructibleElement.Costs.Length);
			Game.Assert(order.ResourceStocks != null && order.ResourceStocks.Length == scienceConstructibleElement.Costs.Length);
			for (int i = 0; i < scienceConstructibleElement.Costs.Length; i++)
			{
				Game.Assert(scienceConstructibleElement.Costs[i] != null);
				Game.Assert(construction.CurrentStocks[i] != null);
				Game.Assert(order.ResourceStocks[i] != null);
				// Stocks come from the order, not recomputed, so every peer applies the same
				// values.
				construction.CurrentStocks[i].Stock = order.ResourceStocks[i].Stock;
				if (scienceConstructibleElement.Costs[i].Instant)
				{
					// Only a positive instant stock is withdrawn; on failure the order stops
					// before the queue is touched.
					if (order.ResourceStocks[i].Stock > 0f && !this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, scienceConstructibleElement.Costs[i].ResourceName, -order.ResourceStocks[i].Stock))
					{
						Game.LogError("Order preprocessing failed because the constructible element '{0}' ask for instant resource '{1}' that can't be retrieve.", new object[]
						{
							scienceConstructibleElement.Name,
							scienceConstructibleElement.Costs[i].ResourceName
						});
						yield break;
					}
				}
			}
		}
		Game.Assert(this.ResearchQueue != null);
		switch (order.Position)
		{
		case OrderQueueResearch.QueuePosition.Tail:
			this.ResearchQueue.Enqueue(construction);
			break;
		// Head placement enqueues first, then moves the construction to index 0.
		case OrderQueueResearch.QueuePosition.Head:
			this.ResearchQueue.Enqueue(construction);
			this.ResearchQueue.Move(construction, 0);
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		Game.Assert(this.researchesInProgress != null);
		// A new construction joins the in-progress list and the entity repository; a reused one
		// should already be registered and is only checked.
		if (this.researchesInProgress.All((Construction match) => match.GUID != construction.GUID))
		{
			this.researchesInProgress.Add(construction);
			Game.Assert(this.gameEntityRepository != null);
			this.gameEntityRepository.Target.Register(construction);
		}
		else if (!this.gameEntityRepository.Target.Contains(construction.GUID))
		{
			Game.LogError("Game entity {0} is not in game entity repository service.", new object[]
			{
				construction.GUID
			});
		}
		// Raised after the queue change, so the omniscience refresh inside sees the new head.
		this.OnResearchQueueChanged(construction, ConstructionChangeEventAction.Started);
		Cyrotor.Unity.Event.IEventService currentEventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		if (currentEventService != null)
		{
			currentEventService.Notify(new EventResearchQueued(base.Empire, this.ResearchQueue, construction));
		}
		yield break;
	}

	/// <summary>
	/// Accepts the order only when the technology name exists in the database.
	/// </summary>
	private bool UnlockTechnologyPreprocessor(OrderUnlockTechnology order)
	{
		Game.AssertNotNull(order);
		Game.Assert(!StaticString.IsNullOrEmpty(order.TechnologyName));
		ScienceConstructibleElement scienceConstructibleElement = null;
		if (!this.technologyDatabase.TryGetValue(order.TechnologyName, out scienceConstructibleElement))
		{
			Game.LogError("Order preprocessor failed. The technology '{0}' was not found in database.", new object[]
			{
				order.TechnologyName
			});
			return false;
		}
		return true;
	}

	private IEnumerator UnlockTechnologyProcessor(OrderUnlockTechnology order)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		order.Log();
		Game.Assert(!StaticString.IsNullOrEmpty(order.TechnologyName));
		ScienceConstructibleElement technology = null;
		if (!this.technologyDatabase.TryGetValue(order.TechnologyName, out technology))
		{
			Game.LogError("Order processor failed. The technology '{0}' was not found in database.", new object[]
			{
				order.TechnologyName
			});
			yield break;
		}
		// The order's Notify flag controls the technology notification; suggestions are refreshed
		// only if the technology was suggested, then node visibility is refreshed.
		this.UnlockTechnology(technology, false, order.Notify, true, true, true, false);
		INodesVisibilityManagementService nodesVisibilityManagementService = Services.GetService<INodesVisibilityManagementService>();
		nodesVisibilityManagementService.RefreshGameNodesVisibility();
		yield break;
	}
}
