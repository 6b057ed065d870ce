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
	public static uint PositionRefreshFlag
	{
		get
		{
			return DepartmentOfIntelligence.privatePositionRefreshFlag;
		}
		set
		{
			// Only a real change bumps RefreshFlag. Assigning the same value does nothing. The
			// uint counters wrap to zero on overflow.
			bool flag = value != DepartmentOfIntelligence.privatePositionRefreshFlag;
			if (flag)
			{
				DepartmentOfIntelligence.privatePositionRefreshFlag = value;
				DepartmentOfIntelligence.RefreshFlag += 1U;
			}
		}
	}

	public static uint EncounterRefreshFlag
	{
		get
		{
			return DepartmentOfIntelligence.privateEncounterRefreshFlag;
		}
		set
		{
			bool flag = value != DepartmentOfIntelligence.privateEncounterRefreshFlag;
			if (flag)
			{
				DepartmentOfIntelligence.privateEncounterRefreshFlag = value;
				DepartmentOfIntelligence.RefreshFlag += 1U;
			}
		}
	}

	private IColonizedStarSystemRepositoryService ColonizedStarSystemRepository
	{
		get
		{
			// Fetch the service again when nothing is cached or the weakly held target has been
			// collected.
			bool flag = this.colonizedStarSystemRepository == null || !this.colonizedStarSystemRepository.IsAlive;
			if (flag)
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
		Game.Assert(empire.Index >= 0 && empire.Index < this.empirePositions.Length, "Invalid Empire position query");
		return this.empirePositions[empire.Index];
	}

	public ReadOnlyCollection<PastEncounter> GetPastEncountersOnGameNode(GameNode gameNode)
	{
		return gameNode.PastEncounters;
	}

	public List<Encounter> GetOngoingEncountersOnGameNode(GameNode gameNode)
	{
		List<Encounter> list = new List<Encounter>();
		IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
		Game.AssertNotNull<IEncounterRepositoryService>(service);
		foreach (Encounter encounter in service.Encounters)
		{
			bool flag = encounter.Orbit == gameNode;
			if (flag)
			{
				list.Add(encounter);
			}
		}
		return list;
	}

	public bool HasSeenNode(GameNode gameNode)
	{
		// KnownPath and every later ExplorationState count as seen.
		return gameNode.Exploration[this.empire.Index] >= EntityExploration.State.KnownPath;
	}

	public IEnumerable<GameNode> GetIdentifiedNodes()
	{
		IGameService service = Services.GetService<IGameService>();
		Game.AssertNotNull<IGameService>(service);
		Game game = service.Game as Game;
		Game.AssertNotNull<Game>(game);
		int num = 0;
		while (num < game.Galaxy.GameNodes.Length)
		{
			GameNode node = game.Galaxy.GameNodes[num];
			if (node.Exploration[this.empire.Index] >= EntityExploration.State.KnownPath)
			{
				yield return node;
			}
			num++;
		}
		yield break;
	}

	public IEnumerable<ColonizedStarSystem> GetKnownColonizedStarSystems()
	{
		IEnumerable<ColonizedStarSystem> enumerable = this.ColonizedStarSystemRepository.GetValues();
		foreach (ColonizedStarSystem starSystem in enumerable)
		{
			// Shrouded or better counts as known. The result still includes destroyed and
			// non-colony systems, so callers must filter.
			bool flag = starSystem.Node.Visibility[this.empire] >= EntityVisibility.Layer.Shrouded;
			if (flag)
			{
				yield return starSystem;
			}
		}
		yield break;
	}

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
		this.empirePositions = serializer.SerializeElement<EmpirePosition>("EmpirePositions", this.empirePositions);
	}

	public event EventHandler<EventArgs> EmpirePositionChanged;

	/// <summary>
	/// Static, so it is shared by every empire's department. It counts changes to either the
	/// position flag or the encounter flag.
	/// </summary>
	public static uint RefreshFlag { get; private set; }

	protected override IEnumerator OnInitialize()
	{
	    yield return base.OnInitialize();
        // Recounts known colonies once per turn in the pre-resource-collection pass.
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateKnownSystemCount", new global::Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateKnownSystemCount), new string[0]);
        yield break;
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
	    yield return base.OnLoadGame(game);
        // The array is null only when no saved positions were read. Each entry starts at Zero,
        // unknown, with time -1, and is then refreshed.
        bool flag = this.empirePositions == null;
		if (flag)
		{
		    Game game2 = game as Game;
            // Sized by EmpiresCount and indexed by Empire.Index, which GetEmpirePosition asserts.
            this.empirePositions = new EmpirePosition[game2.EmpiresCount];
            foreach (Empire empire in game2.Empires)
            {
                this.empirePositions[empire.Index] = new EmpirePosition(GalaxyPosition.Zero, -1.0, false);
                this.RefreshEmpirePosition(empire);
            }
		}
		IEventService service = Services.GetService<IEventService>();
		Game.AssertNotNull<IEventService>(service);
		// These four subscriptions are made on load and removed in OnRelease. Keep the two lists
		// matching.
		service.EventRaised += this.EventService_EventRaised;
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
		IEventService service = Services.GetService<IEventService>();
		Game.AssertNotNull<IEventService>(service);
		service.EventRaised -= new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
	}

	private IEnumerator GameClientState_Turn_End_UpdateKnownSystemCount(string context, string name)
	{
		this.UpdateKnownSystemCount();
		yield return null;
		yield break;
	}

	/// <summary>
	/// Returns true when Known flipped or the stored position moved. It returns false when the
	/// rival has no DepartmentOfTheInterior.
	/// </summary>
	private bool RefreshEmpirePosition(global::Cyrotor.Unity.Game.Empire empire)
	{
		DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
		bool flag = agency == null;
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			GalaxyPosition lhs = GalaxyPosition.Zero;
			ColonizedStarSystem colonizedStarSystem = null;
			// Starting at float.MinValue means the first eligible system is always taken. On equal
			// stock, the earlier system in the list is kept.
			float num = float.MinValue;
			bool flag2 = agency.ColonizedStarSystems != null && agency.ColonizedStarSystems.Count > 0;
			if (flag2)
			{
				for (int i = 0; i < agency.ColonizedStarSystems.Count; i++)
				{
					ColonizedStarSystem colonizedStarSystem2 = agency.ColonizedStarSystems[i];
					bool destroyed = colonizedStarSystem2.Destroyed;
					if (!destroyed)
					{
						// A rival colony counts only if this empire has explored its node or can
						// currently see it. Unexplored, unseen colonies never reveal a position.
						bool flag3 = colonizedStarSystem2.Node.Exploration[this.empire.Index] < EntityExploration.State.Explored && colonizedStarSystem2.Node.Visibility[this.empire] < EntityVisibility.Layer.Visible;
						if (!flag3)
						{
							// The home system wins outright and ends the search. Otherwise the
							// system with the largest influence stock is used.
							bool flag4 = agency.HomeSystemNode != null && colonizedStarSystem2.NodePosition == agency.HomeSystemNode.NodePosition;
							if (flag4)
							{
								colonizedStarSystem = colonizedStarSystem2;
								break;
							}
							bool flag5 = colonizedStarSystem2.SystemInfluenceStock > (double)num;
							if (flag5)
							{
								colonizedStarSystem = colonizedStarSystem2;
								num = colonizedStarSystem.SystemInfluenceStock;
							}
						}
					}
				}
			}
			bool flag6 = false;
			bool flag7 = colonizedStarSystem != null;
			if (flag7)
			{
				lhs = colonizedStarSystem.GalaxyPosition;
				// Report a change whenever Known flips, even if the position stays the same.
				flag6 = !this.empirePositions[empire.Index].Known;
				this.empirePositions[empire.Index].Known = true;
			}
			else
			{
				// With no eligible colony, the position falls back to the home node even though
				// Known becomes false. Without a home node it stays at Zero.
				bool flag8 = agency.HomeSystemNode != null;
				if (flag8)
				{
					lhs = agency.HomeSystemNode.GalaxyPosition;
				}
				flag6 = this.empirePositions[empire.Index].Known;
				this.empirePositions[empire.Index].Known = false;
			}
			// Mathf.Epsilon is the smallest positive float, so any nonzero move counts. A shift of
			// 0.001 on X gives a squared length of 1e-6, which still counts as a change.
			bool flag9 = (lhs - this.empirePositions[empire.Index].GalaxyPosition).SquareMagnitude > UnityEngine.Mathf.Epsilon;
			if (flag9)
			{
				// SetPosition keeps the old position and time as the Last values before
				// overwriting them.
				this.empirePositions[empire.Index].SetPosition(lhs, Game.Time);
				flag6 = true;
			}
			bool flag10 = flag6;
			if (flag10)
			{
				DepartmentOfIntelligence.PositionRefreshFlag += 1U;
			}
			result = flag6;
		}
		return result;
	}

	private void UpdateKnownSystemCount()
	{
		int num = 0;
		foreach (ColonizedStarSystem colonizedStarSystem in this.GetKnownColonizedStarSystems())
		{
			bool destroyed = colonizedStarSystem.Destroyed;
			if (!destroyed)
			{
				bool flag = colonizedStarSystem.State != StarSystemState.Colony;
				if (!flag)
				{
					num++;
				}
			}
		}
		// Written as the base value of the empire's KnownSystemCount property.
		base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.KnownSystemCount, (float)num);
	}

	private void NotifyEmpirePositionChanged()
	{
		bool flag = this.EmpirePositionChanged != null;
		if (flag)
		{
			this.EmpirePositionChanged(this, null);
		}
	}

	private void ParseEvent(GameEvent gameEvent)
	{
		// Only battle reports bump the encounter flag.
		EventBattleReport eventBattleReport = gameEvent as EventBattleReport;
		bool flag2 = eventBattleReport != null;
		if (flag2)
		{
			DepartmentOfIntelligence.EncounterRefreshFlag += 1U;
		}
	}

	private void ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
		// Add and Remove both trigger a full recount rather than adjusting the count by one.
		bool flag = colonizedStarSystem != null && colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem.Node.Visibility[this.empire] >= EntityVisibility.Layer.Shrouded;
		if (flag)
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
		// The position refresh runs even when the count was not updated, for example for
		// non-colony or unseen systems.
		bool flag2 = colonizedStarSystem != null && this.RefreshEmpirePosition(colonizedStarSystem.Empire);
		if (flag2)
		{
			this.NotifyEmpirePositionChanged();
		}
	}

	private void ColonizedStarSystemRepository_OnVisibilityChanged(object sender, EntityVisibilityLayerChangedEventArgs args)
	{
		bool flag = args.MajorEmpire == this.empire;
		if (flag)
		{
			// A direct cast, so an entity that is not a StarSystemNode throws
			// InvalidCastException.
			StarSystemNode starSystemNode = (StarSystemNode)args.GameEntity;
			// Only a crossing of the Shrouded threshold changes what is known. Shrouded to Visible
			// is ignored because both sides are at least Shrouded.
			bool flag2 = args.PreviousLayer >= EntityVisibility.Layer.Shrouded;
			bool flag3 = args.Layer >= EntityVisibility.Layer.Shrouded;
			bool flag4 = flag2 == flag3;
			if (!flag4)
			{
				foreach (ColonizedStarSystem colonizedStarSystem in this.ColonizedStarSystemRepository.GetValues(starSystemNode.NodePosition))
				{
					bool flag5 = colonizedStarSystem.State == StarSystemState.Colony;
					if (flag5)
					{
						this.UpdateKnownSystemCount();
					}
					bool flag6 = this.RefreshEmpirePosition(colonizedStarSystem.Empire);
					if (flag6)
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
		bool flag = colonizedStarSystem.Node.Visibility[this.empire] >= EntityVisibility.Layer.Shrouded;
		if (flag)
		{
			// Only moves into or out of the Colony state change the known count.
			bool flag2 = args.OldState == StarSystemState.Colony || args.State == StarSystemState.Colony;
			if (flag2)
			{
				this.UpdateKnownSystemCount();
			}
		}
		// The position refresh runs whatever the visibility, because RefreshEmpirePosition applies
		// its own exploration and visibility test.
		bool flag3 = this.RefreshEmpirePosition(colonizedStarSystem.Empire);
		if (flag3)
		{
			this.NotifyEmpirePositionChanged();
		}
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		this.ParseEvent(e.RaisedEvent);
		bool flag = base.Empire is MinorEmpire;
		if (flag)
		{
			this.ParseEvent_Minor(e.RaisedEvent);
		}
		else
		{
			bool flag2 = this.empire is MajorEmpire;
			if (flag2)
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

	private static uint privatePositionRefreshFlag;

	private static uint privateEncounterRefreshFlag;

	private EmpirePosition[] empirePositions;

	private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepository;
}
