/// <summary>
/// The interaction state a control passes to the modifiers of its children.
/// </summary>
public enum AgeInteractionState
{
	Normal,
	Hover,
	On,
	HoverOn,
}
