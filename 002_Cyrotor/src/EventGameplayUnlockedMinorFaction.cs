/*
 * Gameplay unlock event with no extra data; only its type differs.
 */
#region

using Cyrotor.Unity.Game;

#endregion

public class EventGameplayUnlockedMinorFaction : EventGameplayUnlocked
{
    #region Constructors and Destructors

    public EventGameplayUnlockedMinorFaction(Empire empire)
        : base(empire)
    {
    }

    #endregion
}
