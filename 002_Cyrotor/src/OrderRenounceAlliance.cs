/*
 * Expresses renouncing an alliance as a leave-alliance order for a single empire, wrapping the
 * index in a one-element array and passing true as the base constructor's fourth argument.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRenounceAlliance : OrderLeaveAlliance
{
	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderRenounceAlliance";

	public override StaticString Path => AuthenticationPath;

	public OrderRenounceAlliance(bool destroyAllianceIfEmpty, bool handleRelationStateChanges, StaticString newRelationStateName, int empireIndex)
		: base(destroyAllianceIfEmpty, handleRelationStateChanges, newRelationStateName, true, new int[] { empireIndex })
	{
	}

	public override string ToString()
	{
		return $"{base.ToString()}";
	}
}
