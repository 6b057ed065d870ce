/// <summary>
/// Whether quest progression ascends or descends; Ascending is zero, the default.
/// </summary>
public enum QuestProgressionType : int
{
	Ascending,
	Descending
}
