/// <summary>
/// Droplist selector modes; Weighted is 0, so it is the same value as Default.
/// </summary>
public enum DroplistSelector
{
	Default, 
	TurnProgression, 
	Weighted = 0
}
