/*
 * Keeps every fleet mission in a dictionary keyed by its ulong GUID, mirrors each one into the
 * game entity repository, and raises OnFleetMissionCollectionChanged on add and remove. Fleets are
 * attached and detached through the public assign and unassign calls, which find a fleet's mission
 * by scanning all missions. The private unassign step unregisters a mission once it reports empty.
 * After Ignite it also listens to the event service and detaches destroyed minor-empire fleets. On
 * load the missions are registered again with the entity repository, and LoadGame then drops any
 * mission whose Definition came back null.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.IO;
using Cyrotor.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;


public class FleetMissionManager : GameAncillary, IFleetMissionManagementService, IFleetMissionRepositoryService
{
	#region Fields

	/// <summary>
	/// Set in Ignite and cleared in Releasing; non-null means the destruction handler is attached.
	/// </summary>
	private IEventService eventService;

	/// <summary>
	/// Fleet missions indexed by GUID
	/// </summary>
	private Dictionary<ulong, FleetMission> fleetMissions = new Dictionary<ulong, FleetMission>();

	#endregion

	#region IFleetMissionManagementService
	/// <summary>
	/// Moves a fleet to the given mission. A different previous mission is left through
	/// FleetMission.UnassignFleet directly, so the empty-mission unregister in the private helper
	/// does not run here. The previous mission is left before the target is looked up, so an
	/// unknown target still leaves the fleet unassigned and returns false. Passing the fleet's
	/// current mission skips the unassign and calls FleetMission.AssignFleet again.
	/// </summary>
	public bool AssignFleet(GameEntityGUID fleetGUID, GameEntityGUID fleetMissionGUID)
	{
		Game.Assert(fleetGUID.IsValid);
		Game.Assert(fleetMissionGUID.IsValid);

		// This may cause the removal of a minor empire squadron (A minor empire can only be one mission, and we may reassign) 
		FleetMission previousFleetMission = this.GetFleetMission(fleetGUID);
		if (previousFleetMission != null && previousFleetMission.GUID != fleetMissionGUID)
		{
			previousFleetMission.UnassignFleet(fleetGUID);
		}

		//Add/or reassign it to the mission
		FleetMission fleetMission = null;
		if (this.fleetMissions.TryGetValue((ulong)fleetMissionGUID, out fleetMission))
		{
			return fleetMission.AssignFleet(fleetGUID);
		}

		Game.LogError("[FleetMissionManager] fleet mission #{0} does not exist", fleetMissionGUID);
		return false;
	}

	/// <summary>
	/// Linear scan over all missions: returns the first mission that reports the fleet assigned, or
	/// null when none does, so cost grows with the number of missions.
	/// </summary>
	public FleetMission GetFleetMission(GameEntityGUID fleetGUID)
	{
        // note: may be null!
		FleetMission fleetMission = null;

		foreach (FleetMission currentFleetMission in this.fleetMissions.Values)
		{
			if (currentFleetMission.IsFleetAssigned(fleetGUID))
			{
				fleetMission = currentFleetMission;
				break;
			}
		}
        
		return fleetMission;
	}

    /// <summary>
    /// Detaches the fleet from whichever mission holds it; returns false when no mission holds it.
    /// </summary>
    public bool UnassignFleet(GameEntityGUID fleetGUID)
    {
        // note: fleetMission may be null
        FleetMission fleetMission = this.GetFleetMission(fleetGUID);

        if (fleetMission != null)
        {
            return UnassignFleet(fleetGUID, fleetMission);
        }
        return false;
    }

	/// <summary>
	/// Looks the mission up by its GUID rather than by scanning, and leaves it to the mission's own
	/// UnassignFleet to report whether the fleet was in it; an unknown mission GUID returns false.
	/// </summary>
	public bool UnassignFleet(GameEntityGUID fleetGUID, GameEntityGUID fleetMissionGUID)
	{
		Game.Assert(fleetGUID.IsValid);
		Game.Assert(fleetMissionGUID.IsValid);

		FleetMission fleetMission = null;
		if (this.fleetMissions.TryGetValue((ulong)fleetMissionGUID, out fleetMission))
		{
            return UnassignFleet(fleetGUID, fleetMission);
		}

        return false;
	}

    /// <summary>
    /// Shared tail of both public unassign paths and the destruction handler. Only a successful
    /// removal can unregister the mission: a mission with one fleet becomes empty, is removed here
    /// and from the entity repository, and a Remove change is raised.
    /// </summary>
    private bool UnassignFleet(GameEntityGUID fleetGUID, FleetMission fleetMission)
    {
        bool result = fleetMission.UnassignFleet(fleetGUID);
        if (result)
        {
            if (fleetMission.IsEmpty())
            {
                this.Unregister(fleetMission);
            }

            return result;
        }

        return false;
    }

    public event CollectionChangeEventHandler OnFleetMissionCollectionChanged;

    /// <summary>
    /// Throws KeyNotFoundException for an unknown GUID; the GameEntityGUID is converted to the
    /// ulong key.
    /// </summary>
    public FleetMission this[GameEntityGUID guid]
    {
        get
        {
            return this.fleetMissions[guid];
        }
    }
    #endregion

    #region IEnumerable<FleetMission>
    public IEnumerator<FleetMission> GetEnumerator()
    {
        return this.fleetMissions.Values.GetEnumerator();
    }
    #endregion

    #region IRepositoryService<FleetMission>
    /// <summary>
    /// A GUID already present is ignored with no error and no event. Otherwise the mission is added
    /// locally, then to the entity repository, then Add is raised.
    /// </summary>
    public void Register(FleetMission instance)
    {
        if (!this.fleetMissions.ContainsKey(instance.GUID))
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepositoryService);
            this.fleetMissions.Add(instance.GUID, instance);
            gameEntityRepositoryService.Register(instance);
            this.NotifyFleetMissionCollectionChanged(CollectionChangeAction.Add, instance);
        }
    }

    public void Unregister(FleetMission instance)
    {
        this.Unregister(instance.GUID);
    }

    /// <summary>
    /// Unknown GUIDs are ignored. The entity repository entry is removed before the local entry and
    /// the Remove notification.
    /// </summary>
    public void Unregister(GameEntityGUID guid)
    {

        FleetMission fleetMission;
        if (this.fleetMissions.TryGetValue(guid, out fleetMission))
        {
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepositoryService);
            gameEntityRepositoryService.Unregister(guid);
            this.fleetMissions.Remove(guid);
            this.NotifyFleetMissionCollectionChanged(CollectionChangeAction.Remove, fleetMission);
        }

    }
    #endregion

    #region IEnumerable
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.fleetMissions.Values.GetEnumerator();
    }
    #endregion

    #region Privates and internal

    /// <summary>
    /// Nothing is raised when there are no subscribers.
    /// </summary>
    private void NotifyFleetMissionCollectionChanged(CollectionChangeAction action, FleetMission fleetMission)
    {
        if (this.OnFleetMissionCollectionChanged != null)
        {
            this.OnFleetMissionCollectionChanged(this, new CollectionChangeEventArgs(action, fleetMission));
        }
    }
    #endregion

    #region Archive splitting

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Replaces the dictionary with the one the serializer returns, so the entity repository
        // entries have to be rebuilt on load, which Load does.
        this.fleetMissions = serializer.SerializeElement("FleetMissions", this.fleetMissions);
    }

    /// <summary>
    /// Base services are bound first; this object is then published under both of its interfaces.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        Game.AssertNotNull(serviceContainer);
        yield return base.BindServices(serviceContainer);
        serviceContainer.AddService<IFleetMissionManagementService>(this);
        serviceContainer.AddService<IFleetMissionRepositoryService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        Game.AssertNotNull(serviceContainer);
        serviceContainer.RemoveService<IFleetMissionManagementService>();
        serviceContainer.RemoveService<IFleetMissionRepositoryService>();
        base.UnbindServices(serviceContainer);
    }

    /// <summary>
    /// The event service is fetched and subscribed to only after the base ignite has finished;
    /// Releasing unsubscribes.
    /// </summary>
    public override IEnumerator Ignite(IServiceContainer serviceContainer)
    {
        yield return base.Ignite(serviceContainer);
        this.eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(this.eventService);

        //Listen for event fleet destruction to unregister the fleet from the mission
        this.eventService.EventRaised += this.EventService_EventRaised;
    }

    /// <summary>
    /// Each mission is registered again after base.Load, because the entity repository archives
    /// only its GUID counter and not its entities.
    /// </summary>
    public override IEnumerator Load(Archive archive)
    {
        // Load everything
        yield return base.Load(archive);

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        // reregister fleetmissions to entity repository
        foreach (FleetMission fleetMission in this.fleetMissions.Values)
        {
            gameEntityRepositoryService.Register(fleetMission);
        }
    }

    /// <summary>
    /// The consistency check runs only after the base LoadGame has finished.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        this.CheckDataConsistency();
    }

    /// <summary>
    /// Unsubscribes before clearing so no destruction event is handled during teardown; missions
    /// are cleared without Remove notifications or entity repository unregistration.
    /// </summary>
    protected override void Releasing()
    {
        if (this.eventService != null)
        {
            this.eventService.EventRaised -= this.EventService_EventRaised;
            this.eventService = null;
        }

        this.fleetMissions.Clear();

        base.Releasing();
    }

    /// <summary>
    /// Iterates over a copy because Unregister removes from the dictionary, which would invalidate
    /// an enumerator over its Values.
    /// </summary>
    private void CheckDataConsistency()
    {
        if (this.fleetMissions != null)
        {
            List<FleetMission> allFleetMissions = new List<FleetMission>(this.fleetMissions.Values);
            for (int i = 0; i < allFleetMissions.Count; i++)
            {
                FleetMission fleetMission = allFleetMissions[i];
                if (fleetMission.Definition == null)
                {
                    Game.LogWarning("[FleetMissionManager] fleet mission data was corrupted on loading, removing mission.");
                    this.Unregister(fleetMission);
                }
            }
        }
    }

	/// <summary>
	/// Handles only EventFleetDestroyed whose Empire is a MinorEmpire; destroyed fleets of other
	/// empires keep their mission assignment here.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		// Check if we raised a fleet destruction event , and if yes , unregsiter it from the mission 
		if (e.RaisedEvent is EventFleetDestroyed)
		{
			EventFleetDestroyed fleetDestroyed = (e.RaisedEvent as EventFleetDestroyed);
			MinorEmpire EmpireIsMinor = (fleetDestroyed.Empire as MinorEmpire);
			if (EmpireIsMinor != null)
			{
				Fleet destroyedFleet = fleetDestroyed.Fleet;
				FleetMission fleetMission = this.GetFleetMission(destroyedFleet.GUID);
				if (fleetMission != null)
				{
					this.UnassignFleet(destroyedFleet.GUID, fleetMission);
				}
			}
		}
	}

	#endregion
}
