using System.Collections.Generic;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The session that the lobby creates and opens through the session service, and the lobby data
	// it holds.
	public class SessionTests
	{
		[Fact]
		public void ASingleSessionIsHostedHereAndHoldsItsLobbyDataAndASteamLobbyNeedsSteam()
		{
			SessionManager manager = new GameObject("SessionManager").AddComponent<SessionManager>();
			List<SessionChangeAction> actions = new List<SessionChangeAction>();
			manager.SessionChange += (sender, e) => actions.Add(e.Action);

			manager.CreateSession();
			var session = manager.Session;
			int lobbyDataChanges = 0;
			session.LobbyDataChange += (sender, e) => lobbyDataChanges++;
			session.Open(SessionMode.Single, 16);

			Assert.True(session.IsHosting);
			Assert.Equal(SessionMode.Single, session.GetLobbyData<SessionMode>(LobbyData.SessionMode));
			session.SetLobbyData(LobbyData.Launching, true);
			session.SetLobbyData(LobbyData.Launching, true);
			Assert.True(session.GetLobbyData<bool>(LobbyData.Launching));
			Assert.Equal(2, lobbyDataChanges);

			manager.ReleaseSession();
			Assert.Null(manager.Session);
			Assert.Equal(new[] { SessionChangeAction.Created, SessionChangeAction.Opened, SessionChangeAction.Releasing, SessionChangeAction.Closed, SessionChangeAction.Released }, actions);

			// A public session lives in a Steam lobby, which cannot be had while Steam is not running.
			manager.CreateSession();
			manager.Session.Open(SessionMode.Public, 16);
			Assert.False(manager.Session.IsOpened);
			Assert.False(manager.Session.IsHosting);
			manager.ReleaseSession();
		}
	}
}
