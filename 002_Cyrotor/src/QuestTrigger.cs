/// <summary>
/// Empty base class for quest triggers such as QuestStepTrigger.
/// </summary>
public class QuestTrigger
{
}
