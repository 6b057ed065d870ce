/*
 * Builds the warning that an alliance is close to winning. Bind stores the alliance and the
 * victory type. GetDescription picks one of three localization keys, built from the element's
 * description, depending on whether the player belongs to the alliance, knows one of its members,
 * or knows none of them. Only the alliance GUID and the victory type are saved.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class NotificationAllianceVictoryImminent : GuiNotification
{
    /// <summary>
    /// Cache of the alliance; winnerGUID is the saved form and is used to fetch it again from the
    /// alliance repository.
    /// </summary>
    private Alliance privateWinner;
    private GameEntityGUID winnerGUID;

    public Alliance WinningAlliance
    {
        get
        {
            // After a load only the GUID is set, so the alliance is looked up the first time it is
            // needed.
            if (this.privateWinner == null)
            {
                IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
                this.privateWinner = allianceRepositoryService.GetAlliance(this.winnerGUID);
            }
            return this.privateWinner;
        }
        private set
        {
            this.privateWinner = value;
            if (value != null)
                this.winnerGUID = value.GUID;
        }
    }

    public StaticString VictoryType { get; private set; }

    public NotificationAllianceVictoryImminent()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override string GetDescription()
    {
        // The "Personal" key is used when the player's empire is in the winning alliance.
        if (this.WinningAlliance.Contains(Gui.PlayerEmpire))
            return Gui.Localize(this.guiElement.Description + "Personal", Gui.GetLocalizedTitle(this.VictoryType));

        // Stops at the first member known to the player; one known member is enough for the
        // alliance to be named.
        bool knowWinning = false;
        foreach (AllianceEmpire allianceEmpire in this.WinningAlliance)
            if (GuiEmpire.IsKnownByLookingPlayer(allianceEmpire.Empire, Gui.PlayerEmpire))
            {
                knowWinning = true;
                break;
            }

        // The "Other" key names the alliance, while the "Unknown" key below mentions only the
        // victory type.
        if (knowWinning)
            return Gui.Localize(this.guiElement.Description + "Other", this.WinningAlliance.LocalizedName, Gui.GetLocalizedTitle(this.VictoryType));

        return Gui.Localize(this.guiElement.Description + "Unknown", Gui.GetLocalizedTitle(this.VictoryType));

    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
            return false;

        EventAllianceVictoryImminent eventVictoryImminent = gameEvent as EventAllianceVictoryImminent;
        if (eventVictoryImminent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }

        this.VictoryType = eventVictoryImminent.VictoryType;
        // The setter also records the alliance GUID so it can be saved.
        this.WinningAlliance = eventVictoryImminent.Alliance;

        return true;
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.winnerGUID = serializer.SerializeElement<GameEntityGUID>("WinnerGUID", this.winnerGUID);
        this.VictoryType = serializer.SerializeElement<StaticString>("VictoryType", this.VictoryType);
    }
}
