namespace Cyrotor.Unity.Messaging
{
	/// <summary>
	/// A network message, known by its identifier.
	/// </summary>
	public interface IMessage
	{
		short ID { get; }
	}
}
