/*
 * Ends a sleep-fleet entity action and records why it was interrupted, writing the cause after the
 * base action id.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderTerminateSleepFleetAction : OrderTerminateEntityAction
{
	public static new StaticString AuthenticationPath = "DepartmentOfLabour/OrderTerminateSleepFleetAction";

	[Flow(Control.Client)]
	public SleepFleetAction.InterruptionCause InterruptionCause { get; private set; }

	public override StaticString Path => AuthenticationPath;

	public OrderTerminateSleepFleetAction(int empireIndex, ulong entityActionId, SleepFleetAction.InterruptionCause interruptionCause)
		: base(empireIndex, entityActionId)
	{
		InterruptionCause = interruptionCause;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The enum is sent as a 32-bit int. Unpack casts whatever int it reads back to the enum
		// and does not check that the value is defined.
		writer.Write((int)InterruptionCause);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		InterruptionCause = (SleepFleetAction.InterruptionCause)reader.ReadInt32();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, InterruptionCause: {InterruptionCause}";
	}
}
