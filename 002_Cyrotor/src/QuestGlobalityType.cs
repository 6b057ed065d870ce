/// <summary>
/// Whether a quest is solo, cooperative or competitive, with Solo at zero.
/// </summary>
public enum QuestGlobalityType : int
{
	Solo,
	Cooperative,
	Competitive
}
