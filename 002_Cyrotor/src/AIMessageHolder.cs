/*
 * Pairs a received AI message with the module proxy that sent it.
 */
using Cyrotor.AI.Common.IO;

public struct AIMessageHolder<T> where T : Message
{
	public ModuleProxy Sender;
	public T Message;

	public AIMessageHolder(ModuleProxy sender, T message)
	{
		this.Sender = sender;
		this.Message = message;
	}
}
