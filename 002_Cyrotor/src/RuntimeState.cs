/*
 * A base runtime state that resolves the Steam and Steam matchmaking services once, when it is
 * constructed. While the state is active, between Begin and End, it listens for Steam game-lobby
 * join requests and sends them to an overridable hook. Subclasses change the response by
 * overriding OnGameLobbyJoinRequested.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class RuntimeState : FiniteState
{
	/// <summary>
	/// A missing service only logs a warning. The state still runs, but it cannot react to join
	/// requests.
	/// </summary>
	public RuntimeState()
	{
		SteamService = Services.GetService<Cyrotor.Unity.Steam.ISteamService>();
		if (SteamService == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Default | Diagnostics.Flags.Steam, "Can't retrieve the steam service.");
		}

		MatchMakingService = Services.GetService<Cyrotor.Unity.Steam.ISteamMatchMakingService>();
		if (MatchMakingService == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Default | Diagnostics.Flags.Steam, "Can't retrieve the steam matchmaking service.");
		}
	}

	private Cyrotor.Unity.Steam.ISteamMatchMakingService MatchMakingService { get; set; }

	private Cyrotor.Unity.Steam.ISteamService SteamService { get; set; }

	public override void Begin(params object[] parameters)
	{
		Runtime.Log("{0}.Begin()", GetType().Name);
		base.Begin(parameters);

		// Subscribes only after base.Begin. End removes the same handler, so the handler is not
		// attached twice when the state is entered again.
		if (SteamService != null)
		{
			SteamService.SteamGameLobbyJoinRequested += SteamService_SteamGameLobbyJoinRequested;
		}
		else
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Default | Diagnostics.Flags.Steam, "Steam service is not started");
		}
	}

	public override void End(bool abort)
	{
		Runtime.Log("{0}.End()", GetType().Name);
		base.End(abort);

		if (SteamService != null)
		{
			SteamService.SteamGameLobbyJoinRequested -= SteamService_SteamGameLobbyJoinRequested;
		}
		else
		{
			Diagnostics.LogWarning("Steam service is not started");
		}
	}

	/// <summary>
	/// The default only logs the lobby and friend Steam IDs. Derived states override this to act on
	/// the request.
	/// </summary>
	protected virtual void OnGameLobbyJoinRequested(object sender, Cyrotor.Unity.Steam.SteamGameLobbyJoinRequestedEventArgs e)
	{
		Runtime.Log(string.Format("[Steam] OnGameLobbyJoinRequested lobby={0} user={1}.", e.Message.m_steamIDLobby, e.Message.m_steamIDFriend));
		return;
	}

	/// <summary>
	/// A private forwarder keeps one fixed delegate to subscribe and unsubscribe, while the actual
	/// behavior stays virtual.
	/// </summary>
	private void SteamService_SteamGameLobbyJoinRequested(object sender, Cyrotor.Unity.Steam.SteamGameLobbyJoinRequestedEventArgs e)
	{
		OnGameLobbyJoinRequested(sender, e);
	}
}
