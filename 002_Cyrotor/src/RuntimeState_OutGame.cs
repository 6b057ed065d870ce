using System;
using System.Linq;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;

/// <summary>
/// Out of any game: shows the out-game view with the screen given (the main menu by default), or
/// goes on to the lobby when a lobby to join is given or an invitation comes.
/// </summary>
public class RuntimeState_OutGame : RuntimeState
{
	public RuntimeState_OutGame()
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		parameters = parameters ?? new object[0];
		SteamID steamIDLobbyToJoin = parameters.OfType<SteamID>().FirstOrDefault();
		if (steamIDLobbyToJoin == null && parameters.OfType<ulong>().Any())
		{
			steamIDLobbyToJoin = new SteamID(parameters.OfType<ulong>().First());
		}

		if (steamIDLobbyToJoin != null)
		{
			this.JoinLobby(steamIDLobbyToJoin);
			return;
		}

		Type screenType = parameters.OfType<Type>().FirstOrDefault() ?? typeof(MainMenuScreen);
		IViewService viewService = Services.GetService<IViewService>();
		viewService.PostViewChange(typeof(OutGameView), new object[] { screenType });
	}

	protected override void OnGameLobbyJoinRequested(object sender, SteamGameLobbyJoinRequestedEventArgs e)
	{
		base.OnGameLobbyJoinRequested(sender, e);
		this.JoinLobby(new SteamID(e.Message.m_steamIDLobby));
	}

	private void JoinLobby(SteamID steamIDLobby)
	{
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), steamIDLobby);
	}
}
