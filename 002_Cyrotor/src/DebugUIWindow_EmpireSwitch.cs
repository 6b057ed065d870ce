/*
 * A debug window showing one 32×32 button per major empire in the current game, tinted with the
 * empire's colour and labelled with its index. Clicking a button makes that empire the locally
 * controlled one. The game is first read through a weak reference to IGameService and then kept
 * current through its GameChange event, which adopts a newly created game or clears everything on
 * release so the next BuildContext initialises again. BuildContext also records the active
 * player's empire, which is drawn as a plain box instead of a button.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class DebugUIWindow_EmpireSwitch : DebugUIWindow_Draggable
{
    private bool initialized;

    private WeakReference<IGameService> gameService;

    private Game game;

    private Empire activeEmpire;

    public override bool BuildContext()
    {
        if (!this.initialized)
        {
            this.initialized = this.Initialize();
            if (!this.initialized)
            {
                return false;
            }
        }

        if (!base.BuildContext())
        {
            return false;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
        {
            return false;
        }

        // Refreshed only here; a click in RenderWindowBody does not change it, so the highlighted
        // empire follows the switch from the next BuildContext on.
        this.activeEmpire = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
        if (this.activeEmpire == null)
        {
            return false;
        }

        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        this.size = new Vector2(36f, 680f);
        this.SetAlign(0); // 0: the title on the left.
    }

    protected override void RenderWindowBody()
    {
        GUI.skin = DebugUIController.ContentSkin;
        // The colour is saved because each empire's button is tinted with that empire's colour and
        // must be restored afterwards.
        Color color = GUI.color;
        for (int i = 0; i < this.game.Empires.Length; i++)
        {
            Empire empire = this.game.Empires[i];
            // Only MajorEmpire entries get a button, and the cast to MajorEmpire below relies on
            // this filter.
            if (!(empire is MajorEmpire))
            {
                continue;
            }

            GUI.color = empire.Color;
            if (empire == this.activeEmpire)
            {
                GUILayout.Box(empire.Index.ToString(), DebugUIController.ContentSkin.GetStyle("ClearBox"), new GUILayoutOption[]
                {
                    GUILayout.Width(32f),
                    GUILayout.Height(32f)
                });
            }
            else if (GUILayout.Button(empire.Index.ToString(), new GUILayoutOption[]
            {
                GUILayout.Width(32f),
                GUILayout.Height(32f)
            }))
            {
                // Switching works in three steps: the current player empire's player becomes
                // Headless, the chosen one's becomes Graphical, and the active controller is set
                // to the chosen empire's client controller.
                MajorEmpire previousPlayerEmpire = (MajorEmpire)Gui.PlayerEmpire;
                MajorEmpire selectedEmpire = (MajorEmpire)empire;
                previousPlayerEmpire.Player.Type = PlayerType.Headless;
                selectedEmpire.Player.Type = PlayerType.Graphical;
                IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                playerControllerRepositoryService.SetActivePlayerController(empire.PlayerControllers.Client);
            }
        }

        GUI.color = color;
        GUI.skin = null;
    }

    private bool Initialize()
    {
        this.gameService = Services.GetServiceWeakRef<IGameService>();
        // If the service is missing or has been collected, initialized stays false and
        // BuildContext retries on its next call.
        if (this.gameService == null || this.gameService.Target == null || !this.gameService.IsAlive)
        {
            return false;
        }

        // The handler is subscribed before the game is read, so later creation and release events
        // keep the game field up to date.
        this.gameService.Target.GameChange += this.IGameService_GameChange;
        this.game = (this.gameService.Target.Game as Game);
        return this.game != null;
    }

    /// <summary>
    /// On Created, the new game is adopted without subscribing again, because the existing
    /// subscription is still in place. On Releasing or Released, the handler unsubscribes and
    /// everything is cleared, so Initialize runs and subscribes again on the next BuildContext.
    /// When both release events arrive, the second finds gameService already null and skips the
    /// unsubscription. Other actions are ignored.
    /// </summary>
    private void IGameService_GameChange(object sender, GameChangeEventArgs e)
    {
        GameChangeAction action = e.Action;
        if (action == GameChangeAction.Created)
        {
            this.game = (e.Game as Game);
            this.initialized = true;
        }
        else if (action == GameChangeAction.Releasing || action == GameChangeAction.Released)
        {
            if (this.gameService != null && this.gameService.IsAlive)
            {
                WeakReference<IGameService> weakReference = this.gameService;
                weakReference.Target.GameChange -= this.IGameService_GameChange;
            }

            this.gameService = null;
            this.game = null;
            this.initialized = false;
            return;
        }
    }
}
