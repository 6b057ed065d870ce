/*
 * Holds the state of one remote peer's connection and converts implicitly to that peer's SteamID,
 * so it can be passed wherever a SteamID is expected.
 */
using Cyrotor.Interop.Steamworks;

public class GameClientConnection
{
	public GameClientConnection()
	{ }

	public GameClientConnectionFlags GameClientConnectionFlags { get; set; }

	public GameClientConnectionState GameClientConnectionState { get; set; }

	public string GameClientState { get; set; }

	public SteamID SteamIDRemote { get; set; }

	public ulong LastAcknowledgedOrderSerial { get; set; }

	/// <summary>
	/// Reads SteamIDRemote without a null check, so converting a null connection throws
	/// NullReferenceException.
	/// </summary>
	public static implicit operator SteamID(GameClientConnection x)
	{
		return x.SteamIDRemote;
	}
}
