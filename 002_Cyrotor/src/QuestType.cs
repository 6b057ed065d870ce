/// <summary>
/// Quest types; unlike QuestGlobalityType, Competitive is 1 and Cooperative is 2, and Coopetitive
/// is added.
/// </summary>
public enum QuestType : int
{
	Solo,
	Competitive,
	Cooperative,
	Coopetitive
}
