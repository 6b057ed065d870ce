/// <summary>
/// ConnectedToServer is 0, so an unassigned field of this type reads as connected.
/// </summary>
public enum GameClientConnectionState
{
	ConnectedToServer,
	ConnectingToServer,
	ConnectionToServerHasFailed,
	ConnectionToServerHasTimedOut,
	AuthenticatingToServer,
	AuthenticatedToServer,
	AuthenticationHasFailed,
	DisconnectedFromServer,
	/// <summary>
	/// Declared last, so it takes the value 8 and leaves the values of all earlier members
	/// unchanged.
	/// </summary>
	ConnectingToServerRetry
}
