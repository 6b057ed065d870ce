/*
 * The startup state. It records and commits the database revision, then posts exactly one
 * transition. A save named on the command line goes to the lobby; otherwise pending multiplayer
 * lobby data goes to the lobby; otherwise the game goes to the out-of-game state.
 */
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;

public class RuntimeState_Bootstrapper : RuntimeState
{
	public RuntimeState_Bootstrapper()
	{
	}

	public int DatabaseRevision { get; private set; }

	/// <summary>
	/// Does not call base.Begin, so this state does not subscribe to lobby join requests.
	/// </summary>
	public override void Begin(params object[] parameters)
	{
		DatabaseRevision = Databases.CurrentRevision;
		Databases.Commit();
	}

	public override void Run()
	{
		base.Run();

		var runtimeService = Services.GetService<IRuntimeService>();

		if (string.IsNullOrEmpty(EndlessSpace2Application.CommandLineArguments.LoadGame) == false)
		{
			var loadGameTitle = EndlessSpace2Application.CommandLineArguments.LoadGame;
			// Strips one pair of surrounding quotes. For example, "My Save" in quotes becomes My
			// Save.
			if(loadGameTitle.StartsWith("\"") && loadGameTitle.EndsWith("\""))
			{
				loadGameTitle = loadGameTitle.Substring(1, loadGameTitle.Length - 2);
			}

			// Cleared before lookup, so the save is attempted once even if no save matches.
			EndlessSpace2Application.CommandLineArguments.LoadGame = null;
			var serializationService = Services.GetService<IGameSerializationService>();
			
			if(serializationService != null)
			{
				// Matches titles case-insensitively, and the first match wins. If nothing matches,
				// the lobby-data check below runs next.
				var saveGameDescriptor = serializationService.GetAllGameSaveDescriptors(false).FirstOrDefault(iterator => string.Compare(iterator.Title, loadGameTitle, true) == 0);

				if(saveGameDescriptor != null)
				{
					runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), saveGameDescriptor);
					return;
				}
			}
		}

		if(Cyrotor.Unity.Framework.Application.Preferences.EnableMultiplayer && RuntimeManager.LobbyData != null)
		{
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), RuntimeManager.LobbyData);
			// Consumed here, so the lobby data is not reused on a later pass.
			RuntimeManager.LobbyData = null;
			return;
		}

		runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
	}
}
