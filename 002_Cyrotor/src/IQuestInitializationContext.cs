/// <summary>
/// Quest context that adds lookup of a quest variable by name.
/// </summary>
public interface IQuestInitializationContext : IQuestContext
{
	QuestVariable RetrieveQuestVariableByName(string name);
}
