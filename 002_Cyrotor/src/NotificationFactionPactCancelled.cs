/*
 * Tells the player that a faction pact was cancelled and by which empire. Bind stores the
 * cancelling empire from the event. Its index is saved so the reference can be rebuilt from
 * Gui.Game.Empires after a load. The description puts in that empire's leader name when a gui
 * wrapper exists for it, and otherwise uses the bare localized description.
 */
using Cyrotor.Unity.Event;

public class NotificationFactionPactCancelled : GuiNotification
{
    /// <summary>
    /// Protected, so derived notifications share the cached reference and the saved index.
    /// </summary>
    protected Empire privateEmpireWhoCancelled;
    protected int empireWhoCancelledIndex;

    public NotificationFactionPactCancelled()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public Empire EmpireWhoCancelled
    {
        get
        {
            // The lookup result is assigned to the cache, so later calls skip Gui.Game; the index
            // has to be within range of the empire list.
            return this.privateEmpireWhoCancelled ?? (this.privateEmpireWhoCancelled = Gui.Game.Empires[this.empireWhoCancelledIndex]);
        }
        private set
        {
            this.privateEmpireWhoCancelled = value;
            if (value != null)
            {
                // A null value keeps the previous index, so the getter would resolve that empire
                // again.
                this.empireWhoCancelledIndex = value.Index;
            }
        }
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventFactionPactCancelled eventFactionPactCancelled = gameEvent as EventFactionPactCancelled;
        if (eventFactionPactCancelled == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        this.EmpireWhoCancelled = eventFactionPactCancelled.EmpireWhoCancelled;
        return true;
    }

    public override string GetDescription()
    {
        // GetGuiEmpire may return null, and that case localizes the description with no leader
        // name argument.
        GuiEmpire empireWhoCancelled = Gui.GuiWrapperProviderService.GetGuiEmpire(this.EmpireWhoCancelled);
        return (empireWhoCancelled == null)
            ? Gui.Localize(this.GuiElement.Description)
            : Gui.Localize(this.GuiElement.Description, empireWhoCancelled.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Only the index is saved; after reading, the reference stays null until the getter runs.
        this.empireWhoCancelledIndex = serializer.SerializeElement<int>("EmpireWhoCancelledIndex", this.empireWhoCancelledIndex);
    }
}
