/*
 * Empire event recording a change of diplomatic state toward another empire. It holds the new and
 * previous state names, the initiating empire and whether the interface should be notified. The
 * initiator is the constructor's last argument, after the GUI flag.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventDiplomaticRelationChange : EmpireEvent
{
	public Empire OtherEmpire { get; private set; }

	public Empire InitiatorEmpire { get; private set; }

	public StaticString NewStateName { get; private set; }

	public StaticString PreviousStateName { get; private set; }

	public bool NotifyGUI { get; private set; }

	public EventDiplomaticRelationChange(Empire empire, Empire otherEmpire, StaticString newStateName, StaticString previousStateName, bool notifyGUI, Empire initiator)
		: base(empire)
	{
		OtherEmpire = otherEmpire;
		NewStateName = newStateName;
		PreviousStateName = previousStateName;
		NotifyGUI = notifyGUI;
		InitiatorEmpire = initiator;
	}
}
