/// <summary>
/// Whether a quest is triggered in a solo or multi context; Solo is zero.
/// </summary>
public enum QuestTriggeringContextType : int
{
	Solo,
	Multi
}
