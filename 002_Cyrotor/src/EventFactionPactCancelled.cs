/*
 * Empire event naming the empire that cancelled a faction pact; the receiving empire goes to the
 * base.
 */
using Cyrotor.Unity.Event;


public class EventFactionPactCancelled : EmpireEvent
{
	#region Constructors and Destructor

	public EventFactionPactCancelled(Empire empire, Empire empireWhoCancelled)
		: base(empire)
	{
		this.EmpireWhoCancelled = empireWhoCancelled;
	}
	#endregion

	#region Public Properties

	public Empire EmpireWhoCancelled { get; private set; }
	#endregion
}
