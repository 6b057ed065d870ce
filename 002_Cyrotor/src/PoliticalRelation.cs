/// <summary>
/// Political relation kinds, with Unset at zero as the default value.
/// </summary>
public enum PoliticalRelation : int
{
	Unset,
	Unrelated,
	Self,
	Opposed,
	Left,
	Right
}
