/// <summary>
/// Message IDs a game client sends, grouped by hundreds: 20xx connection and auth, 21xx orders and
/// state, 22xx chat, 23xx game download, 29xx diagnostics and ping.
/// </summary>
public enum GameClientMessageID
{
	InitiateConnection = 2001,
	LeaveGame = 2002,
	AuthTicket = 2010,
	PostOrder = 2101,
	PostOrderResponse = 2102,
	State = 2103,
	Chat = 2201,
	DownloadGame = 2301,
	GameDiagnosticsInfo = 2901,
	DumpDownloadResponse = 2902,
	DumpDownloadFailure = 2903,
	Ping = 2990
}
