/// <summary>
/// Kinds of ground battle troops: infantry, tank and plane.
/// </summary>
public enum GroundBattleTroopType
{
	Infantry,
	Tank,
	Plane
}
