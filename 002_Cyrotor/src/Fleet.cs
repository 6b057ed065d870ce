/*
 * Models a fleet: a garrison that sits in orbit at a galaxy node or travels between nodes. It also
 * carries vision and fog-of-war state, tracks which colonized system influences its position,
 * links to one assigned hero and remembers its minigame teams. Movement actions drive it through
 * OnMoveToStart, UpdateMovement and OnMoveToEnd, or through the portal and teleport methods. Each
 * of these funnels into SetPosition, which swaps the orbit or movement descriptor, re-docks the
 * fleet at its node and moves the node event subscriptions. Most state flags are read from
 * simulation tags, and OnRefreshed caches the privateer, camouflage and blockade values. After
 * deserialization, Load must run before LoadGame: Load restores visibility and influence, and
 * LoadGame restores ships, minigame teams and node subscriptions.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Cyrotor.Xna.Simulation;

/// <summary>
/// The version gates SerializeElements: TeamByMinigameGUID is read only from version 1 saves onward
/// and PastMinigameTeams only from version 2, so older saves keep the empty collections created by
/// the field initializers.
/// </summary>
[SerializationVersion(2u)]
public class Fleet : Garrison, ICostResolutionContext, IHeroAssignation, IMovableGameEntityWithVision, IVisionEntityController, IVisibleEntity, IGalaxyEntityMappingOverride, IPathfindingDataProvider, ILocalizedNameProvider, IEntityActionInitiator, IGameEntity, IGameEntityWithVision, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IEmpireProvider
{
	/// <summary>
	/// Values are computed by GetInfluenceStateFromSystem. The member name is also put into a
	/// descriptor name ("FleetInfluenceState" + name) in SetSystemWhichInfluences, so renaming a
	/// member changes which descriptor is looked up.
	/// </summary>
	public enum InfluenceStates
	{
		Undefined,
		Neutral,
		Owner,
		Friendly,
		Hostile
	}

	/// <summary>
	/// Looked up lazily through AssignedHeroDescriptor. The descriptor is added to a hero in
	/// BindHeroSimulation and removed in UnbindHeroSimulation.
	/// </summary>
	private static readonly StaticString AssignedHeroDescriptorName = "HeroAssignedToFleet";

	/// <summary>
	/// Every change of influence first removes descriptors of this type, so the fleet carries at
	/// most the one descriptor that matches its current InfluenceState.
	/// </summary>
	private static StaticString fleetInfluenceStateDescriptorType = "FleetInfluenceState";

	public static readonly StaticString AutomatedFleetDescriptorName = "AutomatedFleet";

	public static float SpeedMultiplier = 1f;

	/// <summary>
	/// Added to the simulation object in BuildSimulationObject; the same literal is returned as the
	/// mapping name by IGalaxyEntityMappingOverride.TryResolve.
	/// </summary>
	protected static StaticString fleetSimulationClass = "ClassGarrisonFleet";

	/// <summary>
	/// Whether a fleet has a descriptor of this type decides its order in
	/// CompareForAutoMergeInBattleTo.
	/// </summary>
	protected static StaticString fleetAttachedDescriptorType = "FleetActionMothershipAttached";

	/// <summary>
	/// SetPosition swaps to this descriptor when the new node position is valid, and to
	/// FleetPositionInMovement otherwise.
	/// </summary>
	private static readonly StaticString FleetPositionInOrbit = "FleetPositionInOrbit";

	private static readonly StaticString FleetPositionInMovement = "FleetPositionInMovement";

	/// <summary>
	/// Cache filled on first access to AssignedHeroDescriptor. While the database lacks the entry
	/// it stays null and the lookup is retried on every access.
	/// </summary>
	private static SimulationDescriptor assignedHeroDescriptor;

	/// <summary>
	/// Holds the influencing system's GUID between SerializeElements and Load, where it is resolved
	/// back into SystemWhichInfluences; Zero stands for no system.
	/// </summary>
	private GameEntityGUID serializeSystemWhichInfluencesGUID;

	/// <summary>
	/// Set in Load only for non-automated fleets and cleared in Dispose. RefreshInfluence logs an
	/// error instead of updating when it is missing or no longer alive.
	/// </summary>
	private Cyrotor.WeakReference<IInfluenceService> influenceServiceReference;

	/// <summary>
	/// Backing store for UserName; a null or empty value means the fleet has no custom name and
	/// LocalizedName falls through to other sources.
	/// </summary>
	private StaticString privateUserName;

	/// <summary>
	/// Set only by MarkAsDestroyed and never reset. Destroyed also reports true once the object is
	/// disposed.
	/// </summary>
	private bool destroyed;

	private Empire displayedEmpire;

	private Empire baseEmpire;

	/// <summary>
	/// The node whose docked and orbit collection events this fleet listens to. SetPosition and
	/// LoadGame keep it in step with GetGameNode, and Dispose clears it.
	/// </summary>
	private GameNode currentOrbit;

	/// <summary>
	/// Cached by OnRefreshed from the camouflage tag; IsCamouflaged also requires privateering and
	/// no large hulls.
	/// </summary>
	private bool isCamouflaged;

	/// <summary>
	/// Live team objects per minigame, kept in step with serializableTeamByMinigameGUID. After
	/// loading, only the name dictionary is filled, and LoadMinigameTeams rebuilds this one from
	/// it.
	/// </summary>
	public Dictionary<GameEntityGUID, MinigameTeam> TeamByMinigameGUID = new Dictionary<GameEntityGUID, MinigameTeam>();

	/// <summary>
	/// Persisted mirror holding team names. Its keys, not those of TeamByMinigameGUID, decide
	/// whether GetMinigameTeam finds a team and whether FindNewMinigameTeams skips a minigame.
	/// </summary>
	private Dictionary<GameEntityGUID, StaticString> serializableTeamByMinigameGUID = new Dictionary<GameEntityGUID, StaticString>();

	/// <summary>
	/// Names of teams from terminated minigames. OnMinigameUpdated reuses the first match it finds
	/// and removes it from this list.
	/// </summary>
	private List<StaticString> pastMinigameTeams = new List<StaticString>();

	/// <summary>
	/// A single reused instance: GeneratePathfindingData overwrites its fields and returns the same
	/// object on every call, so an earlier result changes along with later calls.
	/// </summary>
	private PathfindingData pathfindingData = new PathfindingData();

	/// <summary>
	/// Starts at -1 so that the first OnRefreshed whose property value differs raises
	/// TradingRouteBlockadePowerChanged. For example, a first refresh that reads 0 compares -1 with
	/// 0 and raises the event.
	/// </summary>
	private float tradingRouteBlockadePower = -1f;

	/// <summary>
	/// Names the entity "Fleet#" plus its GUID, turns vision and fog of war on, and sizes the
	/// visibility table by the current game's empire count, so the game service must already hold a
	/// Game.
	/// </summary>
	public Fleet(GameEntityGUID guid)
		: base(guid, (StaticString)("Fleet#" + guid), default(Cyrotor.Path.ModifierForwardType))
	{
		Position = new FleetPosition();
		SetVisionActive(true, true);
		IGameService gameService = Services.GetService<IGameService>();
		Visibility = new EntityVisibility(((Game)gameService.Game).EmpiresCount);
		EmpireStateAtCreation = StaticString.Empty;
	}

	/// <summary>
	/// Leaves Position and Visibility unset; SerializeElements assigns both when reading.
	/// </summary>
	protected Fleet()
	{
		EmpireStateAtCreation = StaticString.Empty;
	}

	Cyrotor.Unity.Simulation.SimulationObject ICostResolutionContext.SimulationObject => base.SimulationObject;

	/// <summary>
	/// Returns -1 while no empire is set.
	/// </summary>
	public int EmpireIndex
	{
		get
		{
			if (Empire == null)
			{
				return -1;
			}
			return Empire.Index;
		}
	}

	public override Empire Empire
	{
		get
		{
			return base.Empire;
		}
		set
		{
			base.Empire = value;
			if (base.Empire != null)
			{
				Visibility.SetLayer(base.Empire, EntityVisibility.Layer.MajorEmpire, false);
			}
			OnEmpireChanged();
		}
	}

	public override Empire DisplayedEmpire
	{
		// Falls back to Empire when no separate display empire has been set.
		get
		{
			if (displayedEmpire != null)
			{
				return displayedEmpire;
			}
			return Empire;
		}
		set
		{
			displayedEmpire = value;
		}
	}

	public override Empire BaseEmpire
	{
		// Falls back to Empire when no base empire has been set.
		get
		{
			if (baseEmpire != null)
			{
				return baseEmpire;
			}
			return Empire;
		}
		set
		{
			// The index comes from the explicit base empire if there is one, otherwise from
			// Empire, and is -1 when neither is set.
			baseEmpire = value;
			if (baseEmpire != null)
			{
				baseEmpireIndex = baseEmpire.Index;
			}
			else if (Empire != null)
			{
				baseEmpireIndex = Empire.Index;
			}
			else
			{
				baseEmpireIndex = -1;
			}
		}
	}

	public StaticString EmpireStateAtCreation { get; set; }

	public override float MaximumCommandPoints
	{
		// Once the simulation object exists, the fleet's own MaximumCommandPoints property
		// replaces the base value.
		get
		{
			if (base.SimulationObject != null)
			{
				return GetPropertyValue(SimulationProperties.Fleet.MaximumCommandPoints);
			}
			return base.MaximumCommandPoints;
		}
	}

	/// <summary>
	/// A fleet acts as its own stock location for cost resolution.
	/// </summary>
	public IGameEntity StockLocation => this;

	public Cyrotor.Unity.Simulation.SimulationObject StockLocationSimulationObject => base.SimulationObject;

	public override NodePosition NodePosition
	{
		get
		{
			Diagnostics.Assert(Position != null);
			return Position.NodePosition;
		}
	}

	public override bool IsReadOnly
	{
		// Automated fleets count as read-only even when the base garrison is not.
		get
		{
			if (!base.IsReadOnly)
			{
				return IsAutomated;
			}
			return true;
		}
	}

	public override bool CanBeEmpty => false;

	/// <summary>
	/// The Is* flags below each test one simulation tag and read false when there is no simulation
	/// object.
	/// </summary>
	public bool IsMoving => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionMoveTo) == true;

	public bool IsBusy => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionBusy) == true;

	public bool IsColonizing => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionColonize) == true;

	public bool IsInGroundBattle => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionGroundBattle) == true;

	public bool IsGuarding => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionGuarding) == true;

	public bool IsLeeching => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionLogistics) == true;

	public bool IsRooting => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionRooting) == true;

	public bool IsAttachedToSystem => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionMothershipAttached) == true;

	public bool IsAutomated => base.SimulationObject?.Tags.Contains(AutomatedDeliveryFleetActionDefinition.AutomatedFleetTag) == true;

	public bool IsHeroAssignationLocked => base.SimulationObject?.Tags.Contains(EntityActionTags.FleetActionHeroLocked) == true;

	public bool IsPrivateering { get; private set; }

	public bool IsCamouflaged
	{
		// True only while privateering, while the camouflage tag was present at the last refresh,
		// and while no ship in Ships has a large hull; one large ship uncloaks the whole fleet.
		get
		{
			if (!IsPrivateering)
			{
				return false;
			}
			if (!isCamouflaged)
			{
				return false;
			}
			for (int i = 0; i < Ships.Count; i++)
			{
				Ship ship = Ships[i];
				if (ship.ShipDesign.Hull.Size == Ship.ShipSizeLarge)
				{
					return false;
				}
			}
			return true;
		}
	}

	public bool Destroyed
	{
		get
		{
			if (!disposed)
			{
				return destroyed;
			}
			return true;
		}
	}

	public bool CanTakePartInBattle
	{
		// Starts from the fleet-level CannotFightTag, then requires every ship to be able to
		// fight. The loop stops at the first ship that cannot, and a fleet with no ships keeps the
		// tag-based result.
		get
		{
			bool canFight = !base.SimulationObject.Tags.Contains(Ship.CannotFightTag);
			for (int i = 0; i < Ships.Count && canFight; i++)
			{
				canFight &= Ships[i].CanTakePartInBattle;
			}
			return canFight;
		}
	}

	public float ExpeditionPower => GetPropertyValue(SimulationProperties.Fleet.ExpeditionPower);

	public float CurrentMovementPoints => GetPropertyValue(SimulationProperties.Fleet.Movement);

	public float MaximumMovementPoints => GetPropertyValue(SimulationProperties.Fleet.MaximumMovement);

	public FleetPosition Position { get; private set; }

	public GalaxyPath Path { get; private set; }

	public InfluenceStates InfluenceState { get; private set; }

	public ColonizedStarSystem SystemWhichInfluences { get; private set; }

	public Hero AssignedHero { get; private set; }

	private static SimulationDescriptor AssignedHeroDescriptor
	{
		// Resolved from the descriptor database on first use; an assertion expects the descriptor
		// to be non-serializable.
		get
		{
			if (assignedHeroDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
				if (database.TryGetValue(AssignedHeroDescriptorName, out var value))
				{
					Diagnostics.Assert(!value.IsSerializable, "SimulationDescriptor '{0}' should not be serializable.", value.Name);
					assignedHeroDescriptor = value;
				}
			}
			return assignedHeroDescriptor;
		}
	}

	public StaticString AssignmentName => LocalizedName;

	public StaticString AssignmentGuiElementName => "HeroAssignmentAdmiral";

	public override string LocalizedName
	{
		// Order of precedence: the player-given UserName, then PrivateerName while privateering,
		// then the base name.
		get
		{
			if (!string.IsNullOrEmpty(UserName))
			{
				return UserName;
			}
			if (IsPrivateering && !StaticString.IsNullOrEmpty(PrivateerName))
			{
				return PrivateerName;
			}
			return base.LocalizedName;
		}
	}

	public string UserName
	{
		get
		{
			return privateUserName;
		}
		set
		{
			// The rename event fires only when a non-empty name is replaced by a different one.
			// Setting "A" on an unnamed fleet raises nothing; changing "A" to "B" notifies
			// EventLocalizedNameChanged.
			bool renamed = !StaticString.IsNullOrEmpty(privateUserName) && (StaticString)value != privateUserName;
			privateUserName = (StaticString)value;
			if (renamed)
			{
				IEventService eventService = Services.GetService<IEventService>();
				eventService?.Notify(new EventLocalizedNameChanged(this));
			}
		}
	}

	public string PrivateerName { get; set; }

	public bool HasBeenIntercepted { get; set; }

	public event EventHandler AssignedHeroChanged;

	/// <summary>
	/// Assigning the same hero again does nothing. A previously assigned hero loses its role first.
	/// The hero ship is then linked to this garrison, and the hero's empire and the fleet are
	/// refreshed before the change events are raised. The closing Add notification also marks
	/// vision dirty through the override below.
	/// </summary>
	public void AssignHero(Hero hero)
	{
		Diagnostics.Assert(hero != null);
		if (AssignedHero == hero)
		{
			return;
		}
		if (AssignedHero != null)
		{
			AssignedHero.SetRole(null);
		}
		AssignedHero = hero;
		base.HeroShip = hero.HeroShip;
		hero.HeroShip.SetGarrison(this);
		hero.Empire.Refresh();
		Refresh();
		OnAssignedHeroChanged();
		OnCompositionChanged();
		NotifyShipCollectionChange(CollectionChangeAction.Add, hero.Ship);
	}

	/// <summary>
	/// The hero's ship is parked in the empire's phantom garrison, and the department is told if
	/// the fleet is left empty. The hero argument is not compared with AssignedHero; the assignment
	/// is cleared either way.
	/// </summary>
	public void UnassignHero(Hero hero)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Diagnostics.AssertNotNull(departmentOfDefense);
		AssignedHero = null;
		base.HeroShip = null;
		departmentOfDefense.BindShipToPhantomGarrison(hero.HeroShip, false);
		hero.Empire.Refresh();
		Refresh();
		if (IsEmpty)
		{
			departmentOfDefense.OnFleetEmptied(this);
		}
		OnAssignedHeroChanged();
		OnCompositionChanged();
		NotifyShipCollectionChange(CollectionChangeAction.Remove, hero.Ship);
	}

	/// <summary>
	/// Makes the hero and its ship simulation children of the fleet and tags the hero with the
	/// assigned-hero descriptor. UnbindHeroSimulation undoes this.
	/// </summary>
	public void BindHeroSimulation(Hero hero)
	{
		AddChild(hero);
		AddChild(hero.HeroShip);
		hero.AddDescriptor(AssignedHeroDescriptor);
		Refresh();
		hero.Empire.Refresh();
	}

	/// <summary>
	/// Returns the hero's simulation to its empire and its ship to the phantom garrison, then
	/// removes the descriptor that BindHeroSimulation added.
	/// </summary>
	public void UnbindHeroSimulation(Hero hero)
	{
		hero.Empire.AddChild(hero);
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		departmentOfDefense.BindShipToPhantomGarrison(hero.HeroShip, false);
		hero.RemoveDescriptor(AssignedHeroDescriptor);
		Refresh();
		hero.Empire.Refresh();
	}

	public void OnAssignedHeroChanged()
	{
		if (this.AssignedHeroChanged != null)
		{
			this.AssignedHeroChanged(this, new EventArgs());
		}
	}

	public GalaxyPosition GetGalaxyPosition()
	{
		return GalaxyPosition;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// A null EmpireStateAtCreation is written as Empty.
		base.SerializeAttributes(serializer, versionProvider);
		PrivateerName = serializer.SerializeAttribute("PrivateerName", PrivateerName);
		EmpireStateAtCreation = serializer.SerializeAttribute("EmpireStateAtCreation", EmpireStateAtCreation ?? StaticString.Empty);
	}

	/// <summary>
	/// The same call both writes and reads; each assignment takes the read value when loading.
	/// SystemWhichInfluences is stored only as a GUID, and Load resolves it.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		Position = serializer.SerializeElement("FleetPosition", Position);
		Path = serializer.SerializeElement("Path", Path);
		InfluenceState = serializer.SerializeElement("InfluenceState", InfluenceState);
		serializeSystemWhichInfluencesGUID = serializer.SerializeElement("SystemWhichInfluencesGUID", (SystemWhichInfluences != null) ? SystemWhichInfluences.GUID : GameEntityGUID.Zero);
		VisionActive = serializer.SerializeElement("VisionActive", VisionActive);
		Visibility = serializer.SerializeElement("Visibility", Visibility);
		FogOfWarActive = serializer.SerializeElement("FogOfWarActive", FogOfWarActive);
		UserName = serializer.SerializeElement("UserName", UserName);
		// Aligns PreviousGalaxyPosition with the serialized position, so after loading the
		// previous and current positions start equal.
		ForcePreviousGalaxyPosition(Position.GalaxyPosition);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1)
		{
			serializableTeamByMinigameGUID = serializer.SerializeElement("TeamByMinigameGUID", serializableTeamByMinigameGUID);
		}
		if (versionNumber >= 2)
		{
			pastMinigameTeams = serializer.SerializeElement("PastMinigameTeams", pastMinigameTeams);
		}
		// A loaded fleet without any ship, hero included, is only logged; loading continues.
		if (serializer.Mode == Serializer.SerializationMode.Reading && ShipsIncludingHeroCount == 0)
		{
			Diagnostics.LogError("Serializing corrupted fleet #{0} of empire {1}", GUID, EmpireIndex);
		}
	}

	/// <summary>
	/// Automated fleets are never influenced. Otherwise the influence at the current galaxy
	/// position is queried, and no result means no system, which gives Neutral.
	/// </summary>
	public void RefreshInfluence()
	{
		if (IsAutomated)
		{
			return;
		}
		if (influenceServiceReference == null || !influenceServiceReference.IsAlive)
		{
			Diagnostics.LogError("The influence service is not alive.");
		}
		else if (influenceServiceReference.Target.TryGetInfluence(GalaxyPosition, out var influence, false))
		{
			SetSystemWhichInfluences(influence);
		}
		else
		{
			SetSystemWhichInfluences(null);
		}
	}

	private void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluences)
	{
		// Returns early only when both the system and the derived state are unchanged. Otherwise
		// the state descriptor is replaced: state Friendly looks up "FleetInfluenceStateFriendly".
		// Refresh runs only when such a descriptor exists, and the event carries the previous and
		// new systems.
		InfluenceStates influenceStateFromSystem = GetInfluenceStateFromSystem(systemWhichInfluences);
		if (SystemWhichInfluences == systemWhichInfluences && InfluenceState == influenceStateFromSystem)
		{
			return;
		}
		ColonizedStarSystem previousSystemWhichInfluences = SystemWhichInfluences;
		SystemWhichInfluences = systemWhichInfluences;
		InfluenceState = influenceStateFromSystem;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
		RemoveDescriptorByType(fleetInfluenceStateDescriptorType);
		if (database.TryGetValue($"FleetInfluenceState{InfluenceState}", out var value))
		{
			AddDescriptor(value);
			Refresh();
		}
		if (this.SystemWhichInfluencesChanged != null)
		{
			this.SystemWhichInfluencesChanged(this, new SystemWhichInfluencesChangeEventArgs(previousSystemWhichInfluences, systemWhichInfluences));
		}
	}

	private InfluenceStates GetInfluenceStateFromSystem(ColonizedStarSystem systemWhichInfluences)
	{
		// No system gives Neutral. Same empire index gives Owner. Otherwise the abilities the
		// system's empire holds toward this empire are tested in the order hostile, neutral,
		// friendly; the first match wins and none gives Undefined.
		if (systemWhichInfluences == null)
		{
			return InfluenceStates.Neutral;
		}
		Diagnostics.AssertNotNull(Empire);
		Diagnostics.AssertNotNull(systemWhichInfluences.Empire);
		if (Empire.Index == systemWhichInfluences.Empire.Index)
		{
			return InfluenceStates.Owner;
		}
		if (DepartmentOfForeignAffairs.HasDiplomaticAbility(systemWhichInfluences.Empire, Empire, DiplomaticAbilityDefinition.Names.HostileInfluence))
		{
			return InfluenceStates.Hostile;
		}
		if (DepartmentOfForeignAffairs.HasDiplomaticAbility(systemWhichInfluences.Empire, Empire, DiplomaticAbilityDefinition.Names.NeutralInfluence))
		{
			return InfluenceStates.Neutral;
		}
		if (DepartmentOfForeignAffairs.HasDiplomaticAbility(systemWhichInfluences.Empire, Empire, DiplomaticAbilityDefinition.Names.FriendlyInfluence))
		{
			return InfluenceStates.Friendly;
		}
		return InfluenceStates.Undefined;
	}

	public bool CanCollectResources()
	{
		// True as soon as any ship, hero ship included, can collect.
		foreach (Ship item in ShipsIncludingHero)
		{
			if (item.CanCollectResources())
			{
				return true;
			}
		}
		return false;
	}

	public IEnumerable<StaticString> GetCollectibleResources()
	{
		// Collects the union of resource names from every logistics module of every ship, without
		// duplicates and in first-seen order.
		List<StaticString> collectibleResources = new List<StaticString>();
		foreach (Ship ship in ShipsIncludingHero)
		{
			foreach (LogisticsModuleDefinition item in ship.GetLogisticsModuleDefinitions())
			{
				for (int j = 0; j < item.CollectibleResources.Length; j++)
				{
					StaticString staticString = item.CollectibleResources[j];
					if (!collectibleResources.Contains(staticString))
					{
						collectibleResources.Add(staticString);
					}
				}
			}
		}
		return collectibleResources;
	}

	/// <summary>
	/// Sums the per-turn yield of every ship, hero ship included, for one resource.
	/// </summary>
	public float GetResourceCollectedPerTurn(StaticString resourceDefinitionName)
	{
		float totalCollected = 0f;
		foreach (Ship ship in ShipsIncludingHero)
		{
			totalCollected += ship.GetResourceCollectedPerTurn(resourceDefinitionName);
		}
		return totalCollected;
	}

	public float GetMaximumLifeforcePerTurn()
	{
		// Converts each collectible resource's per-turn total into empire lifeforce through the
		// treasury and adds up the converted amounts.
		float totalLifeforce = 0f;
		foreach (StaticString collectibleResource in GetCollectibleResources())
		{
			float quantityPerTurn = GetResourceCollectedPerTurn(collectibleResource);
			DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.Resources.EmpireLifeforce, collectibleResource, quantityPerTurn, Empire, out var convertedCostQuantityPerTurn);
			totalLifeforce += convertedCostQuantityPerTurn;
		}
		return totalLifeforce;
	}

	/// <summary>
	/// Does nothing without an empire. Minigames that already have a recorded team are skipped, and
	/// a minigame that returns no team for this empire records nothing.
	/// </summary>
	public void FindNewMinigameTeams()
	{
		if (Empire == null)
		{
			return;
		}
		IMinigamesManagementService minigamesManagementService = Services.GetService<IMinigamesManagementService>();
		Diagnostics.AssertNotNull(minigamesManagementService);
		for (int i = 0; i < minigamesManagementService.ActiveMinigames.Count; i++)
		{
			Minigame minigame = minigamesManagementService.ActiveMinigames[i];
			Diagnostics.AssertNotNull(minigame);
			if (!serializableTeamByMinigameGUID.ContainsKey(minigame.GUID))
			{
				MinigameTeam team = minigame.GetTeam(Empire);
				if (team != null)
				{
					TeamByMinigameGUID[minigame.GUID] = team;
					serializableTeamByMinigameGUID[minigame.GUID] = team.Name;
				}
			}
		}
	}

	/// <summary>
	/// Prefers a team remembered from a terminated minigame, matched by name in the order of
	/// minigame.Teams, and consumes that memory. Otherwise it takes empireTeam; a null empireTeam
	/// leaves the current entry as it is.
	/// </summary>
	public void OnMinigameUpdated(Minigame minigame, MinigameTeam empireTeam)
	{
		for (int i = 0; i < minigame.Teams.Length; i++)
		{
			if (pastMinigameTeams.Contains(minigame.Teams[i].Name))
			{
				SetMinigameTeam(minigame.GUID, minigame.Teams[i]);
				pastMinigameTeams.Remove(minigame.Teams[i].Name);
				return;
			}
		}
		if (empireTeam != null)
		{
			SetMinigameTeam(minigame.GUID, empireTeam);
		}
	}

	/// <summary>
	/// The team name is remembered in pastMinigameTeams before the entry is cleared, so a later
	/// OnMinigameUpdated can restore the same team.
	/// </summary>
	public void OnMinigameTerminated(Minigame minigame)
	{
		MinigameTeam minigameTeam = GetMinigameTeam(minigame.GUID);
		if (minigameTeam != null)
		{
			pastMinigameTeams.Add(minigameTeam.Name);
			SetMinigameTeam(minigame.GUID, null);
		}
	}

	/// <summary>
	/// Keeps both dictionaries in step: a team sets the object and its name, and null removes the
	/// key from both.
	/// </summary>
	public void SetMinigameTeam(GameEntityGUID minigameGUID, MinigameTeam team)
	{
		if (team != null)
		{
			TeamByMinigameGUID[minigameGUID] = team;
			serializableTeamByMinigameGUID[minigameGUID] = team.Name;
		}
		else
		{
			TeamByMinigameGUID.Remove(minigameGUID);
			serializableTeamByMinigameGUID.Remove(minigameGUID);
		}
	}

	public MinigameTeam GetMinigameTeam(GameEntityGUID minigameGUID)
	{
		// Presence is judged by the persisted dictionary, and the live dictionary is then read
		// with the same key.
		if (!serializableTeamByMinigameGUID.ContainsKey(minigameGUID))
		{
			return null;
		}
		return TeamByMinigameGUID[minigameGUID];
	}

	private void LoadMinigameTeams()
	{
		// Rebuilds the live map only when the counts differ, for example 0 live against 2
		// persisted after loading. The ToList copy allows removing entries for minigames that can
		// no longer be found while iterating.
		if (TeamByMinigameGUID.Count != serializableTeamByMinigameGUID.Count)
		{
			TeamByMinigameGUID.Clear();
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Diagnostics.AssertNotNull(gameEntityRepositoryService);
			foreach (KeyValuePair<GameEntityGUID, StaticString> item in serializableTeamByMinigameGUID.ToList())
			{
				if (!gameEntityRepositoryService.TryGetValue<Minigame>(item.Key, out var value))
				{
					Diagnostics.LogError("Could not retrieve entity #{0}", item.Key);
					serializableTeamByMinigameGUID.Remove(item.Key);
					continue;
				}
				MinigameTeam team = value.GetTeam(item.Value);
				Diagnostics.AssertNotNull(team);
				TeamByMinigameGUID[item.Key] = team;
			}
		}
	}

	public event EventHandler<SystemWhichInfluencesChangeEventArgs> SystemWhichInfluencesChanged;

	public event EventHandler<IVisibleEntityEventArgs> VisibleEntitySeen;

	public GalaxyPosition GalaxyPosition => Position.GalaxyPosition;

	GalaxyPosition IMovableGameEntityWithVision.PreviousGalaxyPosition { get; set; }

	public bool VisionActive { get; set; }

	public bool VisionDirty { get; set; }

	public float VisionRange => GetPropertyValue(SimulationProperties.StarSystem.VisionRange);

	float IVisionEntityController.VisionRange
	{
		get
		{
			return GetPropertyValue(SimulationProperties.StarSystem.VisionRange);
		}
		set
		{
			SetPropertyBaseValue(SimulationProperties.Fleet.VisionRange, value);
			VisionDirty = true;
			Refresh();
		}
	}

	public bool FogOfWarActive { get; set; }

	public bool FogOfWarDirty { get; set; }

	/// <summary>
	/// The larger of vision range and fog-of-war range; vision 3 with fog range 5 gives 5.
	/// </summary>
	public float FogOfWarRadius => Mathf.Max(VisionRange, GetPropertyValue(SimulationProperties.Fleet.FogOfWarRange));

	float IVisionEntityController.FogOfWarRadius
	{
		get
		{
			return FogOfWarRadius;
		}
		set
		{
			SetPropertyBaseValue(SimulationProperties.Fleet.FogOfWarRange, value);
			SetFogOfWarDirty();
			Refresh();
		}
	}

	public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

	public EntityVisibility Visibility { get; set; }

	public bool VisibilityDirty { get; set; }

	/// <summary>
	/// The fleet adds no extra visibility radius.
	/// </summary>
	public float VisibilityRadius => 0f;

	public void ForcePreviousGalaxyPosition(GalaxyPosition galaxyPosition)
	{
		((IMovableGameEntityWithVision)this).PreviousGalaxyPosition = galaxyPosition;
	}

	public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
	{
		VisionActive = visionActive;
		FogOfWarActive = fogOfWarProviderActive;
	}

	/// <summary>
	/// Marks vision, visibility and fog dirty. The fog diff runs from the previous diff's end to
	/// the current radius and position.
	/// </summary>
	public void SetVisionAndFogOfWarDirty()
	{
		VisionDirty = true;
		VisibilityDirty = true;
		SetFogOfWarDirty();
	}

	/// <summary>
	/// Unlike SetFogOfWarDirty, both ends of the diff are the current radius and position, so
	/// nothing links the diff to the position before the jump.
	/// </summary>
	public void SetVisionAndFogOfWarDirtyAfterTeleportation()
	{
		VisionDirty = true;
		VisibilityDirty = true;
		FogOfWarDiffData = new VisibilityController.FogOfWarDiff(FogOfWarRadius, FogOfWarRadius, GalaxyPosition, GalaxyPosition);
		FogOfWarDirty = true;
	}

	public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
	{
		FogOfWarDiffData = fogOfWarDiff;
		FogOfWarDirty = true;
	}

	/// <summary>
	/// Chains from the previous diff: if its new values were radius 4 at A, a call with 6 at B
	/// records 4→6 and A→B.
	/// </summary>
	public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
	{
		FogOfWarDiffData = new VisibilityController.FogOfWarDiff(FogOfWarDiffData.NewFogOfWarRadius, newRadius, FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
		FogOfWarDirty = true;
	}

	public void SetFogOfWarDirty()
	{
		SetFogOfWarDirty(FogOfWarRadius, GalaxyPosition);
	}

	public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
	{
		if (this.VisibleEntitySeen != null)
		{
			this.VisibleEntitySeen(this, new IVisibleEntityEventArgs(entity, canSendOrders));
		}
	}

	private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		// When another empire's layer on this fleet reaches Firewall or higher, an EventEmpireSeen
		// is posted for that empire and the displayed empire.
		if (!(e.MajorEmpire == base.Empire) && e.Layer >= EntityVisibility.Layer.Firewall)
		{
			IEventService eventService = Services.GetService<IEventService>();
			Diagnostics.AssertNotNull(eventService);
			eventService.Notify(new EventEmpireSeen(e.MajorEmpire, DisplayedEmpire, this, this));
		}
	}

	public event EventHandler<FleetGalaxyPathChangeEventArgs> OnGalaxyPathChange;

	public event EventHandler<FleetMoveToStartedEventArgs> OnMoveToStarted;

	public event EventHandler<CuriosityExploredByFleetEventArgs> CuriosityExplored;

	public event EventHandler<MothershipReclaimStartedEventArgs> MothershipReclaimStarted;

	public event EventHandler OnMoveToFinished;

	public event EventHandler<PlanetColonizedByFleetEventArgs> PlanetColonized;

	public event EventHandler<EventArgs> EmpireChanged;

	public event EventHandler TradingRouteBlockadePowerChanged;

	public event EventHandler VisualChanged;

	public event EventHandler Teleported;

	public event EventHandler<FleetUsedPortalEventArgs> OnPortalPrepare;

	public event EventHandler<FleetUsedPortalEventArgs> OnPortalUsed;

	protected override void NotifyShipCollectionChange(CollectionChangeAction action, Ship ship)
	{
		// A destroyed fleet no longer marks its vision dirty when ships come or go.
		base.NotifyShipCollectionChange(action, ship);
		if (!Destroyed)
		{
			SetVisionAndFogOfWarDirty();
		}
	}

	protected override void BuildSimulationObject()
	{
		// The fleet class descriptor is added on top of the base object; a missing descriptor is
		// logged, and Refresh still runs.
		base.BuildSimulationObject();
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
		if (database.TryGetValue(fleetSimulationClass, out var value))
		{
			base.SimulationObject.AddDescriptor(value);
		}
		else
		{
			Diagnostics.LogError(Diagnostics.Flags.Simulation, "The descriptor '{0}' cannot be found in the database", fleetSimulationClass);
		}
		Refresh();
	}

	protected override void OnRefreshed()
	{
		// The change event fires before the cached blockade value is replaced, and the values are
		// compared exactly as floats. The privateer and camouflage flags used by the getters are
		// cached here.
		base.OnRefreshed();
		float blockadePower = GetPropertyValue(SimulationProperties.Fleet.TradingRouteBlockadePower);
		if (tradingRouteBlockadePower != blockadePower)
		{
			OnTradingRouteBlockadePowerChanged();
		}
		tradingRouteBlockadePower = blockadePower;
		IsPrivateering = base.SimulationObject.Tags.Contains(EntityActionTags.FleetActionPrivateer);
		isCamouflaged = base.SimulationObject.Tags.Contains(EntityActionTags.FleetActionPrivateerCamouflage);
	}

	public bool CanDestroyPlanets()
	{
		// True as soon as any ship, hero ship included, can destroy planets.
		foreach (Ship item in ShipsIncludingHero)
		{
			if (item.CanDestroyPlanets())
			{
				return true;
			}
		}
		return false;
	}

	public void RefreshDestructionCharge()
	{
		// Ships are recharged against the current turn only when the end-turn service exists; the
		// fleet refresh runs either way.
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		if (endTurnService != null)
		{
			foreach (Ship item in ShipsIncludingHero)
			{
				item.RefreshDestructionCharge(endTurnService.Turn);
			}
		}
		Refresh();
	}

	public bool HasAChargedDestructionWeapon()
	{
		// True as soon as any ship, hero ship included, holds a charged destruction weapon.
		foreach (Ship item in ShipsIncludingHero)
		{
			if (item.HasAChargedDestructionWeapon())
			{
				return true;
			}
		}
		return false;
	}

	public void MarkAsDestroyed()
	{
		// One-way flag; nothing in this class clears it.
		destroyed = true;
	}

	/// <summary>
	/// Guarded by disposed, so a second call does nothing. It unsubscribes the node events, drops
	/// the hero link without raising AssignedHeroChanged, and detaches the visibility handler,
	/// which requires Visibility to be set.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (currentOrbit != null)
			{
				currentOrbit.OnDockedEntitiesCollectionChanged -= Node_OnDockedEntitiesCollectionChanged;
				currentOrbit.OnOrbitEntitiesCollectionChanged -= Node_OnOrbitEntitiesCollectionChanged;
			}
			currentOrbit = null;
			if (AssignedHero != null)
			{
				AssignedHero = null;
				base.HeroShip = null;
			}
			Visibility.OnLayerChanged -= Visibility_OnLayerChanged;
			influenceServiceReference = null;
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Returns the owning empire; null while none is set.
	/// </summary>
	public Empire GetEmpire()
	{
		return Empire;
	}

	private void OnTradingRouteBlockadePowerChanged()
	{
		if (this.TradingRouteBlockadePowerChanged != null)
		{
			this.TradingRouteBlockadePowerChanged(this, new EventArgs());
		}
	}

	/// <summary>
	/// Picks the ship with the strictly highest score, so the first one wins ties; returns null
	/// when there are no ships.
	/// </summary>
	public Ship GetMostVisuallyImportantShip()
	{
		float bestScore = float.MinValue;
		Ship result = null;
		foreach (Ship item in ShipsIncludingHero)
		{
			float visualImportanceScore = item.VisualImportanceScore;
			if (visualImportanceScore > bestScore)
			{
				bestScore = visualImportanceScore;
				result = item;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns float.MinValue when there are no ships.
	/// </summary>
	public float GetHighestVisualScore()
	{
		float highestScore = float.MinValue;
		foreach (Ship item in ShipsIncludingHero)
		{
			float visualImportanceScore = item.VisualImportanceScore;
			if (visualImportanceScore > highestScore)
			{
				highestScore = visualImportanceScore;
			}
		}
		return highestScore;
	}

	/// <summary>
	/// Returns the previous node only when every ship agrees on one valid node. Ships at A and A
	/// give A; A and B, any Invalid, or no ships give Invalid.
	/// </summary>
	public NodePosition GetPreviousNodePosition()
	{
		NodePosition result = NodePosition.Invalid;
		for (int i = 0; i < Ships.Count; i++)
		{
			Ship ship = Ships[i];
			if (i == 0)
			{
				result = ship.PreviousNodePosition;
			}
			if (ship.PreviousNodePosition == NodePosition.Invalid || ship.PreviousNodePosition != result)
			{
				return NodePosition.Invalid;
			}
		}
		return result;
	}

	/// <summary>
	/// Writes the same previous node into every ship; OnMoveToStart and OnUsePortalStart use it to
	/// record the orbit being left.
	/// </summary>
	public void SetPreviousNodePosition(NodePosition nodePosition)
	{
		for (int i = 0; i < Ships.Count; i++)
		{
			Ship ship = Ships[i];
			ship.PreviousNodePosition = nodePosition;
		}
	}

	/// <summary>
	/// Fills the shared instance from current fleet properties. Next and previous nodes are set
	/// only while in movement. Empire must not be null.
	/// </summary>
	public PathfindingData GeneratePathfindingData()
	{
		Diagnostics.AssertNotNull(pathfindingData);
		pathfindingData.CurrentMovementPoints = GetPropertyValue(SimulationProperties.Fleet.Movement);
		pathfindingData.MaximumMovementPoints = GetPropertyValue(SimulationProperties.Fleet.MaximumMovement);
		pathfindingData.WarpSpeed = GetPropertyValue(SimulationProperties.Fleet.WarpSpeed);
		pathfindingData.FreeMovementSpeed = GetPropertyValue(SimulationProperties.Fleet.FreeMovementSpeed);
		pathfindingData.WormholeSpeed = GetPropertyValue(SimulationProperties.Fleet.WormholeSpeed);
		pathfindingData.PortalMaximumCost = GetPropertyValue(SimulationProperties.Fleet.PortalMaximumCost);
		pathfindingData.EmpireIndex = Empire.Index;
		pathfindingData.NextNode = (Position.IsInMovement ? Position.Movement.Goal : NodePosition.Invalid);
		pathfindingData.PreviousNode = (Position.IsInMovement ? Position.Movement.Start : NodePosition.Invalid);
		return pathfindingData;
	}

	/// <summary>
	/// Privateers and empires that ignore cold-war rules may path through closed borders.
	/// </summary>
	public PathfindingFlags GetPathfindingFlags()
	{
		PathfindingFlags pathfindingFlags = PathfindingFlags.Default;
		if (IsPrivateering || (Empire != null && Empire.IgnoresColdWarRules))
		{
			pathfindingFlags |= PathfindingFlags.IgnoreCloseBorder;
		}
		return pathfindingFlags;
	}

	/// <summary>
	/// A ship that joins an intercepted fleet has its spent movement set to the maximum float,
	/// matching the rest of the fleet.
	/// </summary>
	public override void AddShip(Ship ship, bool discreet)
	{
		base.AddShip(ship, discreet);
		if (HasBeenIntercepted)
		{
			ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
		}
	}

	/// <summary>
	/// An empty type falls back to the standard MilitaryPower property; the sum covers Ships only.
	/// </summary>
	public float MilitaryPower(StaticString militaryPowerType)
	{
		if (militaryPowerType == StaticString.Empty)
		{
			militaryPowerType = SimulationProperties.Ship.MilitaryPower;
		}
		float totalMilitaryPower = 0f;
		for (int i = 0; i < ShipsCount; i++)
		{
			totalMilitaryPower += Ships[i].GetPropertyValue(militaryPowerType);
		}
		return totalMilitaryPower;
	}

	/// <summary>
	/// Returns the Id of the first labour action this fleet initiated whose definition has the
	/// given name, or 0 when there is none.
	/// </summary>
	public ulong RetriveEntityActionGuid(StaticString entityActionDefinitionName)
	{
		DepartmentOfLabour departmentOfLabour = Empire.GetAgency<DepartmentOfLabour>();
		for (int i = 0; i < departmentOfLabour.EntityActions.Count; i++)
		{
			EntityAction entityAction = departmentOfLabour.EntityActions[i];
			if (entityAction.Initiator == null)
			{
				continue;
			}
			IGameEntity initiator = entityAction.Initiator;
			if (initiator.GUID == base.GUID && entityAction.Definition.Name == entityActionDefinitionName)
			{
				return entityAction.Id;
			}
		}
		return 0uL;
	}

	/// <summary>
	/// Same search as above, but matches the definition's exact runtime type, so subclasses do not
	/// match.
	/// </summary>
	public ulong RetriveEntityActionGuid(Type entityActionDefinitionType)
	{
		DepartmentOfLabour departmentOfLabour = Empire.GetAgency<DepartmentOfLabour>();
		for (int i = 0; i < departmentOfLabour.EntityActions.Count; i++)
		{
			EntityAction entityAction = departmentOfLabour.EntityActions[i];
			if (entityAction.Initiator == null)
			{
				continue;
			}
			IGameEntity initiator = entityAction.Initiator;
			if (initiator.GUID == base.GUID && entityAction.Definition.GetType() == entityActionDefinitionType)
			{
				return entityAction.Id;
			}
		}
		return 0uL;
	}

	/// <summary>
	/// Checks run in order and the first failure fills failureInfo. A fleet outside friendly or
	/// owned influence still qualifies when the empire has a star system at NextValidNodePosition,
	/// and a hero that can be assigned out of territory skips that check.
	/// </summary>
	public bool CanHeroBeAssignedTo(Hero hero, out FailureInfo failureInfo)
	{
		if (IsAutomated)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetIsAutomated);
			return false;
		}
		if (AssignedHero != null && !CanBeUnassignedFrom(out failureInfo))
		{
			return false;
		}
		if (ShipsCount == 0 && AssignedHero != null)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetIsEmpty);
			return false;
		}
		if (IsPrivateering)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
			return false;
		}
		if (!Position.IsInOrbit)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
			return false;
		}
		if (IsLocked)
		{
			failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
			return false;
		}
		if ((hero == null || !hero.CanBeAssignedOutOfTerritory) && InfluenceState != InfluenceStates.Friendly && InfluenceState != InfluenceStates.Owner)
		{
			DepartmentOfTheInterior departmentOfTheInterior = Empire.GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior == null || departmentOfTheInterior.GetStarSystem(Position.NextValidNodePosition, false) == null)
			{
				failureInfo = new FailureInfo(FailureFlags.FleetNotInFriendlyOrbit);
				return false;
			}
		}
		if (IsHeroAssignationLocked || IsInEncounter)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetIsBusy);
			return false;
		}
		failureInfo = null;
		return true;
	}

	/// <summary>
	/// A subset of the assignment checks: busy or in an encounter, not in orbit, or locked.
	/// </summary>
	public bool CanBeUnassignedFrom(out FailureInfo failureInfo)
	{
		if (IsHeroAssignationLocked || IsInEncounter)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetIsBusy);
			return false;
		}
		if (!Position.IsInOrbit)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
			return false;
		}
		if (IsLocked)
		{
			failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
			return false;
		}
		failureInfo = null;
		return true;
	}

	/// <summary>
	/// Unattached fleets sort before attached ones; otherwise stronger fleets come first. This 50
	/// and other 80 gives 80.CompareTo(50) = 1, so this fleet sorts after the other.
	/// </summary>
	public int CompareForAutoMergeInBattleTo(Fleet other)
	{
		bool isAttached = GetDescriptorFromType(fleetAttachedDescriptorType) != null;
		bool isOtherAttached = other.GetDescriptorFromType(fleetAttachedDescriptorType) != null;
		if (isAttached != isOtherAttached)
		{
			if (!isAttached)
			{
				return -1;
			}
			return 1;
		}
		return other.MilitaryPower(SimulationProperties.Ship.MilitaryPower).CompareTo(MilitaryPower(SimulationProperties.Ship.MilitaryPower));
	}

	public override void Load()
	{
		// Visibility is loaded before the base, and the layer handler is attached last. Influence
		// is restored only for non-automated fleets, and an unresolvable GUID leaves
		// SystemWhichInfluences null.
		Visibility.Load(this);
		base.Load();
		if (!IsAutomated)
		{
			influenceServiceReference = Services.GetServiceWeakRef<IInfluenceService>();
			if (serializeSystemWhichInfluencesGUID != GameEntityGUID.Zero)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				Diagnostics.AssertNotNull(gameEntityRepositoryService);
				if (gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(serializeSystemWhichInfluencesGUID, out var value))
				{
					SystemWhichInfluences = value;
				}
			}
		}
		Visibility.OnLayerChanged += Visibility_OnLayerChanged;
	}

	/// <summary>
	/// Called after Load. It subscribes to the current node's events without docking, unlike
	/// SetPosition, which docks on a node change.
	/// </summary>
	public void LoadGame(Game game)
	{
		for (int i = 0; i < Ships.Count; i++)
		{
			Ship ship = Ships[i];
			ship.LoadGame(game);
		}
		LoadMinigameTeams();
		currentOrbit = GetGameNode();
		if (currentOrbit != null)
		{
			currentOrbit.OnDockedEntitiesCollectionChanged += Node_OnDockedEntitiesCollectionChanged;
			currentOrbit.OnOrbitEntitiesCollectionChanged += Node_OnOrbitEntitiesCollectionChanged;
		}
	}

	/// <summary>
	/// Clears any movement, then swaps the orbit or movement descriptor unless destroyed. On a node
	/// change it resubscribes and docks at the new node; it never undocks from the old one, so
	/// callers such as Teleport and OnMoveToStart undock themselves.
	/// </summary>
	public void SetPosition(NodePosition position, bool fireEvents = true)
	{
		Diagnostics.AssertNotNull(Position);
		Position.NodePosition = position;
		Position.UnsetMovement();
		if (!Destroyed)
		{
			if (position.IsValid)
			{
				SwapPositionDescriptor(FleetPositionInOrbit);
			}
			else
			{
				SwapPositionDescriptor(FleetPositionInMovement);
			}
			Refresh();
		}
		GameNode gameNode = GetGameNode();
		if (currentOrbit != gameNode)
		{
			if (currentOrbit != null)
			{
				currentOrbit.OnDockedEntitiesCollectionChanged -= Node_OnDockedEntitiesCollectionChanged;
				currentOrbit.OnOrbitEntitiesCollectionChanged -= Node_OnOrbitEntitiesCollectionChanged;
			}
			currentOrbit = gameNode;
			if (currentOrbit != null)
			{
				currentOrbit.DockEntity(this, fireEvents);
				currentOrbit.OnDockedEntitiesCollectionChanged += Node_OnDockedEntitiesCollectionChanged;
				currentOrbit.OnOrbitEntitiesCollectionChanged += Node_OnOrbitEntitiesCollectionChanged;
			}
		}
	}

	/// <summary>
	/// Stores the path, raises OnGalaxyPathChange and posts EventFleetMoveStarted when an event
	/// service exists.
	/// </summary>
	public void OnGoToStart(GalaxyPath path)
	{
		SetPath(path);
		IEventService eventService = Services.GetService<IEventService>();
		eventService?.Notify(new EventFleetMoveStarted(Empire, this, path));
	}

	/// <summary>
	/// Clearing the path still raises OnGalaxyPathChange, with a null path.
	/// </summary>
	public void OnGoToEnd()
	{
		SetPath(null);
	}

	/// <summary>
	/// Every path change, null included, raises OnGalaxyPathChange.
	/// </summary>
	public void SetPath(GalaxyPath path)
	{
		Path = path;
		if (this.OnGalaxyPathChange != null)
		{
			this.OnGalaxyPathChange(this, new FleetGalaxyPathChangeEventArgs(this, Path));
		}
	}

	/// <summary>
	/// Keeps the estimated node only if the fleet can still reach it after retreating; otherwise
	/// computes the best escape node. Returns null when there is no simulation object.
	/// </summary>
	public GameNode GetEscapeNode(GameNode estimatedEscapeNode = null)
	{
		if (base.SimulationObject != null)
		{
			PathfindingData data = GeneratePathfindingData();
			GameNode orbit = Position.GetOrbit();
			if (estimatedEscapeNode == null || !EncounterGarrison.CanNodeBeReachedByFleetAfterRetreat(orbit, estimatedEscapeNode, this, data))
			{
				return EncounterGarrison.GetBestEscapeNodeForFleet(this, orbit);
			}
			return estimatedEscapeNode;
		}
		return null;
	}

	public bool ApplyEncounterRetreat(Encounter encounter, GameNode estimatedEscapeNode = null)
	{
		// A fleet with no movement left gets one point back per ship: maximum 4 sets spent to 3,
		// leaving 1, so the retreat path can be followed.
		if (CurrentMovementPoints < float.Epsilon)
		{
			for (int i = 0; i < Ships.Count; i++)
			{
				if (Ships[i] != null)
				{
					float maximumMovement = Ships[i].GetPropertyValue(SimulationProperties.Ship.MaximumMovement);
					float value = maximumMovement - 1f;
					Ships[i].SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, value);
				}
			}
		}
		// Paths from the encounter's orbit to the escape node and posts a retreat order to the
		// empire's server controller; returns false without an escape node.
		GameNode escapeNode = GetEscapeNode(estimatedEscapeNode);
		if (escapeNode != null)
		{
			IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
			PathfindingRequestSettings settings = new PathfindingRequestSettings(GetPathfindingFlags());
			GalaxyPath path = pathfindingService.FindPath(this, encounter.Orbit.NodePosition, escapeNode.NodePosition, settings);
			EntityActionContext context = new EntityActionContext_GalaxyPath(path, true);
			OrderEntityAction order = new OrderEntityAction(Empire.Index, GoToFleetActionDefinition.RetreatActionDefinitionReference, this, context);
			Empire.PlayerControllers.Server.PostOrder(order);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Leaves the current node explicitly because SetPosition does not undock, then refreshes
	/// influence and resets fog without linking it to the old position.
	/// </summary>
	public void Teleport(NodePosition destination)
	{
		GameNode gameNode = GetGameNode();
		if (gameNode != null)
		{
			gameNode.UndockEntity(this);
		}
		SetPosition(destination);
		OnFleetTeleported();
		RefreshInfluence();
		SetVisionAndFogOfWarDirtyAfterTeleportation();
	}

	public void OnMoveToStart(EntityActionContext_Movement context)
	{
		Diagnostics.AssertNotNull(Position);
		Diagnostics.Assert(IsMoving);
		// The orbit is read before SetPosition(Invalid), because afterwards the fleet no longer
		// has a node. Normal moves exclude portals through the NoPortals flag.
		GameNode orbit = Position.GetOrbit();
		if (orbit != null)
		{
			SetPreviousNodePosition(orbit.NodePosition);
		}
		SetPosition(NodePosition.Invalid);
		Position.SetMovement(context.StartPosition, context.GoalPosition, default(PathfindingRequestSettings), context.MovementProgressAtDeparture);
		Position.Movement.Settings.Flags |= PathfindingFlags.NoPortals;
		if (orbit != null)
		{
			orbit.UndockEntity(this);
		}
		SetVisionAndFogOfWarDirty();
		NotifyMoveToStarted(context.MovementProgressAtDeparture, context.MovementProgressAtArrival, context.EstimatedTimeOfDeparture, context.EstimatedTimeOfArrival);
	}

	/// <summary>
	/// OnPortalPrepare is raised while the fleet is still in orbit. Unlike OnMoveToStart, this sets
	/// no NoPortals flag and marks no vision dirty.
	/// </summary>
	public void OnUsePortalStart(EntityActionContext_Movement context)
	{
		Diagnostics.AssertNotNull(Position);
		Diagnostics.Assert(NodePosition != NodePosition.Invalid);
		if (this.OnPortalPrepare != null)
		{
			this.OnPortalPrepare(this, new FleetUsedPortalEventArgs(this, context.StartPosition, context.GoalPosition, context.EstimatedTimeOfDeparture));
		}
		GameNode orbit = Position.GetOrbit();
		if (orbit != null)
		{
			SetPreviousNodePosition(orbit.NodePosition);
		}
		SetPosition(NodePosition.Invalid);
		Position.SetMovement(context.StartPosition, context.GoalPosition, default(PathfindingRequestSettings), context.MovementProgressAtDeparture);
		if (orbit != null)
		{
			orbit.UndockEntity(this);
		}
	}

	/// <summary>
	/// Arrival through a portal is handled like a teleport, and destruction charges are refreshed
	/// as on a normal arrival.
	/// </summary>
	public void UsePortal(EntityActionContext_Movement context)
	{
		Diagnostics.AssertNotNull(Position);
		Diagnostics.Assert(context.GoalPosition != NodePosition.Invalid);
		SetPosition(context.GoalPosition);
		RefreshInfluence();
		SetVisionAndFogOfWarDirtyAfterTeleportation();
		RefreshDestructionCharge();
		if (this.OnPortalUsed != null)
		{
			this.OnPortalUsed(this, new FleetUsedPortalEventArgs(this, context.StartPosition, context.GoalPosition, context.EstimatedTimeOfArrival));
		}
	}

	/// <summary>
	/// Linear interpolation between the two progress values: departure 0.2, arrival 0.6 and ratio
	/// 0.5 give 0.4.
	/// </summary>
	public void UpdateMovement(float movementProgressAtDeparture, float movementProgressAtArrival, float movementRatio)
	{
		Diagnostics.AssertNotNull(Position);
		float movementProgress = movementProgressAtDeparture + movementRatio * (movementProgressAtArrival - movementProgressAtDeparture);
		Position.SetMovementProgress(movementProgress);
		SetVisionAndFogOfWarDirty();
	}

	/// <summary>
	/// Progress below 1 means the fleet stopped partway and stays in movement state. Vision is
	/// marked dirty on both sides of the forced refresh, and Empire must be set. OnMoveToFinished
	/// fires even for a destroyed fleet.
	/// </summary>
	public void OnMoveToEnd(NodePosition startPosition, NodePosition goalPosition, float movementProgressAtArrival)
	{
		Diagnostics.AssertNotNull(Position);
		Position.SetMovement(startPosition, goalPosition, default(PathfindingRequestSettings), movementProgressAtArrival);
		Position.Movement.Settings.Flags |= PathfindingFlags.NoPortals;
		if (movementProgressAtArrival >= 1f)
		{
			Diagnostics.Assert(goalPosition != NodePosition.Invalid);
			SetPosition(goalPosition);
			RefreshDestructionCharge();
		}
		if (!Destroyed)
		{
			RefreshInfluence();
			IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
			SetVisionAndFogOfWarDirty();
			visibilityService.ForceRefresh(Empire.Bits);
			SetVisionAndFogOfWarDirty();
		}
		NotifyMoveToFinished();
	}

	private void NotifyMoveToStarted(float movementProgressAtDeparture, float movementProgressAtArrival, double estimatedTimeOfDeparture, double estimatedTimeOfArrival)
	{
		if (this.OnMoveToStarted != null)
		{
			this.OnMoveToStarted(this, new FleetMoveToStartedEventArgs(this, movementProgressAtDeparture, movementProgressAtArrival, estimatedTimeOfDeparture, estimatedTimeOfArrival));
		}
	}

	private void NotifyMoveToFinished()
	{
		if (this.OnMoveToFinished != null)
		{
			this.OnMoveToFinished(this, new EventArgs());
		}
	}

	public void OnPlanetColonized(Planet planet, double startTime, double endTime)
	{
		if (this.PlanetColonized != null)
		{
			this.PlanetColonized(this, new PlanetColonizedByFleetEventArgs(this, planet, startTime, endTime));
		}
	}

	public void OnCuriosityExplored(Curiosity curiosity, double startTime, double endTime)
	{
		if (this.CuriosityExplored != null)
		{
			this.CuriosityExplored(this, new CuriosityExploredByFleetEventArgs(this, curiosity, startTime, endTime));
		}
	}

	public void OnMothershipReclaimStarted(WreckedMothership wreckedMothership, double startTime, double endTime)
	{
		if (this.MothershipReclaimStarted != null)
		{
			this.MothershipReclaimStarted(this, new MothershipReclaimStartedEventArgs(this, wreckedMothership, startTime, endTime));
		}
	}

	/// <summary>
	/// A missing descriptor is logged and leaves the current position descriptor in place.
	/// </summary>
	private void SwapPositionDescriptor(StaticString descriptorName)
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
		Diagnostics.AssertNotNull(database);
		if (!database.TryGetValue(descriptorName, out var value))
		{
			Diagnostics.LogError("Could not retrieve SimulationDescriptor '{0}'", descriptorName);
		}
		else
		{
			SwapDescriptor(value);
		}
	}

	/// <summary>
	/// Handlers receive null instead of an EventArgs instance.
	/// </summary>
	public void OnEmpireChanged()
	{
		if (this.EmpireChanged != null)
		{
			this.EmpireChanged(this, null);
		}
	}

	public void OnVisualChanged()
	{
		if (this.VisualChanged != null)
		{
			this.VisualChanged(this, new EventArgs());
		}
	}

	public void OnFleetTeleported()
	{
		if (this.Teleported != null)
		{
			this.Teleported(this, new EventArgs());
		}
	}

	/// <summary>
	/// Always resolves to the fleet class name.
	/// </summary>
	bool IGalaxyEntityMappingOverride.TryResolve(out string mappingName)
	{
		mappingName = "ClassGarrisonFleet";
		return true;
	}

	/// <summary>
	/// Fails without an empire, faction or affinity mapping. Hull entries come from the most
	/// visually important ship, and a camouflaged fleet shows its disguise to everyone but the
	/// owning active player. The prefixes are cut off for the short values, so a mapping "HullX"
	/// registers ShortHull "X".
	/// </summary>
	bool IGalaxyEntityMappingOverride.TryResolve(out InterpreterContext context)
	{
		if (Empire == null || Empire.Faction == null || Empire.Faction.AffinityMapping == null)
		{
			context = null;
			return false;
		}
		context = new InterpreterContext();
		context.Register("GUID", GUID);
		Ship mostVisuallyImportantShip = GetMostVisuallyImportantShip();
		if (mostVisuallyImportantShip != null)
		{
			ShipDesign shipDesign = mostVisuallyImportantShip.ShipDesign;
			Ship ship = mostVisuallyImportantShip;
			if (IsCamouflaged)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
				Diagnostics.AssertNotNull(playerControllerRepositoryService);
				if (playerControllerRepositoryService.ActivePlayerController == null || playerControllerRepositoryService.ActivePlayerController.Empire != Empire)
				{
					IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
					Diagnostics.AssertNotNull(piratesManagementService);
					shipDesign = piratesManagementService.GetCamouflagedDesign(mostVisuallyImportantShip);
					ship = shipDesign.Ship;
				}
			}
			context.Register("ShipHullIndex", ship.GetPropertyValue(SimulationProperties.Ship.ShipHullIndex).ToString());
			View.AssertNotNull(shipDesign);
			string repsString = shipDesign.Hull.RepresentativeMapping;
			string hullPrefix = "Hull";
			View.Assert(repsString.StartsWith(hullPrefix), "{0}'s hull name ({1}) does not begin with '{2}'", mostVisuallyImportantShip, repsString, hullPrefix);
			string shortRepString = repsString.Substring(hullPrefix.Length);
			context.Register("ShipHull", repsString);
			context.Register("ShortHull", shortRepString);
		}
		else
		{
			context.Register("ShipHullIndex", "<not found>");
			context.Register("ShipHull", "<not found>");
			context.Register("ShortHull", "<not found>");
		}
		string name = Empire.Faction.AffinityMapping.Name;
		string affinityMappingPrefix = "AffinityMapping";
		View.Assert(name.StartsWith(affinityMappingPrefix));
		string value = name.Substring(affinityMappingPrefix.Length);
		context.Register("AffinityMapping", name);
		context.Register("ShortAffinityMapping", value);
		return true;
	}

	/// <summary>
	/// Shows the display name followed by the GUID.
	/// </summary>
	public override string ToString()
	{
		return $"{LocalizedName} ({GUID})";
	}
}
