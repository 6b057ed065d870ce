/*
 * Notifies the player that an empire cancelled an attack restriction, seen either from the
 * victim's side or the attacker's side. Bind records which side the notified empire is on and
 * keeps the opposing empire, which is persisted by index. Title and description append Victim or
 * Attacker to the GUI element's keys and pass the other empire's leader name.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;

public class NotificationEmpireCancelledAttackRestriction : GuiNotification
{
    #region Fields

    private Empire otherEmpire;
    private int otherEmpireIndex;

    #endregion

    #region Constructors

    public NotificationEmpireCancelledAttackRestriction()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    #endregion

    #region Properties

    public bool IsVictim { get; private set; }

    public Empire OtherEmpire
    {
        get
        {
            // Returns null without caching when the game service, the game or the empire list is
            // missing, so a later read can resolve once the game exists.
            if (this.otherEmpire == null)
            {
                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                if (gameService == null || gameService.Game == null)
                {
                    return null;
                }

                Game game = (Game)gameService.Game;
                if (game == null || game.Empires == null)
                {
                    return null;
                }

                this.otherEmpire = game.Empires[this.otherEmpireIndex];
                // The index is read again from the resolved empire, keeping the field and the
                // object consistent.
                this.otherEmpireIndex = this.otherEmpire.Index;
            }
            return this.otherEmpire;
        }
        set
        {
            this.otherEmpire = value;
            // value must not be null, since its Index is read.
            this.otherEmpireIndex = value.Index;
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

        EventEmpireCancelledAttackRestriction ev = gameEvent as EventEmpireCancelledAttackRestriction;
        if (ev == null)
        {
            Game.LogError("The event must be an EventEmpireCancelledAttackRestriction.");
            return false;
        }

        // When the notified empire is the victim, the other empire is the attacker. Otherwise the
        // other empire is the victim.
        this.IsVictim = (ev.Empire == ev.Victim);
        if (this.IsVictim)
        {
            this.OtherEmpire = ev.Attacker;
        }
        else
        {
            this.OtherEmpire = ev.Victim;
        }

        return true;
    }

    public override string GetTitle()
    {
        GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire);
        string guiEmpire_leaderWithTitle = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");

        // For example, a title key K becomes K + "Victim" for the victim and K + "Attacker"
        // otherwise.
        return Gui.Localize(this.guiElement.Title + (this.IsVictim ? "Victim" : "Attacker"), guiEmpire_leaderWithTitle);
    }

    public override string GetDescription()
    {
        GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OtherEmpire);
        string guiEmpire_leaderWithTitle = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");

        return Gui.Localize(this.guiElement.Description + (this.IsVictim ? "Victim" : "Attacker"), guiEmpire_leaderWithTitle);
    }
    #endregion

    #region Persistency

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.IsVictim = serializer.SerializeAttribute<bool>("IsVictim", this.IsVictim);
        // The attribute named OtherEmpire holds the index, not the empire.
        this.otherEmpireIndex = serializer.SerializeAttribute<int>("OtherEmpire", this.otherEmpireIndex);
    }
    #endregion
}
