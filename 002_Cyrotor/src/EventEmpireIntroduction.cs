/*
 * Empire event with no payload; its type and the base empire carry all the meaning.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventEmpireIntroduction : EmpireEvent
{
    #region Constructors and Destructors

    public EventEmpireIntroduction(Empire empire)
        : base(empire)
    {
    }

    #endregion
}
