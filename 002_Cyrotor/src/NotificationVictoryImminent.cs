/*
 * Notification that an empire is close to winning a victory of a given type. Bind stores the
 * victory type and the winning empire. Only the winner's index and the victory type are
 * serialized, and WinningEmpire looks the Empire up again in the game on first access after a
 * reload. The description picks one of three keys, depending on whether the winner is the local
 * player, an empire the player knows, or one the player does not know.
 */
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class NotificationVictoryImminent : GuiNotification
{
    /// <summary>
    /// Cache behind WinningEmpire. It is null after deserialization until winnerIndex is resolved.
    /// </summary>
    private Empire privateWinner;
    /// <summary>
    /// Serialized index used to find the winner again in game.Empires.
    /// </summary>
    private int winnerIndex;

    public NotificationVictoryImminent()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public Empire WinningEmpire
    {
        get
        {
            // Resolves by index only when the cache is empty, which after a reload happens on
            // first access.
            if (this.privateWinner == null)
            {
                IGameService gameService = Services.GetService<IGameService>();
                Game game = gameService.Game as Game;
                this.privateWinner = game.Empires[this.winnerIndex];
            }

            return this.privateWinner;
        }

        private set
        {
            this.privateWinner = value;

            // A null winner clears the cache but leaves the previous index in place, so the next
            // read resolves that index again.
            if (value != null)
            {
                this.winnerIndex = value.Index;
            }
        }
    }

    public StaticString VictoryType { get; private set; }

    public override string GetDescription()
    {
        // The suffix selects the key. For example, a description key D becomes DPersonal for the
        // local player, DOther for a known empire, and DUnknown otherwise.
        if (this.WinningEmpire == Gui.PlayerEmpire)
        {
            return Gui.Localize(this.guiElement.Description + "Personal", Gui.GetLocalizedTitle(this.VictoryType));
        }

        GuiEmpire winningGuiEmpire = new GuiEmpire(this.WinningEmpire);

        // Known winners are named by leader and faction. Unknown winners are shown only by their
        // colour as a hex key.
        if (GuiEmpire.IsKnownByLookingPlayer(this.WinningEmpire, Gui.PlayerEmpire))
        {
            return Gui.Localize(this.guiElement.Description + "Other", winningGuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true), Gui.GetLocalizedTitle(this.VictoryType));
        }
        else
        {
            return Gui.Localize(this.guiElement.Description + "Unknown", AgeUtils.ColorToHexaKey(winningGuiEmpire.Color), Gui.GetLocalizedTitle(this.VictoryType));
        }
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventEmpireVictoryImminent victoryImminent = gameEvent as EventEmpireVictoryImminent;
        if (victoryImminent == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
            return false;
        }

        this.VictoryType = victoryImminent.VictoryType;
        this.WinningEmpire = victoryImminent.Empire;

        return true;
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The winner is stored as an index, so the Empire object itself is never written.
        this.winnerIndex = serializer.SerializeElement<int>("WinnerIndex", this.winnerIndex);
        this.VictoryType = serializer.SerializeElement<StaticString>("VictoryType", this.VictoryType);
    }
}
