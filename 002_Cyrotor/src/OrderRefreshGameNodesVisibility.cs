/*
 * Declares an order that carries only its base fields and is routed by its GameServer
 * authentication path.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRefreshGameNodesVisibility : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderRefreshGameNodesVisibility";

	public override StaticString Path => AuthenticationPath;
}
