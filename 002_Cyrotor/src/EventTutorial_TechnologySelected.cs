/*
 * Empire event carrying the name of a selected technology, not its definition object.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventTutorial_TechnologySelected : EmpireEvent
{
	public EventTutorial_TechnologySelected(Empire empire, StaticString technologyName) : base(empire)
	{
		TechnologyName = technologyName;
	}

	public StaticString TechnologyName { get; private set; }
}
