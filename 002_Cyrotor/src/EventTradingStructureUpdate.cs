/*
 * Base event for trading-structure changes. Its empire is the structure's owner, read once at
 * construction.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTradingStructureUpdate : EmpireEvent
{
	public EventTradingStructureUpdate(TradingCompanyStructure structure) : base(structure.GetOwnerEmpire())
	{
		Structure = structure;
	}

	public TradingCompanyStructure Structure { get; private set; }
}
