/*
 * Shows a diplomatic mood message event as a notification in the diplomatic interaction window,
 * keeping the instigating empire and the message ID. Only the empire's index and the message ID
 * are saved, and the empire is looked up again from the game's empire list on the first read after
 * loading.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

public class NotificationDiplomaticMoodMessage : GuiNotification
{
    #region Fields

    private Empire privateOtherEmpire;
    private int otherEmpireIndex;

    #endregion

    #region Constructors

    public NotificationDiplomaticMoodMessage()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<DiplomaticInteractionNotificationWindow>(true);
    }

    #endregion

    #region Properties

    public Empire OtherEmpire
    {
        get
        {
            // Resolves by index from Game.Empires, so the stored index must still be valid in the
            // current game.
            if (this.privateOtherEmpire == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Game game = gameService.Game as Game;
                this.privateOtherEmpire = game.Empires[this.otherEmpireIndex];
            }
            return this.privateOtherEmpire;
        }
        private set
        {
            this.privateOtherEmpire = value;
            // A null value leaves the stored index unchanged.
            if (value != null)
            {
                this.otherEmpireIndex = value.Index;
            }
        }
    }

    public string MoodMessage { get; private set; }

    #endregion

    #region Methods

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (base.Bind(gameEvent) == false)
        {
            return false;
        }

        EventDiplomaticMoodMessage eventDiplomaticMoodMessage = gameEvent as EventDiplomaticMoodMessage;
        if (eventDiplomaticMoodMessage == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }

        // Instigator is cast with as, so anything that is not an Empire gives null here.
        this.OtherEmpire = eventDiplomaticMoodMessage.Instigator as Empire;
        this.MoodMessage = eventDiplomaticMoodMessage.MoodMessageID;

        return true;
	}

    #endregion

    #region Persistency

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.otherEmpireIndex = serializer.SerializeElement<int>("OtherEmpireIndex", this.otherEmpireIndex);
        this.MoodMessage = serializer.SerializeElement<string>("MoodMessage", this.MoodMessage);
    }

    #endregion
}
