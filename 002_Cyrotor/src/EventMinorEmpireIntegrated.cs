/*
 * Empire event that names the minor empire the owner integrated.
 */
using Cyrotor.Unity.Event;

public class EventMinorEmpireIntegrated : EmpireEvent
{
	public EventMinorEmpireIntegrated(Empire owner, MinorEmpire integrated) : base(owner)
	{
		this.IntegratedMinorEmpire = integrated;
	}

	public MinorEmpire IntegratedMinorEmpire { get; private set; }
}
