/*
 * Gameplay unlock event with no data of its own beyond the empire.
 */
#region

using Cyrotor.Unity.Game;

#endregion

public class EventGameplayUnlockedBuyout : EventGameplayUnlocked
{
    #region Constructors and Destructors

    public EventGameplayUnlockedBuyout(Cyrotor.Unity.Game.Empire empire)
        : base(empire)
    {
    }

    #endregion
}
