/*
 * Tracks, for one owning empire, what it knows about other empires: an estimated position per
 * empire, the count of known colonies, and queries over explored nodes, known star systems and
 * encounters. Positions are built on load when none were deserialized, then kept current by the
 * colonized-star-system repository's collection, visibility and state events, which each recount
 * known colonies and re-estimate the affected owner's position. Static refresh counters, shared by
 * every instance, are bumped on position changes and battle reports so other code can poll them
 * for changes. Event subscriptions made in OnLoadGame are undone in OnRelease.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Agency;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

public class DepartmentOfIntelligence : Agency
{
	/// <summary>
	/// Setting a different value also bumps RefreshFlag; assigning the same value changes nothing.
	/// </summary>
	public static uint PositionRefreshFlag
	{
		get
		{
			return DepartmentOfIntelligence.privatePositionRefreshFlag;
		}
		set
		{
			if (value != DepartmentOfIntelligence.privatePositionRefreshFlag)
			{
				DepartmentOfIntelligence.privatePositionRefreshFlag = value;
				DepartmentOfIntelligence.RefreshFlag += 1U;
			}
		}
	}

	/// <summary>
	/// Same rule as PositionRefreshFlag: only a real change bumps RefreshFlag.
	/// </summary>
	public static uint EncounterRefreshFlag
	{
		get
		{
			return DepartmentOfIntelligence.privateEncounterRefreshFlag;
		}
		set
		{
			if (value != DepartmentOfIntelligence.privateEncounterRefreshFlag)
			{
				DepartmentOfIntelligence.privateEncounterRefreshFlag = value;
				DepartmentOfIntelligence.RefreshFlag += 1U;
			}
		}
	}

	/// <summary>
	/// Resolved lazily and re-resolved whenever the weak reference is null or its target is gone,
	/// so each access yields a live repository or fails the asserts.
	/// </summary>
	private IColonizedStarSystemRepositoryService ColonizedStarSystemRepository
	{
		get
		{
			if (this.colonizedStarSystemRepository == null || !this.colonizedStarSystemRepository.IsAlive)
			{
				this.colonizedStarSystemRepository = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
                Game.AssertNotNull<Cyrotor.WeakReference<IColonizedStarSystemRepositoryService>>(colonizedStarSystemRepository);
                Game.Assert(this.colonizedStarSystemRepository.IsAlive);
			}
			return this.colonizedStarSystemRepository.Target;
		}
	}

	public EmpirePosition GetEmpirePosition(Empire empire)
	{
		// The index must fall inside the array built in OnLoadGame or restored by
		// SerializeElements.
		Game.Assert(empire.Index >= 0 && empire.Index < this.empirePositions.Length, "Invalid Empire position query");
		return this.empirePositions[empire.Index];
	}

	public ReadOnlyCollection<PastEncounter> GetPastEncountersOnGameNode(GameNode gameNode)
	{
		return gameNode.PastEncounters;
	}

	/// <summary>
	/// Scans every encounter in the repository and keeps those whose orbit is the given node; a new
	/// list is returned each call, empty when none match.
	/// </summary>
	public List<Encounter> GetOngoingEncountersOnGameNode(GameNode gameNode)
	{
		List<Encounter> ongoingEncounters = new List<Encounter>();
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		Game.AssertNotNull<IEncounterRepositoryService>(encounterRepositoryService);
		foreach (Encounter encounter in encounterRepositoryService.Encounters)
		{
			if (encounter.Orbit == gameNode)
			{
				ongoingEncounters.Add(encounter);
			}
		}
		return ongoingEncounters;
	}

	/// <summary>
	/// A node counts as seen once this empire's exploration state for it reaches KnownPath or any
	/// later state.
	/// </summary>
	public bool HasSeenNode(GameNode gameNode)
	{
		return gameNode.Exploration[this.empire.Index] >= EntityExploration.State.KnownPath;
	}

	/// <summary>
	/// Deferred iterator: the services are looked up only when enumeration starts, and nodes are
	/// tested in galaxy order with the same KnownPath threshold as HasSeenNode.
	/// </summary>
	public IEnumerable<GameNode> GetIdentifiedNodes()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull<IGameService>(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull<Game>(game);
		int nodeIndex = 0;
		while (nodeIndex < game.Galaxy.GameNodes.Length)
		{
			GameNode node = game.Galaxy.GameNodes[nodeIndex];
			if (node.Exploration[this.empire.Index] >= EntityExploration.State.KnownPath)
			{
				yield return node;
			}
			nodeIndex++;
		}
		yield break;
	}

	/// <summary>
	/// Yields systems whose node is at least Shrouded for this empire; destroyed systems are not
	/// filtered here, UpdateKnownSystemCount does that.
	/// </summary>
	public IEnumerable<ColonizedStarSystem> GetKnownColonizedStarSystems()
	{
		IEnumerable<ColonizedStarSystem> enumerable = this.ColonizedStarSystemRepository.GetValues();
		foreach (ColonizedStarSystem starSystem in enumerable)
		{
			if (starSystem.Node.Visibility[this.empire] >= EntityVisibility.Layer.Shrouded)
			{
				yield return starSystem;
			}
		}
		yield break;
	}

	/// <summary>
	/// Builds a fresh dictionary of the five net per-system outputs, keyed by their property names.
	/// </summary>
	public Dictionary<StaticString, float> GetFidsiOnSystem(ColonizedStarSystem colonizedStarSystem)
	{
		return new Dictionary<StaticString, float>
		{
			{
				SimulationProperties.StarSystem.NetSystemGrowth,
				colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemGrowth)
			},
			{
				SimulationProperties.StarSystem.NetSystemProduction,
				colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction)
			},
			{
				SimulationProperties.StarSystem.NetSystemMoney,
				colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemMoney)
			},
			{
				SimulationProperties.StarSystem.NetSystemResearch,
				colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemResearch)
			},
			{
				SimulationProperties.StarSystem.NetSystemEmpirePoint,
				colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemEmpirePoint)
			}
		};
	}

	public DepartmentOfIntelligence(Empire owner) : base(owner)
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// May leave the array null, in which case OnLoadGame builds it.
		this.empirePositions = serializer.SerializeElement<EmpirePosition>("EmpirePositions", this.empirePositions);
	}

	public event EventHandler<EventArgs> EmpirePositionChanged;

	public static uint RefreshFlag { get; private set; }

	/// <summary>
	/// Registers the per-turn recount of known colonies in the pre-resource-collection pass.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
	    yield return base.OnInitialize();
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateKnownSystemCount", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateKnownSystemCount), new string[0]);
        yield break;
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
	    yield return base.OnLoadGame(game);
		// Only built when nothing was restored from a save; each entry starts at the origin with
		// update time -1 and unknown, then gets a first estimate.
		if (this.empirePositions == null)
		{
		    Game typedGame = game as Game;
            this.empirePositions = new EmpirePosition[typedGame.EmpiresCount];
            foreach (Empire empire in typedGame.Empires)
            {
                this.empirePositions[empire.Index] = new EmpirePosition(GalaxyPosition.Zero, -1.0, false);
                this.RefreshEmpirePosition(empire);
            }
		}
		// Subscriptions come after the array exists, because every handler ends up calling
		// RefreshEmpirePosition, which indexes it.
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull<IEventService>(eventService);
		eventService.EventRaised += this.EventService_EventRaised;
	    ColonizedStarSystemRepository.OnColonizedStarSystemVisibilityChanged += this.ColonizedStarSystemRepository_OnVisibilityChanged;
	    ColonizedStarSystemRepository.OnColonizedStarSystemCollectionChanged += this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged;
	    ColonizedStarSystemRepository.OnColonizedStarSystemStateChanged += this.ColonizedStarSystemRepository_OnStateChanged;
	}

	protected override void OnRelease()
	{
		base.OnRelease();
	    ColonizedStarSystemRepository.OnColonizedStarSystemVisibilityChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.ColonizedStarSystemRepository_OnVisibilityChanged);
	    ColonizedStarSystemRepository.OnColonizedStarSystemCollectionChanged -= new CollectionChangeEventHandler(this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged);
	    ColonizedStarSystemRepository.OnColonizedStarSystemStateChanged -= new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystemRepository_OnStateChanged);
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull<IEventService>(eventService);
		eventService.EventRaised -= new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
	}

	private IEnumerator GameClientState_Turn_End_UpdateKnownSystemCount(string context, string name)
	{
		this.UpdateKnownSystemCount();
		yield return null;
		yield break;
	}

	/// <summary>
	/// Estimates where the given empire is as seen by this empire and returns whether the stored
	/// entry changed. Empires without an interior department are skipped and return false. Among
	/// non-destroyed systems that this empire has explored or sees, the home system wins at once;
	/// otherwise the one with the highest influence stock does. Example: home hidden, visible
	/// systems with stock 5 and 12, so the 12 one is picked and the entry becomes known.
	/// </summary>
	private bool RefreshEmpirePosition(global::Cyrotor.Unity.Game.Empire empire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		bool hasNoDepartment = departmentOfTheInterior == null;
		bool result;
		if (hasNoDepartment)
		{
			result = false;
		}
		else
		{
			GalaxyPosition newPosition = GalaxyPosition.Zero;
			ColonizedStarSystem colonizedStarSystem = null;
			float bestInfluenceStock = float.MinValue;
			if (departmentOfTheInterior.ColonizedStarSystems != null && departmentOfTheInterior.ColonizedStarSystems.Count > 0)
			{
				for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
				{
					ColonizedStarSystem candidate = departmentOfTheInterior.ColonizedStarSystems[i];
					if (!candidate.Destroyed)
					{
						// A system is hidden only when it is both unexplored and below Visible;
						// either condition alone makes it usable.
						bool isHidden = candidate.Node.Exploration[this.empire.Index] < EntityExploration.State.Explored && candidate.Node.Visibility[this.empire] < EntityVisibility.Layer.Visible;
						if (!isHidden)
						{
							if (departmentOfTheInterior.HomeSystemNode != null && candidate.NodePosition == departmentOfTheInterior.HomeSystemNode.NodePosition)
							{
								colonizedStarSystem = candidate;
								break;
							}
							if (candidate.SystemInfluenceStock > (double)bestInfluenceStock)
							{
								colonizedStarSystem = candidate;
								bestInfluenceStock = colonizedStarSystem.SystemInfluenceStock;
							}
						}
					}
				}
			}
			bool hasChanged = false;
			if (colonizedStarSystem != null)
			{
				newPosition = colonizedStarSystem.GalaxyPosition;
				hasChanged = !this.empirePositions[empire.Index].Known;
				this.empirePositions[empire.Index].Known = true;
			}
			else
			{
				// With no usable system the entry falls back to the home node's position, or the
				// origin, and is marked unknown.
				if (departmentOfTheInterior.HomeSystemNode != null)
				{
					newPosition = departmentOfTheInterior.HomeSystemNode.GalaxyPosition;
				}
				// A flip of Known from true to false counts as a change, just as false to true
				// does above.
				hasChanged = this.empirePositions[empire.Index].Known;
				this.empirePositions[empire.Index].Known = false;
			}
			// Moves smaller than epsilon in squared distance are ignored, so repeated refreshes
			// with the same position report no change.
			if ((newPosition - this.empirePositions[empire.Index].GalaxyPosition).SquareMagnitude > UnityEngine.Mathf.Epsilon)
			{
				// SetPosition keeps the previous position and time in the Last* properties.
				this.empirePositions[empire.Index].SetPosition(newPosition, Game.Time);
				hasChanged = true;
			}
			if (hasChanged)
			{
				DepartmentOfIntelligence.PositionRefreshFlag += 1U;
			}
			result = hasChanged;
		}
		return result;
	}

	/// <summary>
	/// Counts known, non-destroyed systems in the Colony state and writes the result as the
	/// empire's KnownSystemCount base value. Example: three known systems, one destroyed and one in
	/// another state, give 1.
	/// </summary>
	private void UpdateKnownSystemCount()
	{
		int knownColonyCount = 0;
		foreach (ColonizedStarSystem colonizedStarSystem in this.GetKnownColonizedStarSystems())
		{
			if (!colonizedStarSystem.Destroyed)
			{
				bool isNotColony = colonizedStarSystem.State != StarSystemState.Colony;
				if (!isNotColony)
				{
					knownColonyCount++;
				}
			}
		}
		base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.KnownSystemCount, (float)knownColonyCount);
	}

	private void NotifyEmpirePositionChanged()
	{
		if (this.EmpirePositionChanged != null)
		{
			// Raised with null event arguments.
			this.EmpirePositionChanged(this, null);
		}
	}

	private void ParseEvent(GameEvent gameEvent)
	{
		EventBattleReport eventBattleReport = gameEvent as EventBattleReport;
		if (eventBattleReport != null)
		{
			// Any battle report bumps the encounter counter, whichever empires it involves.
			DepartmentOfIntelligence.EncounterRefreshFlag += 1U;
		}
	}

	private void ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
		// The recount runs only when the added or removed element is a colony this empire can at
		// least see shrouded.
		if (colonizedStarSystem != null && colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem.Node.Visibility[this.empire] >= EntityVisibility.Layer.Shrouded)
		{
			switch (e.Action)
			{
			case CollectionChangeAction.Add:
				this.UpdateKnownSystemCount();
				break;
			case CollectionChangeAction.Remove:
				this.UpdateKnownSystemCount();
				break;
			}
		}
		// The owner's position is re-estimated for every colonized-system element, visible or not,
		// since losing or gaining a system can change the pick.
		if (colonizedStarSystem != null && this.RefreshEmpirePosition(colonizedStarSystem.Empire))
		{
			this.NotifyEmpirePositionChanged();
		}
	}

	private void ColonizedStarSystemRepository_OnVisibilityChanged(object sender, EntityVisibilityLayerChangedEventArgs args)
	{
		// Only visibility changes for this empire matter, and only when they cross the Shrouded
		// threshold in either direction.
		if (args.MajorEmpire == this.empire)
		{
			StarSystemNode starSystemNode = (StarSystemNode)args.GameEntity;
			bool wasKnown = args.PreviousLayer >= EntityVisibility.Layer.Shrouded;
			bool isKnown = args.Layer >= EntityVisibility.Layer.Shrouded;
			bool isKnownUnchanged = wasKnown == isKnown;
			if (!isKnownUnchanged)
			{
				// Each system at the node's position triggers its own recount and position
				// refresh, so a node hosting several systems recounts more than once.
				foreach (ColonizedStarSystem colonizedStarSystem in this.ColonizedStarSystemRepository.GetValues(starSystemNode.NodePosition))
				{
					if (colonizedStarSystem.State == StarSystemState.Colony)
					{
						this.UpdateKnownSystemCount();
					}
					if (this.RefreshEmpirePosition(colonizedStarSystem.Empire))
					{
						this.NotifyEmpirePositionChanged();
					}
				}
			}
		}
	}

	private void ColonizedStarSystemRepository_OnStateChanged(object sender, StarSystemStateChangedEventArgs args)
	{
		ColonizedStarSystem colonizedStarSystem = args.ColonizedStarSystem;
		if (colonizedStarSystem.Node.Visibility[this.empire] >= EntityVisibility.Layer.Shrouded)
		{
			// Recounts only when the system enters or leaves the Colony state and is at least
			// shrouded to this empire.
			if (args.OldState == StarSystemState.Colony || args.State == StarSystemState.Colony)
			{
				this.UpdateKnownSystemCount();
			}
		}
		if (this.RefreshEmpirePosition(colonizedStarSystem.Empire))
		{
			this.NotifyEmpirePositionChanged();
		}
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		this.ParseEvent(e.RaisedEvent);
		// The shared parse runs for every event before the empire-kind specific one.
		if (base.Empire is MinorEmpire)
		{
			this.ParseEvent_Minor(e.RaisedEvent);
		}
		else
		{
			if (this.empire is MajorEmpire)
			{
				this.ParseEvent_Major(e.RaisedEvent);
			}
		}
	}

	private void ParseEvent_Major(GameEvent e)
	{
	}

	private void ParseEvent_Minor(GameEvent e)
	{
	}

	/// <summary>
	/// Backing fields are static, so every department instance shares the same counters.
	/// </summary>
	private static uint privatePositionRefreshFlag;

	private static uint privateEncounterRefreshFlag;

	/// <summary>
	/// One entry per empire, indexed by Empire.Index.
	/// </summary>
	private EmpirePosition[] empirePositions;

	private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepository;
}
