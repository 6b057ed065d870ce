/*
 * Holds the game's coordination requests, creates and destroys them, and registers each one in the
 * game entity repository alongside its own list. It subscribes to the alliance and
 * player-controller services through its property setters. Alliance changes prune requests whose
 * owner is in no alliance, and both kinds of event recompute each request's visibility for the
 * active player's empire. Before a new request is added, the oldest request of the same owner and
 * type is destroyed once a cap read from the registry is reached. BindServices must complete
 * before requests are created or loaded, because both steps use the bound repositories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Collections;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using CoordinationRequestType = CoordinationRequest.CoordinationRequestType;
public class CoordinationRequestsManager : GameAncillary, ICoordinationRequestRepositoryService
{
    public event CollectionChangeEventHandler OnCoordinationRequestCollectionChange;
    public event EventHandler OnShowRequestToggleChange;


    public int CoordinationRequestCount
    {
        get
        {
            // The null guard covers the window in SerializeElements where the list is replaced by
            // what the serializer returns.
            return this.coordinationRequests != null ? this.coordinationRequests.Count : 0;
        }
    }

    /// <summary>
    /// Assigning this property directly raises no event. SetRequestToggle raises
    /// OnShowRequestToggleChange, and only on a real change.
    /// </summary>
    public bool ShowRequestToggle { get; set; }

    public IAllianceRepositoryService AllianceService
    {
        get
        {
            return this.allianceService;
        }
        private set
        {
            // Moves the subscription from the old service to the new one, so replacing or clearing
            // the service never leaves a handler on a service that has been dropped. The
            // PlayerService setter below follows the same pattern.
            if (this.allianceService != null)
            {
                this.allianceService.OnAllianceCollectionChange -= this.AllianceService_OnAllianceCollectionChange;
            }
            this.allianceService = value;
            if (this.allianceService != null)
            {
                this.allianceService.OnAllianceCollectionChange += this.AllianceService_OnAllianceCollectionChange;
            }
        }
    }

    public IPlayerControllerRepositoryService PlayerService
    {
        get
        {
            return this.playerService;
        }
        private set
        {
            if (this.playerService != null)
            {
                this.playerService.ActivePlayerControllerChange -= this.PlayerService_ActivePlayerControllerChange;
            }
            this.playerService = value;
            if (this.playerService != null)
            {
                this.playerService.ActivePlayerControllerChange += this.PlayerService_ActivePlayerControllerChange;
            }
        }
    }

    private IAllianceRepositoryService allianceService;
    private IPlayerControllerRepositoryService playerService;

    private IGameEntityRepositoryService gameEntityRepository;

    private List<CoordinationRequest> coordinationRequests = new List<CoordinationRequest>();
    /// <summary>
    /// Stays -1 until LoadGame reads the registry. ClientDestroyRequestSurplus prunes only when the
    /// cap is above zero, so nothing is pruned before LoadGame.
    /// </summary>
    private int maxRequestType = -1;

    public IEnumerator<CoordinationRequest> GetEnumerator()
    {
        return this.coordinationRequests.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public void Register(CoordinationRequest instance)
    {
        if (instance == null)
        {
            throw new NullReferenceException("instance");
        }

        // Duplicates are detected by reference, logged and ignored, so no second Add event is
        // raised.
        if (this.coordinationRequests.Contains(instance))
        {
            Game.LogError("The instance is already registered.");
            return;
        }

        this.coordinationRequests.Add(instance);
        this.NotifyCoordinationRequestCollectionChange(instance, CollectionChangeAction.Add);
    }

    public void Unregister(CoordinationRequest instance)
    {
        if (instance == null)
        {
            throw new NullReferenceException("instance");
        }

        if (!this.coordinationRequests.Contains(instance))
        {
            Game.LogError("The instance is not registered.");
            return;
        }

        this.coordinationRequests.Remove(instance);
        this.NotifyCoordinationRequestCollectionChange(instance, CollectionChangeAction.Remove);
    }

    public CoordinationRequest CreateCoordinationRequest(GameEntityGUID guid, Empire owner, CoordinationRequestType requestType, GalaxyPosition galaxyPosition, string message = "", bool autoRegister = true)
    {
        // An owner with no alliance gets null, and nothing is created or pruned.
        if (this.allianceService.FindAllianceOf(owner) != null)
        {
            CoordinationRequest newRequest = new CoordinationRequest(guid, owner.Index, galaxyPosition, requestType, message);

            // Resolves OwnerEmpire and the alliance service on the new request. Without this step,
            // UpdateVisiblity would find no alliance and leave the request hidden.
            newRequest.LoadGame(this.Game);

            IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            Game.AssertNotNull(playerControllerRepositoryService);
            Empire playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
            newRequest.UpdateVisiblity(playerEmpire);

            // Pruning runs before the new request is registered, so the count does not include it.
            // For example, with a cap of 1 and one existing Attack request, the old one is
            // destroyed and the new one takes its place. Pruning happens even when autoRegister is
            // false.
            this.ClientDestroyRequestSurplus(owner, requestType, this.maxRequestType);
            if (autoRegister)
            {
                this.Register(newRequest);
                this.gameEntityRepository.Register(newRequest);
            }

            return newRequest;
        }

        return null;
    }

    public void UpdateCoordinationRequest(CoordinationRequest coordinationRequest, GalaxyPosition newGalaxyPosition, string newMessage)
    {
        bool hasChanged = coordinationRequest.SetMessage(newMessage);
        // The compound assignment |= makes sure both setters run even when the message already
        // changed. A single Refresh event covers either change.
        hasChanged |= coordinationRequest.SetGalaxyPosition(newGalaxyPosition);
        if (hasChanged)
        {
            this.NotifyCoordinationRequestCollectionChange(coordinationRequest, CollectionChangeAction.Refresh);
        }
    }

    public void DestroyCoordinationRequest(CoordinationRequest coordinationRequest)
    {
        if (coordinationRequest == null)
        {
            throw new NullReferenceException("coordinationRequest");
        }

        // Order: the request is removed from this list first, which raises Remove, then from the
        // entity repository, and finally Release clears its owner and service. If the request was
        // not in the list, the first call logs an error, but the later steps still run.
        this.Unregister(coordinationRequest);
        this.gameEntityRepository.Unregister(coordinationRequest);
        coordinationRequest.Release();
    }

    public void DestroyCoordinationRequest(GameEntityGUID guid)
    {
        // An unknown GUID makes the lookup return null, so the overload above throws
        // NullReferenceException.
        this.DestroyCoordinationRequest(this.GetCoordinationRequest(guid));
    }

    public List<CoordinationRequest> GetCoordinationRequestsOf(Empire empire)
    {
        List<CoordinationRequest> result = new List<CoordinationRequest>();
        for (int i = 0; i < this.coordinationRequests.Count; i++)
        {
            CoordinationRequest item = this.coordinationRequests[i];
            // Compares OwnerEmpire by reference and returns a new list in registration order.
            if (item.OwnerEmpire == empire)
            {
                result.Add(item);
            }
        }

        return result;
    }

    public List<CoordinationRequest> GetCoordinationRequestsOf(Empire empire, CoordinationRequestType requestType)
    {
        List<CoordinationRequest> result = new List<CoordinationRequest>();
        for (int i = 0; i < this.coordinationRequests.Count; i++)
        {
            CoordinationRequest item = this.coordinationRequests[i];
            if (item.OwnerEmpire == empire && item.RequestType == requestType)
            {
                result.Add(item);
            }
        }

        return result;
    }

    public CoordinationRequest GetCoordinationRequest(GameEntityGUID guid)
    {
        for (int i = 0; i < this.coordinationRequests.Count; i++)
        {
            if (this.coordinationRequests[i].GUID == guid)
            {
                return this.coordinationRequests[i];
            }
        }

        return null;
    }

    public bool TryGetCoordinationRequest(GameEntityGUID guid, out CoordinationRequest coordinationRequest)
    {
        // Performs the same linear search as GetCoordinationRequest, but reports a miss through
        // the return value instead of null.
        coordinationRequest = null;
        for (int i = 0; i < this.coordinationRequests.Count; i++)
        {
            if (this.coordinationRequests[i].GUID == guid)
            {
                coordinationRequest = this.coordinationRequests[i];
                return true;
            }
        }

        return false;
    }

    public override IEnumerator LoadGame(Game game)
    {
        // The list was already filled by SerializeElements. This loop only resolves each request's
        // owner and adds it to the entity repository.
        for (int i = 0; i < this.coordinationRequests.Count; i++)
        {
            this.coordinationRequests[i].LoadGame(game);
            this.gameEntityRepository.Register(this.coordinationRequests[i]);
        }

        // The cap used by ClientDestroyRequestSurplus defaults to 1 when the registry has no value
        // for this key.
        this.maxRequestType = Runtime.Registry.GetValue("View/MaximumCoordinationRequestType", 1);
        yield break;
    }

    public void ClientDestroyRequestSurplus(Empire owner, CoordinationRequestType typeToInstantiate, int maxNumberOfSameType)
    {
        int togglableRequests = 0;
        List<CoordinationRequest> autoClearList = this.GetCoordinationRequestsOf(owner);
        List<CoordinationRequest> filteredRequestList = new List<CoordinationRequest>();
        for (int i = 0; i < autoClearList.Count; i++)
        {
            if (autoClearList[i].RequestType == typeToInstantiate)
            {
                if (autoClearList[i].OwnerEmpire == owner)
                {
                    togglableRequests++;
                    filteredRequestList.Add(autoClearList[i]);
                }
            }
        }

        // Destroys at most one request per call: the earliest one in list order. For example, with
        // a cap of 2 and two Defend requests from the owner, the first is destroyed. A cap of zero
        // or less turns pruning off.
        if (togglableRequests >= maxNumberOfSameType && maxNumberOfSameType > 0)
        {
            // Set before destruction, so handlers of the Remove event see the request marked as
            // surplus.
            filteredRequestList[0].IsSurplus = true;
            this.DestroyCoordinationRequest(filteredRequestList[0]);
        }
    }

    public void SetRequestToggle(bool value)
    {
        if (this.ShowRequestToggle != value)
        {
            this.ShowRequestToggle = value;
            if (this.OnShowRequestToggleChange != null)
            {
                this.OnShowRequestToggleChange(this, null);
            }
        }
    }

    protected override void Releasing()
    {
        // Iterates backwards because each destruction removes the current entry from the list.
        for (int i = this.coordinationRequests.Count - 1; i >= 0; i--)
        {
            this.DestroyCoordinationRequest(this.coordinationRequests[i]);
        }

        this.coordinationRequests.Clear();

        // Release service references.
        this.gameEntityRepository = null;

        // Call the base class.
        base.Releasing();
    }

    private void NotifyCoordinationRequestCollectionChange(CoordinationRequest coordinationRequest, CollectionChangeAction action)
    {
        if (this.OnCoordinationRequestCollectionChange != null)
        {
            this.OnCoordinationRequestCollectionChange(this, new CollectionChangeEventArgs(action, coordinationRequest));
        }
    }

    private void AllianceService_OnAllianceCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (e != null)
        {
            // Any action other than Add can leave an owner without an alliance. Such requests are
            // destroyed, iterating backwards because each removal shortens the list.
            if (e.Action != CollectionChangeAction.Add)
            {
                Game.AssertNotNull(this.AllianceService);
                for (int i = this.coordinationRequests.Count - 1; i >= 0; i--)
                {
                    if (this.AllianceService.FindAllianceOf(this.coordinationRequests[i].OwnerEmpire) == null)
                    {
                        this.DestroyCoordinationRequest(this.coordinationRequests[i]);
                    }
                }
            }

            IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            Game.AssertNotNull(playerControllerRepositoryService);
            // Without an active controller, or when its Empire is not an Empire instance, the
            // visibility refresh is skipped.
            if (playerControllerRepositoryService.ActivePlayerController == null)
            {
                return;
            }

            Empire playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
            if (playerEmpire == null)
            {
                return;
            }

            // Every request is re-evaluated for the active player. Only requests whose visibility
            // flipped raise VisibilityChanged.
            for (int i = 0; i < this.coordinationRequests.Count; i++)
            {
                this.coordinationRequests[i].UpdateVisiblity(playerEmpire);
            }
        }
    }

    /// <summary>
    /// A change of active player changes who counts as allied, so every request's visibility is
    /// recomputed for the new empire.
    /// </summary>
    private void PlayerService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(playerControllerRepositoryService);
        if (playerControllerRepositoryService.ActivePlayerController == null)
        {
            return;
        }

        Empire playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        if (playerEmpire == null)
        {
            return;
        }

        for (int i = 0; i < this.coordinationRequests.Count; i++)
        {
            this.coordinationRequests[i].UpdateVisiblity(playerEmpire);
        }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Only the request list is saved. The toggle and the cap are not saved, and the cap is
        // read again in LoadGame.
        this.coordinationRequests = serializer.SerializeElement<CoordinationRequest>("CoordinationRequests", this.coordinationRequests, "CoordinationRequest");
    }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        // Each binding assigns through the property setters, so the alliance and player services
        // pick up their event handlers as they are bound.
        yield return base.BindService<IGameEntityRepositoryService>((IGameEntityRepositoryService service) => gameEntityRepository = service);
        yield return base.BindService<IAllianceRepositoryService>((IAllianceRepositoryService service) => AllianceService = service);
        yield return base.BindService<IPlayerControllerRepositoryService>((IPlayerControllerRepositoryService service) => PlayerService = service);

        // The manager offers itself as ICoordinationRequestRepositoryService only after the
        // services it depends on have been bound.
        serviceContainer.AddService<ICoordinationRequestRepositoryService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        if (this.AllianceService != null)
        {
            // Assigning null through the setter detaches the event handler from the service.
            this.AllianceService = null;
        }

        if (this.PlayerService != null)
        {
            this.PlayerService = null;
        }

        serviceContainer.RemoveService<ICoordinationRequestRepositoryService>();
    }
}
