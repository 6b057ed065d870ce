/// <summary>
/// Reasons a game session can end; values run 0 to 11 in declaration order, and _Debug is pinned to
/// 255.
/// </summary>
public enum GameDisconnectionReason
{
	Default,
	ClientLeft,
	HostLeft,
	SteamFailure,
	P2PFailure,
	SteamServerFailure,
	AuthFailure,
	TimedOut,
	Desync,
	GameHasEnded,
	ClientLoadSave,
	ClientJoinGame,
	_Debug = 255
}
