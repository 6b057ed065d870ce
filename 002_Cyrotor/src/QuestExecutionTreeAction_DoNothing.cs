/// <summary>
/// Quest tree action that adds no members and relies entirely on the base class behaviour.
/// </summary>
public class QuestExecutionTreeAction_DoNothing : QuestExecutionTreeAction
{
}
