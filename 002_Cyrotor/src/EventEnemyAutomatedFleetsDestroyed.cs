/*
 * Node event that counts an empire's automated fleets destroyed and the money received. The
 * empire, the victim empire and the node go to the base, while the count and the sum are kept
 * here.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventEnemyAutomatedFleetsDestroyed : EventOnGameNode
{
	#region Constructors and Destructor

	public EventEnemyAutomatedFleetsDestroyed(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire victimEmpire, GameNode gameNode, int fleetCount, float moneyReceived)
		: base(empire, victimEmpire, gameNode)
	{
		this.FleetCount = fleetCount;
		this.MoneyReceived = moneyReceived;
	}

	#endregion
	
	#region Public Properties

	public int FleetCount { get; private set; }

	public float MoneyReceived { get; private set; }

	#endregion
}
