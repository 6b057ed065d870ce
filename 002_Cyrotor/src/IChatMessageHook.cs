/// <summary>
/// Hook consulted before a chat message is posted or received; each call returns a
/// ChatMessageHookResult.
/// </summary>
public interface IChatMessageHook
{
	ChatMessageHookResult PrePostMessageHook(ChatMessage message);

	ChatMessageHookResult PreReceiveMessageHook(ChatMessage message);
}
