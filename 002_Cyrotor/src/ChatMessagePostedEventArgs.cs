/*
 * Event data that carries the message ChatManager has just posted.
 */
using System;

public class ChatMessagePostedEventArgs : EventArgs
{
	public ChatMessagePostedEventArgs(ChatMessage message)
	{
		this.Message = message;
	}
	public ChatMessage Message { get; private set; }
}
