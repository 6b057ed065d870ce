/*
 * Changes a star system's owner through influence, reusing the owner swap base with fixed flags
 * and adding nothing to the serialized data.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCaptureStarSystemWithInfluence : OrderSwapColonizedStarSystemOwner
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderCaptureStarSystemWithInfluence";

	public override StaticString Path
	{
		get
		{
			return OrderCaptureStarSystemWithInfluence.AuthenticationPath;
		}
	}

	/// <summary>
	/// The new owner is also passed as the displayed owner, and all four base flags are false,
	/// unlike the ground battle order, which sets the first one.
	/// </summary>
	public OrderCaptureStarSystemWithInfluence(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire newOwner) : base(empireIndex, colonizedStarSystem, newOwner, newOwner, false, false, false, false)
	{
	}
}
