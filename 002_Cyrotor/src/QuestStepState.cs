/// <summary>
/// Step states; ChoiceValidated at 2 moves ExecutingObjectives to 3 and Finished to 4, so raw casts
/// between the two step enums do not match.
/// </summary>
public enum QuestStepState : int
{
	NotStarted,
	WaitingForChoice,
	ChoiceValidated,
	ExecutingObjectives,
	Finished
}
