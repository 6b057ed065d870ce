/*
 * Client chat contract: a read-only view of messages, posting with a bool result, removal of
 * messages, and events for posted and received messages.
 */
using System;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;
public interface IChatClientService : IService
{
	event EventHandler<ChatMessagePostedEventArgs> OnChatMessagePosted;

	event EventHandler<ChatMessageReceivedEventArgs> OnChatMessageReceived;

	ReadOnlyCollection<ChatMessage> ReadOnlyMessages { get; }

	bool PostMessage(ChatMessage message);

	/// <summary>
	/// Removal has two overloads: one with no argument and no result, and one taking a predicate
	/// and returning an int.
	/// </summary>
	void RemoveMessages();

	int RemoveMessages(Predicate<ChatMessage> predicate);
}
