/// <summary>
/// A victory condition event that passes the condition's definition to its base and also keeps the
/// alliance and the full condition object.
/// </summary>
public class EventAllianceVictoryImminent : EventOnVictoryCondition
{
	public EventAllianceVictoryImminent(Alliance alliance, VictoryCondition victoryCondition) : base(victoryCondition.Definition)
	{
		this.Alliance = alliance;
		this.VictoryCondition = victoryCondition;
	}

	public Alliance Alliance { get; private set; }

	public VictoryCondition VictoryCondition { get; private set; }
}
