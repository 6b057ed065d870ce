/*
 * Empire event with no extra data; only its type and its empire distinguish it.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventFactionSwitched : EmpireEvent
{
    #region Constructors and Destructors

	public EventFactionSwitched(Empire empire)
        : base(empire)
    {
    }

    #endregion
}
