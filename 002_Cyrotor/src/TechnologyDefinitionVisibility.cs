/// <summary>
/// Byte-backed; Hidden is zero and is therefore the default.
/// </summary>
public enum TechnologyDefinitionVisibility : byte
{
	Hidden,
	Visible,
	VisibleWhenUnlocked,
	// Shown in no technology page.
	Pageless
}
