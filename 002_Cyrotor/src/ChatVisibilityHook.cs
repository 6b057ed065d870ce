/// <summary>
/// Decides on reception whether the local user sees a message. Global, alliance and party messages
/// pass. A whisper passes only when the local user sent it or is its target. Everything else is
/// dropped before ChatManager stores it. Outgoing messages are not handled here.
/// </summary>
public class ChatVisibilityHook : IChatMessageHook
{
	private readonly IChatControllerService chatController;

	public ChatVisibilityHook(IChatControllerService chatController)
	{
		this.chatController = chatController;
	}

	public ChatMessageHookResult PrePostMessageHook(ChatMessage message)
	{
		return ChatMessageHookResult.Irrelevant;
	}

	public ChatMessageHookResult PreReceiveMessageHook(ChatMessage message)
	{
		if ((message.Option & ChatMessageOption.RecipientGlobal) == ChatMessageOption.RecipientGlobal)
		{
			return ChatMessageHookResult.Done;
		}
		if ((message.Option & ChatMessageOption.RecipientWhisper) == ChatMessageOption.RecipientWhisper && 
			(message.To == this.chatController.SteamIDUser || message.From == this.chatController.SteamIDUser))
		{
			return ChatMessageHookResult.Done;
		}
		if ((message.Option & ChatMessageOption.RecipientAlliance) == ChatMessageOption.RecipientAlliance ||
			(message.Option & ChatMessageOption.RecipientParty) == ChatMessageOption.RecipientParty)
		{
			return ChatMessageHookResult.Done;
		}
		return ChatMessageHookResult.DropMessage;
	}
}
