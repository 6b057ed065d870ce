/*
 * Abstract base shared by the gameplay unlock events; it adds nothing beyond EmpireEvent.
 */
#region

using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

#endregion

public abstract class EventGameplayUnlocked : EmpireEvent
{
    #region Constructors and Destructors

    public EventGameplayUnlocked(Cyrotor.Unity.Game.Empire empire)
        : base(empire)
    {
    }

    #endregion
}
