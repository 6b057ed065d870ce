/*
 * On entering, a non-single-player client builds a diagnostic value for the turn using the
 * configured dump method and sends it to the server with the turn and method. Every session then
 * moves straight to GameClientState_Turn_Dump_Finished.
 */
using System;
using Cyrotor;

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

public class GameClientState_Turn_Dump : GameClientState
{
	public GameClientState_Turn_Dump(GameClient gameClient)
		: base(gameClient)
	{
	}

	#region GameClientState Members

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.Dump();

		this.GameClient.PostStateChange(typeof(GameClientState_Turn_Dump_Finished));
	}

	#endregion

	private void Dump()
	{
		if (this.GameClient.Session.SessionMode != SessionMode.Single)
		{
			IGameDiagnosticsService gameDiagnosticService = Services.GetService<IGameDiagnosticsService>();
			// Both null and empty results are treated as having nothing to send, so the None
			// method never produces a message.
			string checksum = string.Empty;
			switch (GameManager.DumpingMethod)
			{
				case DumpingMethod.None:
					checksum = null;
					break;

				case DumpingMethod.Checksum:
					checksum = gameDiagnosticService.ComputeChecksum();
					break;

				case DumpingMethod.Binary:
					// The Binary method uses the string returned by the dump, tagged "TurnEnded",
					// as the value sent to the server.
					checksum = gameDiagnosticService.Dump("TurnEnded");
					break;

				default:
					// Any dump method not listed above throws.
					throw new InvalidOperationException();
			}

			if (string.IsNullOrEmpty(checksum) == false)
			{
				Message message = new GameClientDiagnosticsInfoMessage(this.GameClient.Game.Turn, GameManager.DumpingMethod, checksum);
				this.GameClient.SendMessageToServer(ref message);
			}
		}
	}
}
