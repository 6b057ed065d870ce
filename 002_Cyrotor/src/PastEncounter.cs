/*
 * Records how many encounters took place in a given turn.
 */
using Cyrotor.Serialization;

public class PastEncounter : ISerializable
{
	public int Turn { get; private set; }

	public int EncountersCount { get; set; }

	public PastEncounter(int turn)
	{
		this.Turn = turn;
		this.EncountersCount = 1;
	}

	public PastEncounter()
	{
	}

	/// <summary>
	/// Copies the turn and adds one to the count, so a source with 2 encounters yields 3.
	/// </summary>
	public PastEncounter(PastEncounter source)
	{
		this.Turn = source.Turn;
		this.EncountersCount = source.EncountersCount + 1;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Turn = serializer.SerializeAttribute<int>("Turn", this.Turn);
		// Stored under the name "EncounterCount", not the property name.
		this.EncountersCount = serializer.SerializeAttribute<int>("EncounterCount", this.EncountersCount);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
