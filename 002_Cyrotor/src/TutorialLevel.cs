/// <summary>
/// Tutorial levels; None is 0, and the values rise from Expert at 1 to Beginner at 3.
/// </summary>
public enum TutorialLevel : int
{
	None,
	Expert,
	Advanced,
	Beginner
}
