/*
 * Base class for client messages that passes its GameClientMessageID to the Message constructor as
 * a short.
 */
using Cyrotor.Unity.Messaging;

public abstract class GameClientMessage : Message
{
	protected GameClientMessage(GameClientMessageID id)
		: base((short)id)
	{ }
}
