/// <summary>
/// Empty abstract base for election collateral effects; it declares no members.
/// </summary>
public abstract class ElectionCollateralEffect
{
}
