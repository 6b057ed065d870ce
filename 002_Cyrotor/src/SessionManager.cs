/*
 * Sets Session as the session class to create and, on application quit, disconnects that session's
 * game client as ClientLeft when both exist.
 */
using Cyrotor.Unity.Session;

public class SessionManager : Cyrotor.Unity.Session.SessionManager
{
	public SessionManager()
	{
		base.SessionClass = typeof(Session);
	}

	public void OnApplicationQuit()
	{
		Session session = base.Session as Session;
		if (session == null)
		{
			return;
		}
		GameClient gameClient = session.GameClient as GameClient;
		if (gameClient == null)
		{
			return;
		}
		gameClient.Disconnect(GameDisconnectionReason.ClientLeft);
	}
}
