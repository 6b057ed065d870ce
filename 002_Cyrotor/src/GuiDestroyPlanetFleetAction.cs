/*
 * Fleet action entry for planet destruction that tracks the fewest remaining charge turns among a
 * fleet's ships.
 */
using Cyrotor.Unity.Simulation;

public class GuiDestroyPlanetFleetAction : GuiEntityAction, IPlanetDestructionInfosProvider
{
	public GuiDestroyPlanetFleetAction(DestroyPlanetFleetActionDefinition definition) : base(definition, GuiEntityAction.ActionCategory.CategoryFleetAction, null)
	{
	}

	public int RemainingChargeTurns { get; private set; }

	public void RefreshFromFleet(Fleet fleet)
	{
		// Starts at int.MaxValue and keeps the smallest non-negative ship value while skipping
		// negative ones, e.g. ships at 3, -1 and 1 give 1; a fleet with no such ship reports
		// int.MaxValue.
		this.RemainingChargeTurns = int.MaxValue;
		foreach (Ship ship in fleet.ShipsIncludingHero)
		{
			int remainingChargeTurns = ship.GetRemainingChargeTurns();
			if (remainingChargeTurns >= 0 && remainingChargeTurns < this.RemainingChargeTurns)
			{
				this.RemainingChargeTurns = remainingChargeTurns;
			}
		}
	}
}
