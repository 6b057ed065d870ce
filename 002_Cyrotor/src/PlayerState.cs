/// <summary>
/// Player states, including ready and playing variants while in an encounter.
/// </summary>
public enum PlayerState : int
{
	Unset,
	Ready,
	Playing,
	PlayingButInEncounter,
	ReadyButInEncounter
}
