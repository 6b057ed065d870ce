/// <summary>
/// Fills in any option group that an outgoing message lacks, and logs each default: no recipient
/// flag becomes RecipientGlobal, no type becomes TypeUser, no scope becomes ScopeNetwork. Each
/// group is checked through its filter mask, so a group that already has a flag is left as it is.
/// Received messages pass through untouched.
/// </summary>
public class ChatDefaultOptionHook : IChatMessageHook
{
	public ChatDefaultOptionHook()
	{
	}
	public ChatMessageHookResult PrePostMessageHook(ChatMessage message)
	{
		if ((message.Option & ChatMessageOption.FilterRecipient) == ChatMessageOption.None)
		{
			Network.Log("[Chat] Message has no recipient option. Assuming RecipientGlobal.");
			message.Option |= ChatMessageOption.RecipientGlobal;
		}
		if ((message.Option & ChatMessageOption.FilterType) == ChatMessageOption.None)
		{
			Network.Log("[Chat] Message has no type option. Assuming TypeUser.");
			message.Option |= ChatMessageOption.TypeUser;
		}
		if ((message.Option & ChatMessageOption.FilterScope) == ChatMessageOption.None)
		{
			Network.Log("[Chat] Message has no scope option. Assuming ScopeNetwork.");
			message.Option |= ChatMessageOption.ScopeNetwork;
		}
		return ChatMessageHookResult.Done;
	}

	public ChatMessageHookResult PreReceiveMessageHook(ChatMessage message)
	{
		return ChatMessageHookResult.Irrelevant;
	}
}
