/// <summary>
/// Where an extra cost applies: one ship (0) or all ships (1).
/// </summary>
public enum ExtraCostLocation
{
	OneShip, 
	AllShips = 1
}
