/// <summary>
/// Step states without ChoiceValidated, so from ExecutingObjectives on each value is one below its
/// QuestStepState counterpart.
/// </summary>
public enum QuestStepExecutableState : int
{
	NotStarted,
	WaitingForChoice,
	ExecutingObjectives,
	Finished
}
