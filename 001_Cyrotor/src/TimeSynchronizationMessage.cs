/*
 * Defines the two time-sync messages. The request carries the sender's SystemTime. The response
 * echoes that value and adds the responder's network Time. Each Pack appends its doubles after the
 * base header, and Unpack reads them in the same order. The parameterless constructors let
 * TranslateMessage build instances before unpacking.
 */
using Cyrotor.Unity.Messaging;

public class TimeSynchronizationRequestMessage : Message
{

	#region Constructors

	public TimeSynchronizationRequestMessage(double sendTime)
		: base((short)MessageID.TimeSynchronizationRequest)
	{
		this.SendTime = sendTime;
	}

	#endregion

	#region Private Constructors

	/// <summary>
	/// Sets the same ID as the other constructor; Unpack then fills SendTime.
	/// </summary>
	public TimeSynchronizationRequestMessage()
		: base((short)MessageID.TimeSynchronizationRequest)
	{

	}

	#endregion

	#region Methods to override from IMessage

	public double SendTime
	{
		get;
		set;
	}

	protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);

		// The double overload writes 8 bytes in big-endian order.
		writer.Write(this.SendTime);
	}

	protected override void Unpack(Cyrotor.Unity.Messaging.BinaryReader reader)
	{
		base.Unpack(reader);

		this.SendTime = reader.ReadDouble();
	}

	#endregion

}

public class TimeSynchronizationResponseMessage : Message
{

	#region Constructors

	public TimeSynchronizationResponseMessage(double sendTime, double replyTime)
		: base((short)MessageID.TimeSynchronizationResponse)
	{
		this.SendTime = sendTime;
		this.ReplyTime = replyTime;
	}

	#endregion

	#region Private Constructors

	/// <summary>
	/// Sets the same ID as the other constructor; Unpack then fills both times.
	/// </summary>
	public TimeSynchronizationResponseMessage()
		: base((short)MessageID.TimeSynchronizationResponse)
	{

	}

	#endregion

	#region Methods to override from IMessage

	public double ReplyTime
	{
		get;
		set;
	}

	public double SendTime
	{
		get;
		set;
	}

	protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);

		// This order, SendTime then ReplyTime, must match Unpack's reads below.
		writer.Write(this.SendTime);
		writer.Write(this.ReplyTime);
	}

	protected override void Unpack(Cyrotor.Unity.Messaging.BinaryReader reader)
	{
		base.Unpack(reader);

		// Reading in a different order would silently swap the two times, because both are 8-byte
		// doubles.
		this.SendTime = reader.ReadDouble();
		this.ReplyTime = reader.ReadDouble();
	}

	#endregion

}
