/*
 * Builds the notice shown when a rogue fleet appears at a game node. It accepts only rogue-fleet
 * events. The title gets the node's name, and the description gets the fleet's and the node's
 * names, all highlighted.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class NotificationRebellionRogueFleetCreated : NotificationOnGameNode
{
    private NotificationComponentFleet fleetComponent;

    public override void RegisterComponents()
    {
        // Kept so GetDescription can read the fleet's localized name.
        this.fleetComponent = base.RegisterComponent<NotificationComponentFleet>();
    }

    public NotificationRebellionRogueFleetCreated()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        // Base binding runs first, and a failure there stops the type check.
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        return gameEvent is EventRebellionRogueFleetCreated;
    }

    public override string GetTitle()
    {
        StaticString rawTitle = base.GetRawTitle();
        return Gui.Localize(rawTitle, new object[] { Gui.HighlightText(base.GameNode.LocalizedName) });
    }

    public override string GetDescription()
    {
        StaticString rawDescription = base.GetRawDescription();
        return Gui.Localize(rawDescription, new object[] { Gui.HighlightText(this.fleetComponent.Fleet.LocalizedName), Gui.HighlightText(base.GameNode.LocalizedName) });
    }
}
