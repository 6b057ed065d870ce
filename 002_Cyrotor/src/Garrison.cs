/*
 * A simulation-backed group of ships owned by an empire, with an optional hero ship held outside
 * the Ships list. Adding or removing a ship updates the list, the ship's link back to this
 * garrison and the simulation child tree, then refreshes, raises events and tells the node's
 * docked fleets. The position comes from the virtual NodePosition, which is Invalid in this class;
 * GetGameNode resolves it through a lazily cached positioning service to reach orbiting and docked
 * entities. Empires are saved as indexes and turned back into objects in Load, which also reloads,
 * relinks and registers each ship.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// Version 1 adds the preferred ship distribution method and version 2 adds the base empire index;
/// SerializeAttributes checks the version before reading either of them.
/// </summary>
[SerializationVersion(2u)]
public class Garrison : SimulationObjectWrapper, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, ILocalManpowerHolder, IGameEntity, IEmpireProvider, INodePositionProvider
{
  private Empire empire;
  /// <summary>
  /// The saved form of Empire; the Empire setter keeps it in sync and uses -1 for no empire.
  /// </summary>
  private int empireIndex = -1;
  private string localizedName = string.Empty;
  /// <summary>
  /// The name of the simulation descriptor that BuildSimulationObject looks up.
  /// </summary>
  protected static StaticString garrisonGenericSimulationClass = "ClassGarrison";
  /// <summary>
  /// Scratch list used only inside SetLocalManpowerStock and cleared again before that method
  /// returns.
  /// </summary>
  private List<ManpowerShip> manpowerShips = new List<ManpowerShip>();
  IPositioningService privatePositioningService;
  /// <summary>
  /// Read from version 2 saves; older saves copy empireIndex into it.
  /// </summary>
  protected int baseEmpireIndex = -1;

  /// <summary>
  /// Fetched on first use; while the service is not registered it stays null and the lookup is
  /// retried on every access.
  /// </summary>
  IPositioningService PositioningService
  {
    get
    {
      if (this.privatePositioningService == null)
      {
        this.privatePositioningService = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
      }
      return this.privatePositioningService;
    }
  }

  public event CollectionChangeEventHandler OnShipCollectionChanged;
  public event EventHandler OnShipsShipDesignChanged;
  public event EventHandler CompositionChanged;
  public event EventHandler Destroyed;
  public event CollectionChangeEventHandler OnOrbitEntitiesCollectionChanged;
  public event CollectionChangeEventHandler OnDockedEntitiesCollectionChanged;

  /// <summary>
  /// A deferred iterator: the node lookup runs when the result is enumerated, and it yields nothing
  /// when there is no valid node.
  /// </summary>
  public IEnumerable<IGameEntity> GetOrbitEntities()
  {
    GameNode gameNode = this.GetGameNode();
    if (gameNode != null)
    {
      IEnumerable<IGameEntity> entities = gameNode.GetOrbitEntities();
      foreach (IGameEntity entity in entities)
      {
        yield return entity;
      }
    }
    yield break;
  }

  public IEnumerable<IGameEntity> GetDockedEntities()
  {
    GameNode gameNode = this.GetGameNode();
    if (gameNode != null)
    {
      IEnumerable<IGameEntity> entities = gameNode.GetDockedEntities();
      foreach (IGameEntity entity in entities)
      {
        yield return entity;
      }
    }
    yield break;
  }

  /// <summary>
  /// Re-raises the node's event with this garrison as the sender and passes the original arguments
  /// through unchanged.
  /// </summary>
  protected void Node_OnOrbitEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
  {
    if (this.OnOrbitEntitiesCollectionChanged != null)
    {
      this.OnOrbitEntitiesCollectionChanged(this, e);
    }
  }

  protected void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
  {
    if (this.OnDockedEntitiesCollectionChanged != null)
    {
      this.OnDockedEntitiesCollectionChanged(this, e);
    }
  }

  #region Properties
  
  public GameEntityGUID GUID { get; protected set; }

  public virtual Empire Empire
  {
    get
    {
      return this.empire;
    }
    set
    {
      this.empire = value;
      // A null empire stores -1, which Load treats as no empire to resolve.
      this.empireIndex = this.empire != null ? this.empire.Index : -1;
    }
  }

  /// <summary>
  /// In this class it always mirrors Empire, and assigning it throws.
  /// </summary>
  public virtual Empire DisplayedEmpire
  {
    get
    {
      return this.Empire;
    }
    set
    {
      throw new InvalidOperationException("Cannot set the DisplayedEmpire on a Garrison.");
    }
  }

  /// <summary>
  /// Reads Empire in this class, and setting it here throws.
  /// </summary>
  public virtual Empire BaseEmpire
  {
    get
    {
      return this.Empire;
    }
    set
    {
      throw new InvalidOperationException("Cannot set the BaseEmpire on a Garrison.");
    }
  }
  
  public List<Ship> Ships { get; protected set; }

  public HeroShip HeroShip { get; set; }

  /// <summary>
  /// Yields the hero first and then Ships in list order; after disposal it yields nothing, because
  /// Ships is null by then.
  /// </summary>
  public IEnumerable<Ship> ShipsIncludingHero
  {
    get
    {
      if (this.disposed)
        yield break;

      if (this.HeroShip != null)
        yield return this.HeroShip;

      for (int i = 0; i < this.Ships.Count; i++)
        yield return this.Ships[i];
      yield break;
    }
  }

  /// <summary>
  /// Returns 0 after disposal because Dispose sets Ships to null.
  /// </summary>
  public int ShipsCount
  {
    get
    {
      if (this.disposed)
      {
        return 0;
      }
      return this.Ships.Count;
    }
  }

  public int ShipsIncludingHeroCount
  {
    get
    {
      if (this.disposed)
      {
        return 0;
      }
      int count = this.Ships.Count;
      int one;
      if (this.HeroShip != null)
      {
        one = 1;
      }
      else
      {
        one = 0;
      }
      return count + one;
    }
  }

  /// <summary>
  /// Needs no encounter, no read-only tag and a valid NodePosition. Because NodePosition here is
  /// always Invalid, a plain Garrison is never modifiable unless a subclass supplies a position.
  /// </summary>
  public bool CanBeModified
  {
    get
    {
      return (!this.IsInEncounter && !this.IsReadOnly) && this.NodePosition.IsValid;
    }
  }

  public bool IsDisbandOnly
  {
    get
    {
      // Read from the tags on the simulation object.
      return this.SimulationObject.Tags.Contains("DisbandOnlyGarrison");
    }
  }

  public virtual bool IsReadOnly
  {
    get
    {
      return this.SimulationObject.Tags.Contains("ReadOnlyGarrison");
    }
  }

  public bool IsInEncounter { get; set; }

  /// <summary>
  /// No cap in the base class.
  /// </summary>
  public virtual float MaximumCommandPoints
  {
    get
    {
      return float.MaxValue;
    }
  }

  /// <summary>
  /// Returns 0 when there is no simulation object.
  /// </summary>
  public virtual float CommandPoints
  {
    get
    {
      if (this.SimulationObject != null)
      {
        return this.GetPropertyValue(SimulationProperties.Garrison.CommandPoints);
      }
      return 0f;
    }
  }

  public float ExperienceAtShipCreation
  {
    get
    {
      return this.GetPropertyValue(SimulationProperties.Garrison.ExperienceAtShipCreation);
    }
  }

  public float ExperiencePerTurn
  {
    get
    {
      return this.GetPropertyValue(SimulationProperties.Garrison.ExperiencePerTurn);
    }
  }

  public virtual NodePosition NodePosition
  {
    get
    {
      return NodePosition.Invalid;
    }
  }

  public virtual bool CanBeEmpty
  {
    get
    {
      return true;
    }
  }

  /// <summary>
  /// Counts the hero too, and a disposed garrison reads as empty.
  /// </summary>
  public bool IsEmpty
  {
    get
    {
      return this.ShipsIncludingHeroCount == 0;
    }
  }

  /// <summary>
  /// True only when every regular ship is a Mothership marked for wreckage. An empty list also
  /// gives true, and the hero is not examined.
  /// </summary>
  public bool ContainsNoHealthyRegularShips
  {
    get
    {
      for (int i = 0; i < this.Ships.Count; i++)
      {
        Mothership mothership = this.Ships[i] as Mothership;
        if (mothership == null)
        {
          return false;
        }
        if (!mothership.IsMarkedForWreckage)
        {
          return false;
        }
      }
      return true;
    }
  }

  /// <summary>
  /// Falls back to Name when no localized name has been set or the value set is empty.
  /// </summary>
  public virtual string LocalizedName
  {
    get
    {
      if (!string.IsNullOrEmpty(this.localizedName))
      {
        return this.localizedName;
      }
      return this.Name;
    }
    set
    {
      this.localizedName = value;
    }
  }

  public bool IsLocked
  {
    get
    {
      // Any positive IsFrozen value on this garrison's simulation object counts as locked.
      return 0 < this.GetPropertyValue(SimulationProperties.StarSystem.IsFrozen);
    }
  }

  public EncounterGroupSetup.ShipsDistributionMethod PreferredEncounterShipsDistributionMethod
  {
    get;
    set;
  }

  #endregion

  #region Constructor

  /// <summary>
  /// Ships is created before BuildSimulationObject, because that method refreshes the simulation
  /// object.
  /// </summary>
  public Garrison(GameEntityGUID guid, StaticString name, ModifierForwardType modifierForward = ModifierForwardType.None)
      : base(name, modifierForward)
  {
    this.GUID = guid;
    this.Ships = new List<Ship>();
    this.BuildSimulationObject();
  }

  /// <summary>
  /// Creates no Ships list; here Ships is assigned only by SerializeElements.
  /// </summary>
  protected Garrison()
  {
  }

  #endregion

  public float GetLocalManpowerStock()
  {
    return this.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
  }

  public float GetMaximumLocalManpower()
  {
    return this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
  }

  /// <summary>
  /// Overwrites ship stocks: every ManpowerShip starts at 0, so any stock a ship already held is
  /// ignored. Each round splits what remains evenly among the ships below their maximum, capping
  /// each one. For example, 30 manpower over maximums of 5, 20 and 20 gives 10 each in the first
  /// round, so the first ship takes 5, the others take 10 each, and 5 is left. The second round
  /// gives 2.5 to each of the other two, ending at 5, 12.5 and 12.5.
  /// </summary>
  public void SetLocalManpowerStock(float manpower)
  {
    for (int i = 0; i < this.Ships.Count; i++)
    {
      this.manpowerShips.Add(new ManpowerShip(this.Ships[i]));
    }
    // The 0.0001 threshold ends the loop on leftover float residue instead of looping on it.
    while (manpower > 0.0001f)
    {
      int shipsToFill = 0;
      for (int j = 0; j < this.manpowerShips.Count; j++)
      {
        ManpowerShip manpowerShip = this.manpowerShips[j];
        if ((manpowerShip.MaximumShipManpower - manpowerShip.ShipManpowerStock) > float.Epsilon)
        {
          shipsToFill++;
        }
      }
      // Once every ship is full, any remaining manpower is dropped.
      if (shipsToFill <= 0)
      {
        break;
      }
      float manpowerPerShip = manpower / shipsToFill;
      if (manpowerPerShip <= 0.0001f)
      {
        break;
      }
      for (int k = 0; k < this.manpowerShips.Count; k++)
      {
        ManpowerShip manpowerShip = this.manpowerShips[k];
        if (manpowerShip.ShipManpowerStock < manpowerShip.MaximumShipManpower)
        {
          float transferred = Math.Min(manpowerPerShip, manpowerShip.MaximumShipManpower - manpowerShip.ShipManpowerStock);
          manpowerShip.ShipManpowerStock += transferred;
          manpower -= transferred;
        }
      }
    }
    for (int i = 0; i < this.manpowerShips.Count; i++)
    {
      // Results are written as base values only after the whole distribution is done.
      this.manpowerShips[i].Ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, this.manpowerShips[i].ShipManpowerStock);
    }
    this.manpowerShips.Clear();
    // Scratch data is cleared first, and then a refresh recomputes the garrison values from the
    // new ship stocks.
    this.Refresh(false);
  }

  public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
    this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
    // Saved as an index; the empire object is resolved again in Load.
    this.empireIndex = serializer.SerializeAttribute<int>("Empire", this.empireIndex);
    this.localizedName = serializer.SerializeAttribute<string>("LocalizedName", this.localizedName);
    uint versionNumber = versionProvider.GetVersionNumber();
    if (versionNumber >= 1u)
    {
      this.PreferredEncounterShipsDistributionMethod = serializer.SerializeAttribute<EncounterGroupSetup.ShipsDistributionMethod>("PreferredEncounterShipDistributionMethod", this.PreferredEncounterShipsDistributionMethod);
    }
    if (versionNumber >= 2u)
    {
      this.baseEmpireIndex = serializer.SerializeAttribute<int>("BaseEmpire", this.baseEmpireIndex);
    }
    else
    {
      // Saves older than version 2 get a base empire equal to the empire.
      this.baseEmpireIndex = this.empireIndex;
    }
  }

  public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);
    if (this.Ships != null)
    {
      // Walks backward so RemoveAt does not skip the next element; disposed ships are logged and
      // dropped before the list is written.
      for (int i = this.Ships.Count - 1; i >= 0; i--)
      {
        Ship ship = this.Ships[i];
        if (ship.Disposed)
        {
          Diagnostics.LogError("Trying to serialize a disposed ship #{0}", new object[] { ship.GUID });
          this.Ships.RemoveAt(i);
        }
      }
    }
    this.Ships = serializer.SerializeElement<Ship>("Ships", this.Ships, "Ship", SerializationOption.Object);
    // On load, each ship is only reattached as a simulation child here; linking ships back to the
    // garrison and registering them happen later in Load.
    if (serializer.Mode == Serializer.SerializationMode.Deserialize)
    {
      for (int j = 0; j < this.Ships.Count; j++)
      {
        base.AddChild(this.Ships[j]);
      }
    }
  }

  /// <summary>
  /// Calls every ship's check instead of stopping at the first change it finds.
  /// </summary>
  public bool CheckForManpowerPropertyChange()
  {
    bool anyChanged = false;
    for (int i = 0; i < this.Ships.Count; i++)
    {
      if (this.Ships[i].CheckForManpowerPropertyChange())
      {
        anyChanged = true;
      }
    }
    return anyChanged;
  }

  protected override void OnRefreshed()
  {
    base.OnRefreshed();
    // When a refresh shows that a ship's manpower property changed, the owning empire's
    // DepartmentOfDefense is flagged so it redoes its manpower refill.
    if (this.Empire != null && this.CheckForManpowerPropertyChange())
    {
      DepartmentOfDefense departmentOfDefense = this.Empire.GetAgency<DepartmentOfDefense>();
      Game.AssertNotNull(departmentOfDefense);
      departmentOfDefense.ManpowerRefillDirty = true;
    }
  }

  /// <summary>
  /// Must run after deserialization. Empires are resolved from the saved indexes through the game
  /// service only when they are missing or do not match. Hero ships found in Ships are removed, and
  /// each remaining ship is then loaded, linked back to this garrison and registered before a final
  /// refresh.
  /// </summary>
  public virtual void Load()
  {
    if (this.Empire == null || this.Empire.Index != this.empireIndex)
    {
      if (this.empireIndex >= 0)
      {
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Game game = gameService.Game as Game;
        this.Empire = game.Empires[this.empireIndex];
      }
    }
    if (this.BaseEmpire == null || this.BaseEmpire.Index != this.baseEmpireIndex)
    {
      if (this.baseEmpireIndex >= 0)
      {
        Cyrotor.Unity.Game.IGameService baseEmpireGameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Game baseEmpireGame = baseEmpireGameService.Game as Game;
        this.BaseEmpire = baseEmpireGame.Empires[this.baseEmpireIndex];
      }
    }
    // Walks backward so that removals do not shift entries that have not been visited yet.
    for (int i = this.Ships.Count - 1; i >= 0; i--)
    {
      if (this.Ships[i] is HeroShip)
      {
        Game.LogWarning("A hangar has loaded with a hero ship used as a normal ship. This should not happen.");
        this.Ships.RemoveAt(i);
      }
    }
    IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
    for (int j = 0; j < this.Ships.Count; j++)
    {
      Ship ship = this.Ships[j];
      ship.Load();
      ship.SetGarrison(this);
      gameEntityRepositoryService.Register(ship);
    }
    this.Refresh(false);
  }

  #region Public Methods
  /// <summary>
  /// Null ships, hero ships and ships already present are ignored; only the hero case logs a
  /// warning. With discreet set, the refresh and CompositionChanged are skipped, but the
  /// collection-change event and the event-service notification still fire, and the discreet flag
  /// is passed along.
  /// </summary>
  public virtual void AddShip(Ship ship, bool discreet)
  {
    if (ship == null)
    {
      return;
    }
    if (ship is HeroShip)
    {
      Game.LogWarning("Trying to move {0} into {1}. HeroShips cannot be moved like normal ships.", new object[]
        {
          ship,
          this
        });
      return;
    }
    if (this.Ships.Contains(ship))
    {
      return;
    }

    this.Ships.Add(ship);
    ship.SetGarrison(this);
    base.AddChild(ship);
    if (!discreet)
    {
      this.Refresh(false);
      this.OnCompositionChanged();
    }
    this.NotifyShipCollectionChange(CollectionChangeAction.Add, ship);

    IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
    eventService.Notify(new EventGarrisonCompositionChanged(this.Empire, this, discreet));
  }

  /// <summary>
  /// Ships not in the list are ignored. The child link is removed only when the ship still has a
  /// simulation object, and notify controls only the event-service notification, not the local
  /// collection-change event.
  /// </summary>
  public virtual void RemoveShip(Ship ship, bool notify, bool discreet)
  {
    if (ship == null)
    {
      return;
    }
    if (!this.Ships.Contains(ship))
    {
      return;
    }
    this.Ships.Remove(ship);
    ship.SetGarrison(null);
    if (ship.SimulationObject != null)
    {
      base.RemoveChild(ship);
    }
    if (!discreet)
    {
      this.Refresh(false);
      this.OnCompositionChanged();
    }
    this.NotifyShipCollectionChange(CollectionChangeAction.Remove, ship);
    if (notify)
    {
      IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
      eventService.Notify(new EventGarrisonCompositionChanged(this.Empire, this, discreet));
    }
  }

  public virtual void OnDestroyed()
  {
    if (this.Destroyed != null)
    {
      this.Destroyed(this, new EventArgs());
    }
  }

  public void OnCompositionChanged()
  {
    if (this.CompositionChanged != null)
    {
      this.CompositionChanged(this, new EventArgs());
    }
  }

  /// <summary>
  /// Asserts a non-zero GUID and searches only Ships, so the hero is never found here; returns null
  /// when no ship matches.
  /// </summary>
  public Ship GetShipByGUID(GameEntityGUID shipGUID)
  {
    Game.Assert(shipGUID != GameEntityGUID.Zero);
    for (int i = 0; i < this.Ships.Count; i++)
    {
        if (this.Ships[i].GUID == shipGUID)
        {
            return this.Ships[i];
        }
    }
    return null;
  } 

  /// <summary>
  /// Returns null when the service is unavailable or the service reports NodePosition as not valid.
  /// </summary>
  public GameNode GetGameNode()
  {
    if (this.PositioningService == null)
    {
      return null;
    }
    if (this.PositioningService.IsPositionValid(this.NodePosition))
    {
      return this.PositioningService.GetGameNode(this.NodePosition);
    }
    return null;
  }
  #endregion

  /// <summary>
  /// Regular ships always gain the experience; the hero gains it only when includeHero is set.
  /// </summary>
  public void AddExperienceToShips(float amount, bool includeHero)
  {
    for (int i = 0; i < this.ShipsCount; i++)
    {
      this.Ships[i].AddExperience(amount);
    }
    if (includeHero && this.HeroShip != null)
    {
      this.HeroShip.AddExperience(amount);
    }
  }

  public virtual void NotifyShipsShipDesignChanged()
  {
    if (this.OnShipsShipDesignChanged != null)
    {
      this.OnShipsShipDesignChanged(this, new EventArgs());
    }
    // The node is told about the docked fleet change as well, so listeners on the node see it too.
    GameNode gameNode = GetGameNode();
    if (gameNode != null)
    {
      gameNode.NotifyDockedFleetsModified();
    }
  }

  /// <summary>
  /// A missing descriptor is logged, but Refresh still runs on the object without it.
  /// </summary>
  protected virtual void BuildSimulationObject()
  {
    IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
    SimulationDescriptor descriptor = null;
    if (database.TryGetValue(garrisonGenericSimulationClass, out descriptor))
    {
      base.SimulationObject.AddDescriptor(descriptor);
    }
    else
    {
      Diagnostics.LogError(Diagnostics.Flags.General, "The descriptor '{0}' cannot be found in the database", new object[]
      {
        garrisonGenericSimulationClass
      });
    }
    this.Refresh(true);
  }

  /// <summary>
  /// Returns early when already disposed. Ships are disposed and the list is nulled, which the
  /// disposed checks in the count and enumeration properties depend on; the hero and the empire are
  /// only let go, not disposed.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (this.disposed)
    {
      return;
    }
    base.Dispose(disposing);
    if (disposing)
    {
      if (this.Ships != null)
      {
        for (int i = 0; i < this.Ships.Count; i++)
        {
          this.Ships[i].Dispose();
        }
        this.Ships.Clear();
        this.Ships = null;
      }
      this.HeroShip = null;
      this.Empire = null;
    }
  }

  protected virtual void NotifyShipCollectionChange(CollectionChangeAction action, Ship ship)
  {
    if (this.OnShipCollectionChanged != null)
    {
      this.OnShipCollectionChanged(this, new CollectionChangeEventArgs(action, ship));
    }
    // Ship additions and removals also reach the node's docked fleet notification.
    GameNode gameNode = GetGameNode();
    if (gameNode != null)
    {
      gameNode.NotifyDockedFleetsModified();
    }
  }

  /// <summary>
  /// Holds one ship's working stock and its maximum, the maximum read once at construction, while
  /// SetLocalManpowerStock distributes manpower.
  /// </summary>
  private class ManpowerShip
  {
    public ManpowerShip(Ship ship)
    {
      this.Ship = ship;
      this.MaximumShipManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
    }

    public Ship Ship { get; private set; }

    public float ShipManpowerStock { get; set; }

    public float MaximumShipManpower { get; private set; }
  }

}
