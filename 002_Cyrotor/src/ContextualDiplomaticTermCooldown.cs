using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// Turns left before a contextual term may again be opened by one empire toward another about the
/// same context. The contextual diplomacy manager counts it down at each end of turn.
/// </summary>
public class ContextualDiplomaticTermCooldown : ISerializable
{
	public ContextualDiplomaticTermCooldown(StaticString termName, int firstEmpireIndex, int secondEmpireIndex, GameEntityGUID contextGUID, int remainingTurns)
	{
		this.TermName = termName;
		this.FirstEmpireIndex = firstEmpireIndex;
		this.SecondEmpireIndex = secondEmpireIndex;
		this.ContextGUID = contextGUID;
		this.RemainingTurns = remainingTurns;
	}

	private ContextualDiplomaticTermCooldown()
	{
	}

	public StaticString TermName { get; private set; }

	public int FirstEmpireIndex { get; private set; }

	public int SecondEmpireIndex { get; private set; }

	public GameEntityGUID ContextGUID { get; private set; }

	public int RemainingTurns { get; set; }

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.TermName = serializer.SerializeAttribute<StaticString>("TermName", this.TermName);
		this.FirstEmpireIndex = serializer.SerializeAttribute<int>("FirstEmpireIndex", this.FirstEmpireIndex);
		this.SecondEmpireIndex = serializer.SerializeAttribute<int>("SecondEmpireIndex", this.SecondEmpireIndex);
		this.ContextGUID = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", this.ContextGUID);
		this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
