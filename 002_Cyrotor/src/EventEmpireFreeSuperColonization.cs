/*
 * Empire event with no data of its own; its type and the base empire are all it carries.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventEmpireFreeSuperColonization : EmpireEvent
{
    #region Constructors and Destructors

	public EventEmpireFreeSuperColonization(Empire empire)
        : base(empire)
    {
    }

    #endregion
}
