/*
 * Gameplay unlock event with no extra data; only its type differs.
 */
#region

using Cyrotor.Unity.Game;

#endregion

public class EventGameplayUnlockedMilitary : EventGameplayUnlocked
{
    #region Constructors and Destructors

    public EventGameplayUnlockedMilitary(Empire empire)
        : base(empire)
    {
    }

    #endregion
}
