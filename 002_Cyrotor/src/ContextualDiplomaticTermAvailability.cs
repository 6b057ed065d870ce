/*
 * Records that a named contextual term is available between two empires, identified by index, for
 * a given context entity, along with whether it has been seen. All five values are saved as
 * attributes; the parameterless constructor serves deserialization.
 */
using Cyrotor;
using Cyrotor.Serialization;

public class ContextualDiplomaticTermAvailability : ISerializable
{
	public StaticString TermName { get; private set; }

	public int FirstEmpireIndex { get; private set; }

	public int SecondEmpireIndex { get; private set; }

	/// <summary>
	/// Settable after construction, unlike the term name and empire indices.
	/// </summary>
	public GameEntityGUID ContextGUID { get; set; }

	public bool HasBeenSeen { get; set; }

	public ContextualDiplomaticTermAvailability(StaticString termName, int firstEmpireIndex, int secondEmpireIndex, GameEntityGUID contextGUID)
	{
		TermName = termName;
		FirstEmpireIndex = firstEmpireIndex;
		SecondEmpireIndex = secondEmpireIndex;
		ContextGUID = contextGUID;
	}

	public ContextualDiplomaticTermAvailability()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		TermName = serializer.SerializeAttribute("TermName", TermName);
		FirstEmpireIndex = serializer.SerializeAttribute("FirstEmpireIndex", FirstEmpireIndex);
		SecondEmpireIndex = serializer.SerializeAttribute("SecondEmpireIndex", SecondEmpireIndex);
		ContextGUID = serializer.SerializeAttribute("ContextGUID", ContextGUID);
		HasBeenSeen = serializer.SerializeAttribute("HasBeenSeen", HasBeenSeen);
	}

	/// <summary>
	/// Nothing is stored as elements; all of the state is carried by the attributes.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
