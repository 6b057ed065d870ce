/*
 * Chat controller built on the client chat service; it adds the user's Steam ID, a lobby slot
 * provider and registration of message hooks.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
public interface IChatControllerService : IChatClientService, IService
{
	SteamID SteamIDUser { get; }

	ILobbySlotProvider LobbySlotProvider { get; }

	void RegisterHook(IChatMessageHook hook);

	void UnregisterHook(IChatMessageHook hook);
}
