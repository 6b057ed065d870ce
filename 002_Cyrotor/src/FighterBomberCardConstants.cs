/// <summary>
/// The counters of a flotilla's fighter and bomber card, in the order of the card's labels.
/// </summary>
public static class FighterBomberCardConstants
{
	public enum Index
	{
		FighterAvailable,
		FighterLost,
		BomberAvailable,
		BomberLost
	}
}
