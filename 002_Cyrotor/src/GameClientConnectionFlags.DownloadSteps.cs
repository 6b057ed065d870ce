/*
 * Bit flags tracking a game client's connection progress; None is an alias of Zero, and the four
 * download-game steps take the separate bits 16, 32, 64 and 128.
 */
using System;
[Flags]
public enum GameClientConnectionFlags
{
	Zero = 0,
	None = Zero,
	PendingConnection = 1,
	DownloadGameRequestReceived = 16,
	DownloadGameRequestAcknowledged = 32,
	DownloadGameRequestResponded = 64,
	DownloadGameRequestComplete = 128
}
