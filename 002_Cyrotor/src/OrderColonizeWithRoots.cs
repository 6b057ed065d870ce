using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Colonizes a planet through the empire's roots; it carries what OrderColonize carries.
/// </summary>
public class OrderColonizeWithRoots : OrderColonize
{
	public static new StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderColonizeWithRoots";

	public OrderColonizeWithRoots(int empireIndex, GameEntityGUID planetGUID) : base(empireIndex, planetGUID)
	{
	}

	public override StaticString Path
	{
		get { return OrderColonizeWithRoots.AuthenticationPath; }
	}
}
