/*
 * Announces that an empire was eliminated, in the empire eliminated window. Only the eliminated
 * empire's index is persisted, and the empire is looked up again from Game.Empires on the first
 * read. When the eliminated empire is the player's, the notification always pops up and cannot be
 * dismissed. The description names the empire by leader and faction only if the player knows it,
 * and otherwise by its color.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

public class NotificationEmpireEliminated : GuiNotification
{
    #region Fields

    protected Empire privateEliminatedEmpire;
    protected int eliminatedEmpireIndex;

    #endregion Fields

    public NotificationEmpireEliminated()
        : base()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<EmpireEliminatedNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

	#region Properties

	public Empire EliminatedEmpire
    {
        get
        {
            if (this.privateEliminatedEmpire == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Game game = gameService.Game as Game;
                this.privateEliminatedEmpire = game.Empires[this.eliminatedEmpireIndex];
            }
            return this.privateEliminatedEmpire;
        }
        private set
        {
            this.privateEliminatedEmpire = value;
            if (value != null)
            {
                this.eliminatedEmpireIndex = value.Index;
            }
        }
    }

    /// <summary>
    /// The player's own elimination always pops up. For other empires, the per-type setting stored
    /// under the class name decides, and the setter writes that same setting.
    /// </summary>
    public override bool AutoPopUp
    {
        get
        {
            if(this.EliminatedEmpire == Gui.PlayerEmpire)
                return true;
            else
                return Gui.GuiNotificationSettingsService.GetAutoPopupStatus(this.GetType().ToString());
        }
        set
        {
            Gui.GuiNotificationSettingsService.SetAutoPopupStatus(this.GetType().ToString(), value);
        }
    }

    public override bool IsDismissible
    {
        get
        {
            // Keeps the base rules and adds that the player's own elimination cannot be dismissed.
            return base.IsDismissible && Gui.PlayerEmpire != this.EliminatedEmpire;
        }
    }

    #endregion
    #region Methods

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (base.Bind(gameEvent) == false)
        {
            return false;
        }

        EventEmpireEliminated eventEmpireEliminated = gameEvent as EventEmpireEliminated;
        if (eventEmpireEliminated == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[] { this.GetType().ToString(), gameEvent.GetType().ToString() });
            return false;
        }

        this.EliminatedEmpire = eventEmpireEliminated.EliminatedEmpire as Empire;
        return true;
    }

    public override string GetDescription()
    {
        // Built directly rather than through the wrapper provider service.
        GuiEmpire winnerGuiEmpire = new GuiEmpire(this.EliminatedEmpire);

        // Known or Unknown is appended to the GUI element's description key. The Unknown case
        // passes only the empire color, converted to a hex key.
        if (GuiEmpire.IsKnownByLookingPlayer(this.EliminatedEmpire, Gui.PlayerEmpire))
        {
            return Gui.Localize(this.guiElement.Description + "Known", winnerGuiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, false, true));
        }

        return Gui.Localize(this.guiElement.Description + "Unknown", AgeUtils.ColorToHexaKey(winnerGuiEmpire.Color));
    }

    #endregion

    #region Persistency

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Stored under the element name WinnerIndex.
        this.eliminatedEmpireIndex = serializer.SerializeElement<int>("WinnerIndex", this.eliminatedEmpireIndex);
    }

    #endregion
}
