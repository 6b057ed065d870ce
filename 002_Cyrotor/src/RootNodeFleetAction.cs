/*
 * Roots a fleet's current node for its empire, raising the node's rooting value each turn until it
 * reaches 1. Load binds the node's roots to the fleet's empire, marks them as being rooted, and
 * subscribes to fleet composition changes and star-system colonization changes; Release removes
 * those subscriptions. The action cancels when the node leaves the empire's root network, when a
 * colony on it belongs to an empire that is not a root friend, or when the fleet can no longer add
 * rooting. On completion the roots are set to 1 and registered with the interior department.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public class RootNodeFleetAction : FleetAction
{
    #region Constants
    public static readonly StaticString ActionDefinitionReferenceName = "RootNodeFleetAction";
    #endregion

    #region Fields
    private GameNode gameNode;
    private StarSystemNode starSystemNode;
    private DepartmentOfTheInterior departmentOfTheInterior;
    #endregion

    #region Constructors and Finalizers
    public RootNodeFleetAction(ulong entityActionID, RootNodeFleetActionDefinition definition, Fleet initiator) : base(entityActionID, definition, initiator, null)
    {
    }

    protected RootNodeFleetAction()
    {
    }
    #endregion

    #region IEntityAction Members
    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }

        Game.AssertNotNull(this.Fleet);

        this.Fleet.CompositionChanged += Fleet_CompositionChanged;

        this.gameNode = this.Fleet.GetGameNode();
        Game.AssertNotNull(this.gameNode);
        this.gameNode.Roots.IsBeingRooted = true;
        this.gameNode.Roots.Bind(this.Fleet.Empire);

        // Only star-system nodes provide the colonization event. Other nodes skip that
        // subscription and get the root-friend check only at turn start.
        this.starSystemNode = this.gameNode as StarSystemNode;
        if (this.starSystemNode != null)
        {
            this.starSystemNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
        }

        this.departmentOfTheInterior = this.Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(this.departmentOfTheInterior);

        return true;
    }

    public override void Release()
    {
        if (this.Fleet != null)
        {
            this.Fleet.CompositionChanged -= Fleet_CompositionChanged;
        }

        if (this.starSystemNode != null)
        {
            this.starSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
            this.starSystemNode = null;
        }

        this.gameNode = null;
        base.Release();
    }

    public override void ClientBeginTurn()
    {
        base.ClientBeginTurn();

        // Cancel rooting if the inspected target is not connected to the root network.
        if (!this.departmentOfTheInterior.IsNodeConnectedToRootNetwork(this.gameNode))
        {
            CancelAction(false);
            return;
        }

        // This runs only while the node is still connected. The early return above skips it once
        // the action has been cancelled.
        this.CancelIfNotRootFriend();
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();

        Game.Assert(this.gameNode.Roots.Owner == this.Fleet.Empire, "{0}'s owner has changed but {1} is still ongoing.", this.gameNode.Roots, this);

        // Cancel rooting if the inspected target is not connected to the root network.
        if (!this.departmentOfTheInterior.IsNodeConnectedToRootNetwork(this.gameNode))
        {
            CancelAction(false);
            return;
        }

        // For example, a rooting value of 0.8 plus an increase of 0.25 gives 1.05, which ends the
        // action through TerminateAction without storing 1.05; ClientTerminate then sets exactly
        // 1. A sum of 0.6 would instead be stored as the new value.
        float deltaValue = this.Fleet.GetPropertyValue(SimulationProperties.Fleet.RootingIncreasePerTurn);
        float rootingValue = this.gameNode.Roots.RootingValue + deltaValue;

        if (rootingValue >= 1f)
        {
            this.TerminateAction();
        }
        else
        {
            this.gameNode.Roots.SetRootingValue(rootingValue);
        }
    }

    protected override void ClientCancel()
    {
        if (this.gameNode != null)
        {
            // Cancelling unbinds the roots from the empire. A terminated action leaves them bound
            // and registers them instead.
            this.gameNode.Roots.Unbind();
        }

        base.ClientCancel();
    }

    protected override void ClientFinalize()
    {
        // Clears the being-rooted flag set in Load and reports the finished action to the
        // contextual diplomacy service.
        this.gameNode.Roots.IsBeingRooted = false;

        IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
        Game.AssertNotNull(contextualDiplomacyService);
        contextualDiplomacyService.NotifyEntityActionFinished(this);
        base.ClientFinalize();
    }

    protected override void ClientTerminate()
    {
        // Refresh rooted node
        this.gameNode.Roots.SetRootingValue(1f);

        // Register the rooting into the DepartmentOfTheInterior
        this.departmentOfTheInterior.Register(this.gameNode.Roots);

        // Fire event
        IEventService eventService = Services.GetService<IEventService>();
        eventService.Notify(new EventRootsColonized(this.Fleet.Empire, this.gameNode));

        base.ClientTerminate();
    }
    #endregion

    #region Methods
    private void CancelIfNotRootFriend()
    {
        // Cancel the rooting if the star system is colonized by an empire that is not a root friend.
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);

        ColonizedStarSystem colonizedStarSystem;
        // A node without a colony never cancels here. Only a colony whose empire is not a root
        // friend of these roots does.
        if (colonizedStarSystemRepositoryService.TryGetColony(this.gameNode.NodePosition, out colonizedStarSystem))
        {
            if (!this.gameNode.Roots.IsRootFriendWith(colonizedStarSystem.Empire))
            {
                CancelAction(false);
            }
        }
    }

    #endregion

    #region Events
    private void StarSystemNode_OnColonizationChanged(object sender)
    {
        this.CancelIfNotRootFriend();
    }

    private void Fleet_CompositionChanged(object sender, System.EventArgs e)
    {
        float deltaValue = this.Fleet.GetPropertyValue(SimulationProperties.Fleet.RootingIncreasePerTurn);
        // A rooting increase of zero or below means the fleet's new composition can no longer add
        // rooting. The action then cancels at once instead of waiting for the next turn.
        if (deltaValue <= float.Epsilon)
        {
            this.CancelAction(false);
        }
    }
    #endregion
}
