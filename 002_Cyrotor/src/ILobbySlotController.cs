/// <summary>
/// Extends the lobby slot provider with a slot-count refresh and slot replication.
/// </summary>
public interface ILobbySlotController : ILobbySlotProvider
{
	void RefreshLobbySlotCount(int count);

	void ReplicateLobbySlot(LobbySlot slot);
}
