public enum GameClientConnectionState
{
	ConnectingToServer,
	ConnectedToServer,
	ConnectionToServerHasFailed,
	ConnectionToServerHasTimedOut,
	AuthenticatingToServer,
	AuthenticatedToServer,
	AuthenticationHasFailed,
	DisconnectedFromServer,
}
