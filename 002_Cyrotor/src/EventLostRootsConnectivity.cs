/*
 * Empire event that keeps the system ID list by reference, without copying it.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;

public class EventLostRootsConnectivity : EmpireEvent
{
	public EventLostRootsConnectivity(Empire empire, List<GameEntityGUID> systemIDs) : base(empire)
	{
		this.SystemIDs = systemIDs;
	}

	public List<GameEntityGUID> SystemIDs { get; private set; }
}
