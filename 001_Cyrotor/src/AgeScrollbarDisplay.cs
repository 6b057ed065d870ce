/// <summary>
/// Three scrollbar display settings, OFF, ON and AS_NEEDED, numbered 0 to 2.
/// </summary>
public enum AgeScrollbarDisplay
{
	OFF,
	ON,
	AS_NEEDED,
}
