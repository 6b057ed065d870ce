/// <summary>
/// Alignments of a diplomatic term, where Good is the zero value.
/// </summary>
public enum DiplomaticTermAlignment
{
	Good, 
	Neutral, 
	Bad
}
