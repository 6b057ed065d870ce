/*
 * Creates a team by reusing OrderCreateAlliance for all of its data, and differs only in the
 * authentication path it reports.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class OrderCreateTeam : OrderCreateAlliance
{
	public OrderCreateTeam(params int[] empireIndices) : base(empireIndices)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateTeam.AuthenticationPath;
		}
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderCreateTeam");
}
