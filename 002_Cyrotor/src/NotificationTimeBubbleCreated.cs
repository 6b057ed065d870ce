/*
 * Notice for a time bubble created at a game node. Bind rejects events whose empire matches the
 * instigator component's empire. The title shows the node name. The description shows the
 * instigator's leader and faction as the player sees them, then the node name.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationTimeBubbleCreated : NotificationOnGameNode
{
    private NotificationComponentEmpire instigator;

    public override void RegisterComponents()
    {
        this.instigator = base.RegisterComponent<NotificationComponentEmpire>();
    }

    public NotificationTimeBubbleCreated()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EmpireEvent empireEvent = gameEvent as EmpireEvent;
        Gui.AssertNotNull(empireEvent);
        // Empires are compared by index, so a shared index means no notice; an event that isn't an
        // EmpireEvent is rejected too.
        if ((empireEvent == null) || (this.instigator.GuiEmpire.Index == empireEvent.Empire.Index))
        {
            return false;
        }
        return true;
    }

    public override string GetTitle()
    {
        return Gui.Localize(base.GetRawTitle(), new object[] { this.GameNode.LocalizedName });
    }

    public override string GetDescription()
    {
        return Gui.Localize(base.GetRawDescription(), new object[] { this.instigator.GuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true), this.GameNode.LocalizedName });
    }
}
