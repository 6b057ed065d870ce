/*
 * Tells an empire about a minor empire and whether it is now under influence or has left it.
 */
using Cyrotor.Unity.Event;

public class EventMinorEmpireUnderInfluence : EmpireEvent
{
	public EventMinorEmpireUnderInfluence(Empire empire, MinorEmpire minorEmpire, bool isUnderInfluence) : base(empire)
	{
		this.MinorEmpire = minorEmpire;
        this.IsUnderInfluence = isUnderInfluence;
	}

	public MinorEmpire MinorEmpire { get; private set; }

    public bool IsUnderInfluence { get; private set; }
}
