/*
 * Star-system event for a won ground battle; the other empire is passed as the base's second
 * argument and read back as InvadedEmpire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGroundBattleWon : EventOnStarSystemNode
{
    #region Constructors and Destructor

	public EventGroundBattleWon(Empire empire, StarSystemNode starSystemNode, Empire otherEmpire)
        : base(empire, otherEmpire, starSystemNode)
    {}

    #endregion


	#region public

	public Empire InvadedEmpire
	{
		get
		{
			// The as cast yields null if Instigator is not an Empire.
			return Instigator as Empire;
		}
	}
	#endregion
}
