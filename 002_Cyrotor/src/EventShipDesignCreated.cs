/*
 * Empire event that carries a ship design; the base gets an empty parameter array and the design
 * is kept read-only.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventShipDesignCreated : EmpireEvent
{
	public EventShipDesignCreated(Empire empire, ShipDesign shipDesign) : base(empire, new object[0])
	{
		this.ShipDesign = shipDesign;
	}

	public ShipDesign ShipDesign
	{
		get;
		private set;
	}
}
