/// <summary>
/// Module categories numbered 0 to 5; COUNT equals 6, the number of categories before it.
/// </summary>
public enum ModuleCategory : int
{
	Weapon,
	Defense,
	Support,
	Bridge,
	Destruction,
	Squadron,
	COUNT
}
