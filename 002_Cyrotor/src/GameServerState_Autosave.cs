/*
 * Server state that starts an autosave and then moves to the transition state. Begin starts a
 * one-step coroutine, and Run ticks it and posts the state change once it has finished. Separate
 * callbacks for success and failure report the outcome to clients and clear the GUI's saving flag.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Game;

public class GameServerState_Autosave : GameServerState<GameServerState_Autosave>
{
    private Coroutine coroutine;

    public GameServerState_Autosave(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
    }

    public override void Run()
    {
        base.Run();
        // RunAsync ends right after requesting the save, so the coroutine finishes on its first
        // tick. The state change is posted whether or not the save callbacks have run yet.
        this.coroutine.Run();
        if (this.coroutine.IsFinished)
        {
            this.GameServer.PostStateChange(typeof(GameServerState_Transition), new object[0]);
        }
    }

    private IEnumerator RunAsync()
    {
        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
        if (gameSerializationService != null)
        {
            // If the service is missing, no save is attempted and neither callback runs to clear
            // IsSaving.
            gameSerializationService.AutoSaveGame(new Action<string>(this.OnAutoSaveCompletion), new Action<Exception>(this.OnAutoSaveException));
        }
        yield break;
    }

    private void OnAutoSaveCompletion(string filePath)
    {
        if (this.GameServer == null || this.GameServer.Session == null)
        {
            return;
        }
        // In any session that is not single-player, every client gets the new autosave file tagged
        // as LastAutoSave.
        if (this.GameServer.Session.SessionMode != SessionMode.Single)
        {
            Message message = new GameServerDownloadGameResponseMessage(filePath, GameClientDownloadGameMessage.SaveType.LastAutoSave, string.Empty);
            this.GameServer.SendMessageToClients(ref message);
        }
        Gui.GuiGameWindowService.IsSaving = false;
    }

    private void OnAutoSaveException(Exception e)
    {
        Game.LogError("An exception was raised when saving a game.", new object[0]);
        Game.LogException(e);
        Gui.GuiService.ShowErrorMessageWithG2GButton(Gui.Localize("%WarningSaveTestFailedDescription") + "\n\n\n" + e.Message, true);
        // In sessions that are not single-player, clients get a failure message in place of a
        // file.
        if (this.GameServer.Session.SessionMode != SessionMode.Single)
        {
            Message message = new GameServerDownloadGameFailureMessage();
            this.GameServer.SendMessageToClients(ref message);
        }
        Gui.GuiGameWindowService.IsSaving = false;
    }
}
