/*
 * Fleet event with no extra data beyond the empire and fleet given to the base.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventFleetFinishedAutoExplore : EventOnFleet
{
    #region Constructors and Destructors

    public EventFleetFinishedAutoExplore(Empire empire, Fleet fleet)
        : base(empire, fleet)
    {
    }

    #endregion
}
