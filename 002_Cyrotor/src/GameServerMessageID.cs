/// <summary>
/// Message IDs the game server sends, grouped by hundreds: 10xx connection and auth, 11xx orders,
/// state, player updates, timers and AI mode, 12xx chat, 13xx download, 19xx dump request and ping.
/// </summary>
public enum GameServerMessageID
{
	InitiateConnectionResponse = 1001,
	LeaveGame = 1002,
	AuthTicketResponse = 1010,
	PostOrder = 1101,
	PostOrderResponse = 1102,
	PostStateChange = 1103,
	PlayerUpdate = 1104,
	UpdateEndTurnTimer = 1105,
	UpdateGlobalTimer = 1106,
	AIExecutionMode = 1110,
	Chat = 1201,
	DownloadGameResponse = 1301,
	DownloadGameFailure = 1302,
	DownloadDumpRequest = 1901,
	Ping = 1990
}
