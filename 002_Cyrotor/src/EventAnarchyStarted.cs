/// <summary>
/// A government-start event whose text gives the remaining anarchy turns and the name of the next
/// government definition.
/// </summary>
public class EventAnarchyStarted : EventGovernmentStarted
{
	public EventAnarchyStarted(Empire empire, ActiveGovernment newGovernment) : base(empire, newGovernment)
	{
	}

	public override string ToString()
	{
		return string.Format("[TBD] Your empire will suffer from an anarchy phase of {0} [turn].\nNext government will be {1}.", this.ActiveGovernment.RemainingTurns, this.ActiveGovernment.NextGovernmentDefinition.Name);
	}
}
