using Cyrotor.Serialization;

/// <summary>
/// How often a quest (or a quest category or subcategory) was started, in the whole game and per
/// empire, and the turns it last started and last completed (-1 before it ever did). Saved with
/// the quest manager.
/// </summary>
public class QuestOccurrence : ISerializable
{
	/// <summary>
	/// Room for every empire index of a game, major, minor and pirate.
	/// </summary>
	public const int MaximumEmpireCount = 32;

	public QuestOccurrence()
	{
		this.LastStartedOnTurn = -1;
		this.LastCompletedOnTurn = -1;
		this.NumberOfOccurrencesThisGame = 0;
		this.NumberOfOccurrencesForThisEmpireSoFar = new int[QuestOccurrence.MaximumEmpireCount];
	}

	public int LastStartedOnTurn { get; set; }

	public int LastCompletedOnTurn { get; set; }

	public int NumberOfOccurrencesThisGame { get; set; }

	public int[] NumberOfOccurrencesForThisEmpireSoFar { get; set; }

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.LastStartedOnTurn = serializer.SerializeAttribute<int>("LastStartedOnTurn", this.LastStartedOnTurn);
		this.LastCompletedOnTurn = serializer.SerializeAttribute<int>("LastCompletedOnTurn", this.LastCompletedOnTurn);
		this.NumberOfOccurrencesThisGame = serializer.SerializeAttribute<int>("NumberOfOccurrencesThisGame", this.NumberOfOccurrencesThisGame);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.NumberOfOccurrencesForThisEmpireSoFar = serializer.SerializeElement<int>("NumberOfOccurrencesForThisEmpireSoFar", this.NumberOfOccurrencesForThisEmpireSoFar);
	}
}
