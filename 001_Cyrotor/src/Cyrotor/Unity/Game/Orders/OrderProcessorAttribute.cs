using System;

namespace Cyrotor.Unity.Game.Orders
{
	/// <summary>
	/// Several of these may sit on one agency class (Empire reads them from it) or method, each
	/// tying one order type to its handlers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
	public class OrderProcessorAttribute : Attribute
	{
		public OrderProcessorAttribute(Type orderType)
		{
			OrderType = orderType;
			// The order name falls back to the short type name, without namespace; a null type
			// throws here.
			OrderName = OrderType.Name;
		}

		public OrderProcessorAttribute(Type orderType, string orderName)
		{
			OrderType = orderType;
			OrderName = orderName;
		}
		
		public Type OrderType { get; private set; }
		public string OrderName { get; private set; }
	}
}
