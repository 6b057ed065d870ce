/// <summary>
/// Which empires a quest initiator filter selects; AllEmpires is zero, the default.
/// </summary>
public enum QuestInitiatorFilter : int
{
	AllEmpires,
	Participants,
	Empire,
	OtherEmpires,
	Team
}
