/// <summary>
/// Music layer names with explicit values from Outgame at 0 up to Election at 6.
/// </summary>
public enum MusicLayerName : int
{
	Election = 6,
	Battle = 5,
	GroundBattle = 4,
	Jingle = 3,
	Special = 2,
	Ambiance = 1,
	Outgame = 0
}
