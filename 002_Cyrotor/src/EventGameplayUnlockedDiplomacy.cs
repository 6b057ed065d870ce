/*
 * Gameplay unlock event with no extra data; only its type differs.
 */
#region

using Cyrotor.Unity.Game;

#endregion

public class EventGameplayUnlockedDiplomacy : EventGameplayUnlocked
{
    #region Constructors and Destructors

    public EventGameplayUnlockedDiplomacy(Empire empire)
        : base(empire)
    {
    }

    #endregion
}
