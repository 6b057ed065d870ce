/*
 * Notification part that keeps a reference to the fleet of an IEventOnFleet event. The fleet's
 * GUID is what gets saved. After a load, the fleet is fetched again from the game entity
 * repository by that GUID.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationComponentFleet : GuiNotificationComponent
{
    private Fleet fleet;
    private GameEntityGUID fleetGuid = GameEntityGUID.Zero;

    public Fleet Fleet
    {
        get
        {
            // Resolved lazily; this asserts that the GUID is valid and that the repository had a
            // fleet for it.
            if (this.fleet == null)
            {
                Gui.Assert(this.fleetGuid.IsValid);
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                gameEntityRepositoryService.TryGetValue<Fleet>(this.fleetGuid, out this.fleet);
                Gui.AssertNotNull(this.fleet);
            }
            return this.fleet;
        }
        private set
        {
            this.fleet = value;
            // Keeps the GUID in step with the cached fleet. Clearing the fleet also resets the
            // GUID to Zero.
            this.fleetGuid = ((this.fleet != null) ? this.fleet.GUID : GameEntityGUID.Zero);
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        IEventOnFleet eventOnFleet = gameEvent as IEventOnFleet;
        if (eventOnFleet != null)
        {
            this.Fleet = eventOnFleet.Fleet;
            return true;
        }
        return false;
    }

    public override void Unbind()
    {
        this.Fleet = null;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.fleetGuid = serializer.SerializeAttribute<GameEntityGUID>("FleetGUID", this.fleetGuid);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
}
