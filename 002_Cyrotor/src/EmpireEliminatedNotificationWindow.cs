/*
 * Notification shown when an empire is eliminated, with two layouts. When the eliminated empire is
 * the player, the elimination groups show, input is swallowed, and dismiss and minimize are
 * ignored, leaving the score-screen button as the way forward. Otherwise the normal groups show
 * and the window behaves like any description notification. While shown, it marks itself dirty on
 * turn-state and saving-status events so that Refresh re-evaluates the score-screen button. The
 * end-game summary is built once when the player is eliminated and kept until the game is
 * released.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

public class EmpireEliminatedNotificationWindow : SimpleDescriptionNotificationWindow
{
    public AgeTransform[] EliminationGroups;

    public AgeTransform[] NormalGroups;

    public AgeTransform ScoreScreenButton;

    private EndGameSummary endGameSummary;

    public NotificationEmpireEliminated NotificationEmpireEliminated
    {
        get { return this.GuiNotification as NotificationEmpireEliminated; }
    }

    #region Methods

    /// <summary>
    /// Returns true without passing the input on while the player is the eliminated empire.
    /// </summary>
    public override bool HandleInput(StaticString inputAction)
    {
        if (this.NotificationEmpireEliminated.EliminatedEmpire == Gui.PlayerEmpire)
        {
            return true;
        }

        return base.HandleInput(inputAction);
    }

    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();
        endGameSummary = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // The subscriptions added here are removed in OnEndHide; the two must stay paired, or
        // extra handlers would accumulate across shows.
        var endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
        Gui.GuiGameWindowService.SavingStatusChanged += this.IGuiGameWindowService_SavingStatusChanged;

        // The summary is built once; later shows reuse it until OnGameReleasing clears it.
        if (this.NotificationEmpireEliminated.EliminatedEmpire.Index == Gui.PlayerEmpire.Index && endGameSummary == null)
        {
            endGameSummary = new EndGameSummary(Gui.Game);
        }
    }

    protected override void OnEndHide()
    {
        var endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
        Gui.GuiGameWindowService.SavingStatusChanged -= this.IGuiGameWindowService_SavingStatusChanged;
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();
        bool displayEliminationGroup = this.NotificationEmpireEliminated.EliminatedEmpire == Gui.PlayerEmpire;
        for (int i = 0; i < this.EliminationGroups.Length; i++)
        {
            this.EliminationGroups[i].Visible = displayEliminationGroup;
        }

        for (int i = 0; i < this.NormalGroups.Length; i++)
        {
            this.NormalGroups[i].Visible = !displayEliminationGroup;
        }

        // The button depends on saving and readiness status, which is why the event handlers below
        // mark the window dirty.
        Gui.GuiGameWindowService.DisableButtonIfSavingOrNotReady(this.ScoreScreenButton, Gui.Localize("%NotificationVictoryScoreScreenDescription"));
    }

    protected override void OnDismissCb(UnityEngine.GameObject obj = null)
    {
        if (this.NotificationEmpireEliminated.EliminatedEmpire == Gui.PlayerEmpire)
        {
            return;
        }

        base.OnDismissCb(obj);
    }

    protected override void OnMinimizeCb(UnityEngine.GameObject obj = null)
    {
        if (this.NotificationEmpireEliminated.EliminatedEmpire == Gui.PlayerEmpire)
        {
            return;
        }

        base.OnMinimizeCb(obj);
    }

    /// <summary>
    /// Leaves the game for the score screen. It hides and dismisses this notification, shows the
    /// black curtain, binds the victory screen to the stored summary, and then disconnects the game
    /// client with GameHasEnded.
    /// </summary>
    private void OnScoreScreenCb(UnityEngine.GameObject obj = null)
    {
        Gui.GuiService.HideWindow(this);
        Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification);
        Gui.GuiService.ShowWindow<BlackCurtainWindow>();
        Gui.GuiService.GetWindow<VictoryScreen>().Bind(this.endGameSummary, false);
        ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<ISessionService>();
        GameClient gameClient = (GameClient)((Session)sessionService.Session).GameClient;
        gameClient.Disconnect(GameDisconnectionReason.GameHasEnded);
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only the finished-and-locked and the main turn states trigger a refresh.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }

    private void IGuiGameWindowService_SavingStatusChanged(object sender, System.EventArgs e)
    {
        this.Dirty = true;
    }

    #endregion
}
