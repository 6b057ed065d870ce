/*
 * Event data that carries the message ChatManager has received and stored.
 */
using System;

public class ChatMessageReceivedEventArgs : EventArgs
{
	public ChatMessageReceivedEventArgs(ChatMessage message)
	{
		this.Message = message;
	}
	public ChatMessage Message { get; private set; }
}
