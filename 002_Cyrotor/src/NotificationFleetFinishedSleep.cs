/*
 * Notifies that a fleet's sleep ended, with text chosen by the interruption cause. Bind builds a
 * gui element name from the runtime class name and the cause, stores it, and loads that element.
 * Only the name is serialized, and the element is looked up again when reading. The description
 * switches to a "Dead" key when the fleet is gone.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class NotificationFleetFinishedSleep : NotificationOnFleet
{
    /// <summary>
    /// Element name such as "NotificationFleetFinishedSleep_Cause"; it is also the prefix of the
    /// dead-fleet key.
    /// </summary>
    private string name;

    public NotificationFleetFinishedSleep()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<EventOnFleetNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventFleetFinishedSleep eventFleetFinishedSleep = gameEvent as EventFleetFinishedSleep;
        if (eventFleetFinishedSleep == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }

        // Hide notification if planet destruction is still available.
        if (eventFleetFinishedSleep.InterruptionCause == SleepFleetAction.InterruptionCause.PlanetDestructionAvailable)
            return false;

        // GetType gives the runtime type, so a derived class would build names with its own type
        // name.
        this.name = string.Format("{0}_{1}", base.GetType().ToString(), eventFleetFinishedSleep.InterruptionCause.ToString());
        this.guiElement = Gui.GetExtendedGuiElement(this.name);
        return true;
    }

    public override string GetDescription()
    {
        string description;
        // A missing or destroyed fleet uses the key name + "Dead", which has no fleet name
        // argument.
        if (this.Fleet == null || this.Fleet.Destroyed)
        {
            string key = this.name + "Dead";
            description = Gui.GetLocalizedDescription(key);
        }
        else
        {
            // A live fleet's name fills the first placeholder of the element's description.
            description = Gui.Localize(base.GetDescription(), this.Fleet.LocalizedName);
        }
        return description;
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.name = serializer.SerializeElement<string>("GuiElementName", this.name);
        // Only on read; on write the element is already set by Bind.
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Reading)
        {
            this.guiElement = Gui.GetExtendedGuiElement(this.name);
        }
    }
}
