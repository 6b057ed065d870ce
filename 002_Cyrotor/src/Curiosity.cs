/*
 * Models one curiosity that sits on a star system node or a planet, from save and load through the
 * search checks to its discovery. Load attaches the controller that GetNode, the quest checks and
 * discovery read. CanBeSearched runs the power, visibility, whitelist, fleet or planet-expedition
 * and quest checks in order and stops at the first failure. Discovery applies the definition's
 * effects plus an optional extra effect, adds descriptors to the planet, notifies the event
 * service, raises StateChanged and asks the controller to remove the curiosity.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Stored at version 2: the serialize methods read the fields added in versions 1 and 2 only when
/// the provider reports at least that number, so older data keeps the in-memory value.
/// </summary>
[SerializationVersion(2u)]
public class Curiosity : ISerializable, IGameEntity
{
	/// <summary>
	/// Built on the first call to ActionNeeded or GetBestPlanetCuriosityExpeditionDefinition from
	/// the whole expedition database, sorted by ascending Priority, and shared by all curiosities
	/// without being rebuilt.
	/// </summary>
	private static List<PlanetCuriosityExpeditionDefinition> sortedPlanetCuriosityExpeditionDefinitions;

	/// <summary>
	/// Indices of the empires allowed to see this curiosity; null or empty allows every empire.
	/// </summary>
	private int[] authorizedEmpires;

	private bool isInProgress;

	public event EventHandler StateChanged;

	public GameEntityGUID GUID { get; private set; }

	public ICuriosityController CuriosityController { get; private set; }

	public CuriosityDefinition CuriosityDefinition { get; private set; }

	public CuriosityEffect CuriosityAdditionalEffect { get; private set; }

	public QuestPrerequisitesDefinition[] QuestPrerequisites
	{
		get
		{
			if (this.CuriosityDefinition == null)
			{
				return null;
			}
			return this.CuriosityDefinition.QuestPrerequisites;
		}
	}

	public string Name
	{
		get
		{
			return string.Format("{0}#{1}", this.CuriosityDefinition.Name, this.GUID);
		}
	}

	public bool TriggerPopulationEvents { get; set; }

	public bool Released { get; private set; }

	public Curiosity(GameEntityGUID guid, CuriosityDefinition curiosityDefinition, int empireCount)
	{
		this.GUID = guid;
		this.CuriosityDefinition = curiosityDefinition;
		this.TriggerPopulationEvents = true;
	}

	public Curiosity(GameEntityGUID guid, CuriosityDefinition curiosityDefinition, int empireCount, CuriosityEffect curiosityEffect) : this(guid, curiosityDefinition, empireCount)
	{
		this.CuriosityAdditionalEffect = curiosityEffect;
	}

	/// <summary>
	/// Leaves every member at its default, including TriggerPopulationEvents as false, until the
	/// serializer or a caller sets it.
	/// </summary>
	protected Curiosity()
	{
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		uint versionNumber = versionProvider.GetVersionNumber();
		// TriggerPopulationEvents exists only from version 2 on; for older data the property keeps
		// the value it had before the call.
		if (versionNumber >= 2u)
		{
			this.TriggerPopulationEvents = serializer.SerializeAttribute<bool>("TriggerPopulationEvents", this.TriggerPopulationEvents);
		}
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is stored as a database reference and resolved against the
		// CuriosityDefinition database when read.
		this.CuriosityDefinition = (CuriosityDefinition)serializer.SerializeElement<DatabaseElementSerializer<CuriosityDefinition>>("Definition", new DatabaseElementSerializer<CuriosityDefinition>(this.CuriosityDefinition, Databases.GetDatabase<CuriosityDefinition>(false)));
		this.CuriosityAdditionalEffect = serializer.SerializeElement<CuriosityEffect>("EffectData", this.CuriosityAdditionalEffect, SerializationOption.Polymorphic);
		this.authorizedEmpires = serializer.SerializeElement<int>("AuthorizedEmpires", this.authorizedEmpires);
		uint versionNumber = versionProvider.GetVersionNumber();
		// The in-progress flag is present only from version 1, so earlier data leaves it
		// unchanged.
		if (versionNumber >= 1u)
		{
			this.IsInProgress = serializer.SerializeElement<bool>("InProgress", this.IsInProgress);
		}
	}

	public bool IsInProgress
	{
		get
		{
			return this.isInProgress;
		}
		private set
		{
			this.isInProgress = value;
		}
	}

	public bool Indestructible
	{
		get
		{
			return this.CuriosityDefinition != null && this.CuriosityDefinition.Indestructible;
		}
	}

	/// <summary>
	/// Must run before GetNode, the quest checks and discovery, which all read CuriosityController;
	/// it also lets the additional effect, if any, load.
	/// </summary>
	public void Load(ICuriosityController curiosityController)
	{
		this.CuriosityController = curiosityController;
		if (this.CuriosityAdditionalEffect != null)
		{
			this.CuriosityAdditionalEffect.Load();
		}
	}

	/// <summary>
	/// Afterwards Discover and DiscoverWithFleet only log a warning, and anything that reads
	/// CuriosityDefinition finds it null.
	/// </summary>
	public void Release()
	{
		this.CuriosityController = null;
		this.CuriosityDefinition = null;
		this.CuriosityAdditionalEffect = null;
		this.Released = true;
	}

	public void RestrictToEmpires(int[] empireIds)
	{
		this.authorizedEmpires = empireIds;
	}

	/// <summary>
	/// Returns the controller itself when it is a node, or the planet's node; any other controller,
	/// or none, gives null.
	/// </summary>
	public StarSystemNode GetNode()
	{
		if (this.CuriosityController != null)
		{
			if (this.CuriosityController is StarSystemNode)
			{
				return this.CuriosityController as StarSystemNode;
			}
			if (this.CuriosityController is Planet)
			{
				return (this.CuriosityController as Planet).StarSystemNode;
			}
		}
		return null;
	}

	/// <summary>
	/// Gives the name of the first sorted expedition definition whose TargetType equals
	/// DisplayedType, ignoring prerequisites; if definitions with priorities 1 and 3 both match,
	/// the priority 1 name wins. Gives null when none match.
	/// </summary>
	public string ActionNeeded()
	{
		if (Curiosity.sortedPlanetCuriosityExpeditionDefinitions == null)
		{
			IDatabase<PlanetCuriosityExpeditionDefinition> database = Databases.GetDatabase<PlanetCuriosityExpeditionDefinition>(false);
			Game.AssertNotNull(database);
			Curiosity.sortedPlanetCuriosityExpeditionDefinitions = new List<PlanetCuriosityExpeditionDefinition>();
			Curiosity.sortedPlanetCuriosityExpeditionDefinitions.AddRange(database);
			Curiosity.sortedPlanetCuriosityExpeditionDefinitions.Sort((PlanetCuriosityExpeditionDefinition left, PlanetCuriosityExpeditionDefinition right) => left.Priority.CompareTo(right.Priority));
		}
		for (int i = 0; i < Curiosity.sortedPlanetCuriosityExpeditionDefinitions.Count; i++)
		{
			PlanetCuriosityExpeditionDefinition planetCuriosityExpeditionDefinition = Curiosity.sortedPlanetCuriosityExpeditionDefinitions[i];
			if (!(planetCuriosityExpeditionDefinition.TargetType != this.CuriosityDefinition.DisplayedType))
			{
				return planetCuriosityExpeditionDefinition.Name;
			}
		}
		return null;
	}

	/// <summary>
	/// Same scan as ActionNeeded, but the empire must also pass the definition's prerequisites, so
	/// it returns the lowest-priority-value definition the empire can use, or null.
	/// </summary>
	public PlanetCuriosityExpeditionDefinition GetBestPlanetCuriosityExpeditionDefinition(Empire empire)
	{
		if (Curiosity.sortedPlanetCuriosityExpeditionDefinitions == null)
		{
			IDatabase<PlanetCuriosityExpeditionDefinition> database = Databases.GetDatabase<PlanetCuriosityExpeditionDefinition>(false);
			Game.AssertNotNull(database);
			Curiosity.sortedPlanetCuriosityExpeditionDefinitions = new List<PlanetCuriosityExpeditionDefinition>();
			Curiosity.sortedPlanetCuriosityExpeditionDefinitions.AddRange(database);
			Curiosity.sortedPlanetCuriosityExpeditionDefinitions.Sort((PlanetCuriosityExpeditionDefinition left, PlanetCuriosityExpeditionDefinition right) => left.Priority.CompareTo(right.Priority));
		}
		for (int i = 0; i < Curiosity.sortedPlanetCuriosityExpeditionDefinitions.Count; i++)
		{
			PlanetCuriosityExpeditionDefinition planetCuriosityExpeditionDefinition = Curiosity.sortedPlanetCuriosityExpeditionDefinitions[i];
			if (!(planetCuriosityExpeditionDefinition.TargetType != this.CuriosityDefinition.DisplayedType))
			{
				if (PrerequisiteHelper.CheckPrerequisites(empire, planetCuriosityExpeditionDefinition))
				{
					return planetCuriosityExpeditionDefinition;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Each failed check adds at most one FailureInfo and returns at once, so only the first reason
	/// is reported.
	/// </summary>
	public bool CanBeSearched(Empire empire, Fleet fleet = null, List<FailureInfo> failureInfos = null)
	{
		if (this.IsInProgress)
		{
			FailureInfo.Add(FailureFlags.CuriosityIsBeingResearched, failureInfos);
			return false;
		}
		if (!this.CuriosityDefinition.CanBeSearched(empire))
		{
			FailureInfo.Add(FailureFlags.EmpireExpeditionPowerTooLow, this.CuriosityDefinition.Difficulty, failureInfos);
			return false;
		}
		// CanBeSeen records CuriosityIsLocked for a whitelist miss, but a failed visibility
		// prerequisite returns false with no failure entry.
		if (!this.CanBeSeen(empire, failureInfos))
		{
			return false;
		}
		if (fleet != null)
		{
			// With Difficulty 5, a fleet with ExpeditionPower 4 fails here even though the empire
			// passed; a fleet with 5 passes.
			if (fleet.ExpeditionPower < this.CuriosityDefinition.Difficulty)
			{
				FailureInfo.Add(FailureFlags.FleetExpeditionPowerTooLow, this.CuriosityDefinition.Difficulty, failureInfos);
				return false;
			}
		}
		else
		{
			// Without a fleet, guardians can never be searched, and other types need an expedition
			// definition the empire meets, otherwise a fleet is reported as required.
			if (this.CuriosityDefinition.DisplayedType == GuardiansManager.GuardianCuriosityType)
			{
				FailureInfo.Add(FailureFlags.CannotSearchCuriosityGuardian, failureInfos);
				return false;
			}
			PlanetCuriosityExpeditionDefinition bestPlanetCuriosityExpeditionDefinition = this.GetBestPlanetCuriosityExpeditionDefinition(empire);
			if (bestPlanetCuriosityExpeditionDefinition == null)
			{
				FailureInfo.Add(FailureFlags.FleetRequired, failureInfos);
				return false;
			}
		}
		return this.CheckQuestPrerequisites(empire, fleet, failureInfos);
	}

	/// <summary>
	/// True when the definition has no quest prerequisites; otherwise every entry must pass, in
	/// array order.
	/// </summary>
	public bool CheckQuestPrerequisites(Empire empire, Fleet fleet = null, List<FailureInfo> failureInfos = null)
	{
		if (this.CuriosityDefinition.QuestPrerequisites == null || this.CuriosityDefinition.QuestPrerequisites.Length == 0)
		{
			return true;
		}
		// Each placeholder maps to a one-element array: the fleet entry may hold null, and the
		// location entry is null when the controller is not a SimulationObjectWrapper.
		Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>> dictionary = new Dictionary<StaticString, IEnumerable<SimulationObjectWrapper>>();
		dictionary.Add("$(Empire)", new SimulationObjectWrapper[]
		{
			empire
		});
		dictionary.Add("$(Location)", new SimulationObjectWrapper[]
		{
			this.CuriosityController as SimulationObjectWrapper
		});
		dictionary.Add("$(Fleet)", new SimulationObjectWrapper[]
		{
			fleet
		});
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
		InterpreterContext interpreterContext = new InterpreterContext();
		prerequisiteContext.InterpreterContext = interpreterContext;
		for (int i = 0; i < this.CuriosityDefinition.QuestPrerequisites.Length; i++)
		{
			QuestPrerequisitesDefinition questPrerequisitesDefinition = this.CuriosityDefinition.QuestPrerequisites[i];
			Game.AssertNotNull(questPrerequisitesDefinition);
			// A prerequisite aimed at the fleet cannot be checked without one, so the search is
			// refused with a fleet-specific reason before Check runs.
			if (fleet == null && questPrerequisitesDefinition.Target == (StaticString)"$(Fleet)")
			{
				FailureInfo.Add(FailureFlags.CuriosityMustBeSearchedByFleet, failureInfos);
				return false;
			}
			if (!questPrerequisitesDefinition.Check(prerequisiteContext, dictionary, this.CuriosityDefinition.Name))
			{
				FailureInfo.Add(FailureFlags.QuestConditionsNotMet, failureInfos);
				return false;
			}
		}
		return true;
	}

	public bool CanBeSeen(Empire empire, List<FailureInfo> failureInfos = null)
	{
		if (!this.CuriosityDefinition.CanBeSeen(empire))
		{
			return false;
		}
		if (!this.IsEmpireAuthorized(empire))
		{
			FailureInfo.Add(FailureFlags.CuriosityIsLocked, failureInfos);
			return false;
		}
		return true;
	}

	/// <summary>
	/// With authorizedEmpires {0, 2}, an empire with Index 1 is rejected and one with Index 2
	/// accepted.
	/// </summary>
	public bool IsEmpireAuthorized(Empire empire)
	{
		if (this.authorizedEmpires == null || this.authorizedEmpires.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < this.authorizedEmpires.Length; i++)
		{
			if (this.authorizedEmpires[i] == empire.Index)
			{
				return true;
			}
		}
		return false;
	}

	public void SetAdditionalEffect(CuriosityEffect additionalEffect)
	{
		this.CuriosityAdditionalEffect = additionalEffect;
	}

	public void MarkAsInProgress()
	{
		this.IsInProgress = true;
		this.OnStateChanged();
	}

	public void MarkAsNoLongerInProgress()
	{
		this.IsInProgress = false;
		this.OnStateChanged();
	}

	public override string ToString()
	{
		return this.CuriosityDefinition.Name + " on " + this.CuriosityController;
	}

	/// <summary>
	/// Discovers for each empire in turn, then raises StateChanged once and asks the controller to
	/// remove this curiosity.
	/// </summary>
	internal void Discover(Empire[] empires, int applicationSeed)
	{
		if (this.Released)
		{
			Game.LogWarning("Trying to discover a curiosity that has already been Released!", new object[0]);
			return;
		}
		for (int i = 0; i < empires.Length; i++)
		{
			// Every empire gets the same seed, applicationSeed plus the GUID converted to int, so
			// the effect rolls depend on the curiosity as well.
			this.Discover(empires[i], applicationSeed + (int)(ulong)this.GUID, null);
		}
		this.OnStateChanged();
		this.CuriosityController.RemoveCuriosity(this);
	}

	/// <summary>
	/// The fleet's empire discovers, and the fleet is passed on so the discovered event and hero
	/// experience can use it.
	/// </summary>
	internal void DiscoverWithFleet(Fleet fleet, int applicationSeed)
	{
		if (this.Released)
		{
			Game.LogWarning("Trying to discover a curiosity that has already been Released!", new object[0]);
			return;
		}
		this.Discover(fleet.Empire, applicationSeed + (int)(ulong)this.GUID, fleet);
		this.OnStateChanged();
		this.CuriosityController.RemoveCuriosity(this);
	}

	/// <summary>
	/// Effects are applied before the planet test, so a curiosity on a star system node still
	/// grants them but gets no descriptors, events or hero experience here.
	/// </summary>
	private void Discover(Empire empire, int applicationSeed, Fleet discoverer = null)
	{
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		List<CuriosityEffectInfo> appliedEffects = this.ApplyEffect(empire, this.CuriosityController, applicationSeed);
		Planet planet = this.CuriosityController as Planet;
		if (planet == null)
		{
			return;
		}
		SimulationDescriptor[] descriptors = this.CuriosityDefinition.Descriptors;
		if (descriptors != null)
		{
			foreach (SimulationDescriptor simulationDescriptor in descriptors)
			{
				if (simulationDescriptor != null)
				{
					// Each non-null descriptor goes onto the planet and, if it is colonized, onto
					// the colony too; refresh waits until all are added.
					planet.AddDescriptor(simulationDescriptor, false);
					if (planet.ColonizedPlanet != null)
					{
						planet.ColonizedPlanet.AddDescriptor(simulationDescriptor, false);
					}
				}
			}
			planet.Refresh(false);
			if (planet.ColonizedPlanet != null)
			{
				planet.ColonizedPlanet.Refresh(false);
			}
		}
		// A guardian raises the guardian event, plus an awaken event for the colony's owner if the
		// planet is colonized; otherwise a non-empty effect list raises a discovered event (the
		// fleet variant when there is a discoverer), and an empty one a failed event.
		if (this.CuriosityDefinition.DisplayedType == GuardiansManager.GuardianCuriosityType)
		{
			eventService.Notify(new EventCuriosityGuardian(empire, this));
			ColonizedPlanet colonizedPlanet = planet.ColonizedPlanet;
			if (colonizedPlanet != null)
			{
				eventService.Notify(new EventGuardianAwaken(colonizedPlanet.Empire, colonizedPlanet.ColonizedStarSystem, colonizedPlanet, empire));
			}
		}
		else if (appliedEffects != null && appliedEffects.Count > 0)
		{
			if (discoverer != null)
			{
				eventService.Notify(new EventCuriosityDiscoveredWithFleet(empire, this, appliedEffects, this.TriggerPopulationEvents, discoverer));
			}
			else
			{
				eventService.Notify(new EventCuriosityDiscovered(empire, this, appliedEffects, this.TriggerPopulationEvents));
			}
		}
		else
		{
			eventService.Notify(new EventCuriosityFailed(empire, this));
		}
		// Only a fleet discovery with an assigned hero grants experience.
		if (discoverer != null && discoverer.AssignedHero != null)
		{
			discoverer.AssignedHero.ReceiveExperienceFromFormula(Hero.ExperienceFormulas.CuriosityDiscovered, null);
		}
	}

	/// <summary>
	/// Gathers the definition's effect results and appends the additional effect's result when that
	/// effect exists and returns non-null.
	/// </summary>
	private List<CuriosityEffectInfo> ApplyEffect(Empire empire, ICuriosityController curiosityController, int applicationSeed)
	{
		List<CuriosityEffectInfo> appliedEffects = this.CuriosityDefinition.ApplyEffect(empire, this, applicationSeed);
		if (this.CuriosityAdditionalEffect != null)
		{
			CuriosityEffectInfo curiosityEffectInfo = this.CuriosityAdditionalEffect.ApplyEffect(empire, this.CuriosityController, applicationSeed);
			if (curiosityEffectInfo != null)
			{
				appliedEffects.Add(curiosityEffectInfo);
			}
		}
		return appliedEffects;
	}

	private void OnStateChanged()
	{
		if (this.StateChanged != null)
		{
			this.StateChanged(this, null);
		}
	}
}
