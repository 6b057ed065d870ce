/*
 * Answers the exact command "/time" by posting the local clock time as a local system message,
 * then drops the command. Any other slash text returns Done and plain text returns Irrelevant, and
 * both let the later hooks run.
 */
using System;
using Cyrotor.Unity.Framework;

public class ChatCommandsHook : IChatMessageHook
{
	private readonly IChatClientService chatController;

	public ChatCommandsHook(IChatControllerService chatController)
	{
		this.chatController = chatController;
	}

	public ChatMessageHookResult PrePostMessageHook(ChatMessage message)
	{
		if (!message.Text.StartsWith("/"))
		{
			return ChatMessageHookResult.Irrelevant;
		}
		// The comparison is an exact ordinal one, so "/time now" is not caught here.
		if (string.CompareOrdinal(message.Text, "/time") == 0)
		{
			this.chatController.PostMessage(new ChatMessage(DateTime.Now.ToString(), ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal));
			return ChatMessageHookResult.DropMessage;
		}
		return ChatMessageHookResult.Done;
	}

	public ChatMessageHookResult PreReceiveMessageHook(ChatMessage message)
	{
		return ChatMessageHookResult.Irrelevant;
	}
}
