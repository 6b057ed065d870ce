/*
 * Builds the notification shown when an empire falls into anarchy. Bind copies the remaining turns
 * and the name of the next government from the event's active government. The title and the
 * description insert these values, and both are saved as elements.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationAnarchyStarted : GuiNotification
{
    private string nextGovernmentDefinitionName;
    private float remainingTurns;

    public NotificationAnarchyStarted()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
            return false;

        EventAnarchyStarted eventAnarchyStarted = gameEvent as EventAnarchyStarted;

        // A wrong event type is rejected here without logging an error.
        if (eventAnarchyStarted == null)
            return false;

        // Kept as a plain string so that it can be saved directly. GetDescription turns it back
        // into a StaticString to look up the title.
        this.nextGovernmentDefinitionName = (string)eventAnarchyStarted.ActiveGovernment.NextGovernmentDefinition.Name;
        this.remainingTurns = eventAnarchyStarted.ActiveGovernment.RemainingTurns;

        return true;
    }

    public override string GetTitle()
    {
        // The remaining turns are a float, formatted through the Cyrotor.Extensions ToString
        // overload before they are inserted.
        return Gui.Localize(base.GetTitle(), this.remainingTurns.ToString(0, false, false));
    }

    public override string GetDescription()
    {
        // Both values are highlighted. The government name is looked up as a title and then
        // localized before it is inserted.
        return Gui.Localize(base.GetDescription(), Gui.HighlightText(this.remainingTurns.ToString(0, false, false)), Gui.HighlightText(Gui.Localize(Gui.GetTitle((StaticString)this.nextGovernmentDefinitionName))));
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Reads on load and writes on save through the same assignment.
        this.nextGovernmentDefinitionName = serializer.SerializeElement<string>("NextGovernmentDefinitionName", this.nextGovernmentDefinitionName);
        this.remainingTurns = serializer.SerializeElement<float>("RemainingTurns", this.remainingTurns);
    }
}
