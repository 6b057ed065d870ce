/*
 * An empire event that holds a list of auction instructions, stored as given, with no extra base
 * arguments.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using System.Collections.Generic;

public class EventBailiffReport : EmpireEvent
{
	public EventBailiffReport(Empire empire, List<AuctionInstruction> infos) : base(empire, new object[0])
	{
		this.Infos = infos;
	}

	public List<AuctionInstruction> Infos { get; private set; }
}
