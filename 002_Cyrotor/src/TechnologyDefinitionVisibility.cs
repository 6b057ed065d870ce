/// <summary>
/// Byte-backed; Hidden is zero and is therefore the default.
/// </summary>
public enum TechnologyDefinitionVisibility : byte
{
	Hidden,
	Visible,
	VisibleWhenUnlocked
}
