/*
 * Fleet event that also records why the fleet's sleep ended. It does so as a
 * SleepFleetAction.InterruptionCause value fixed at construction.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public class EventFleetFinishedSleep : EventOnFleet
{
    #region Constructors and Destructors

    public EventFleetFinishedSleep(Empire empire, Fleet fleet, SleepFleetAction.InterruptionCause interruptionCause)
        : base(empire, fleet)
    {
        this.InterruptionCause = interruptionCause;
    }

    #endregion

    #region Public Properties

    public SleepFleetAction.InterruptionCause InterruptionCause { get; private set; }

    #endregion
}
