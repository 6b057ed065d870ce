/*
 * Empire event holding the selected fleets array as passed, not copied.
 */
using Cyrotor.Unity.Event;

public class EventTutorial_FleetsSelected : EmpireEvent
{
	public EventTutorial_FleetsSelected(Empire empire, Fleet[] fleets) : base(empire)
	{
		Fleets = fleets;
	}

	public Fleet[] Fleets { get; private set; }
}
