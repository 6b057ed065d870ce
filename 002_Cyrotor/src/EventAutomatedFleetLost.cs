/// <summary>
/// A fleet event that passes the owning empire, the attacking empire and the fleet unchanged to its
/// base.
/// </summary>
public class EventAutomatedFleetLost : EventOnFleet
{
	public EventAutomatedFleetLost(Empire empire, Empire attackerEmpire, Fleet fleet) : base(empire, attackerEmpire, fleet)
	{
	}
}
