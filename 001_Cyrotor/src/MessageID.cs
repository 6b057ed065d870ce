/// <summary>
/// Message ids: 100 and 101 for chunks, 400 to 402 for time sync and lobby slots.
/// </summary>
public enum MessageID
{
	ChunkHeader = 100,
	ChunkData,
	TimeSynchronizationRequest = 400,
	TimeSynchronizationResponse,
	LobbySlotReplication
}
