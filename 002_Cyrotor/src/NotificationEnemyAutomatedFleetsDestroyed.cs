/*
 * Reports that enemy automated fleets were destroyed at a game node, along with the fleet count
 * and the money received. Bind lets the base class bind the node, then copies both values from the
 * event. Title and description pass the same four arguments to the gui element's localized
 * strings. Both values are saved as attributes, so a reloaded notification can still build its
 * text.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;

public class NotificationEnemyAutomatedFleetsDestroyed : NotificationOnGameNode
{
    public NotificationEnemyAutomatedFleetsDestroyed()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    /// <summary>
    /// Fleet count copied from the event in Bind; SerializeAttributes restores it on load.
    /// </summary>
    public int FleetCount
    {
        get;
        private set;
    }

    public float MoneyReceived
    {
        get;
        private set;
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        // A wrong event type logs a fixed message through Game instead of the formatted Gui error.
        EventEnemyAutomatedFleetsDestroyed eventEnemyAutomatedFleetsDestroyed = gameEvent as EventEnemyAutomatedFleetsDestroyed;
        if (eventEnemyAutomatedFleetsDestroyed == null)
        {
            Game.LogError("The event must be an EventEnemyAutomatedFleetsDestroyed.");
            return false;
        }

        this.FleetCount = eventEnemyAutomatedFleetsDestroyed.FleetCount;
        this.MoneyReceived = eventEnemyAutomatedFleetsDestroyed.MoneyReceived;
        return true;
    }

    public override string GetTitle()
    {
        Gui.AssertNotNull(this.GuiElement);
        // Argument order is shared with GetDescription and the localized strings depend on it: {0}
        // node name, {1} instigator, {2} fleet count, {3} money formatted by the Cyrotor ToString
        // extension with 0, false, false.
        return Gui.Localize(this.GuiElement.Title, new object[]
        {
            this.GameNode.LocalizedName,
            this.InstigatorToString,
            this.FleetCount,
            this.MoneyReceived.ToString(0, false, false)
        });
    }

    public override string GetDescription()
    {
        Gui.AssertNotNull(this.GuiElement);
        return Gui.Localize(this.GuiElement.Description, new object[]
        {
            this.GameNode.LocalizedName,
            this.InstigatorToString,
            this.FleetCount,
            this.MoneyReceived.ToString(0, false, false)
        });
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // Both values are written or read as attributes in this order, after the base attributes.
        this.FleetCount = serializer.SerializeAttribute<int>("FleetCount", this.FleetCount);
        this.MoneyReceived = serializer.SerializeAttribute<float>("MoneyReceived", this.MoneyReceived);
    }
}
