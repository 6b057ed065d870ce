namespace Cyrotor.Unity.Messaging
{
	/// <summary>
	/// A network message as the message box hands it on: its identifier tells its class.
	/// </summary>
	public interface IMessage
	{
		short ID { get; }
	}
}
