/*
 * Empire event carrying the name of an executed action, with no further data.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventTutorial_SimpleActionExecuted : EmpireEvent
{
	public EventTutorial_SimpleActionExecuted(Empire empire, StaticString actionName) : base(empire)
	{
		ActionName = actionName;
	}

	public StaticString ActionName { get; private set; }
}
