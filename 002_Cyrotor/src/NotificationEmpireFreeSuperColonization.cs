/*
 * Shows an information notification naming the empire tied to a free super colonization event.
 * Bind first lets the base class bind, then checks the event type and stores the event's empire
 * through the private setter, which also records that empire's index. Only the index is
 * serialized. After a load the empire reference starts out null, and the getter looks it up again
 * in the running game's empire list by that index.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class NotificationEmpireFreeSuperColonization : GuiNotification
{
    /// <summary>
    /// Cached empire reference; it is null after construction or loading until the getter resolves
    /// it from the stored index.
    /// </summary>
    private Empire privateEmpireFreeSuperColonization;
    /// <summary>
    /// Index kept beside the reference so the empire survives serialization; written by the setter
    /// and by SerializeElements.
    /// </summary>
    private int empireFreeSuperColonizationIndex;

    public NotificationEmpireFreeSuperColonization()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public Empire EmpireFreeSuperColonization
    {
        get
        {
            // Lazy lookup for when the reference was never set or was lost by loading; it needs
            // the game service, a Game instance and an index within range of the empire list.
            if (this.privateEmpireFreeSuperColonization == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Game game = gameService.Game as Game;
                this.privateEmpireFreeSuperColonization = game.Empires[this.empireFreeSuperColonizationIndex];
            }
            return this.privateEmpireFreeSuperColonization;
        }
        private set
        {
            this.privateEmpireFreeSuperColonization = value;
            // A null value clears the reference but keeps the previous index, so a later get
            // resolves that earlier empire again.
            if (value != null)
            {
                this.empireFreeSuperColonizationIndex = value.Index;
            }
        }
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventEmpireFreeSuperColonization eventEmpireFreeSuperColonization = gameEvent as EventEmpireFreeSuperColonization;
        if (eventEmpireFreeSuperColonization == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        // The as cast yields null if the event's empire is not an Empire, and the setter then
        // leaves the index unchanged.
        this.EmpireFreeSuperColonization = (eventEmpireFreeSuperColonization.Empire as Empire);
        return true;
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The same call writes or reads; on read it replaces the index and leaves the cached
        // reference null, so the getter does the lookup.
        this.empireFreeSuperColonizationIndex = serializer.SerializeElement<int>("EmpireFreeSuperColonizationIndex", this.empireFreeSuperColonizationIndex);
    }
}
