/*
 * Base for fleet actions that spend ship probes. RefreshFromFleet must be called with a fleet
 * before ProbeStock, MaxProbeStock or TurnsBeforeNextProbe are read. It sums the whole probes each
 * ship holds through the treasury and estimates how many turns until the next probe is ready.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;

	public abstract class GuiProbeBasedFleetAction : GuiEntityAction, IProbeFleetActionInfoProvider, IFinalCostsProvider, IMovementPointCostProvider
    {
        public GuiProbeBasedFleetAction(EntityActionDefinition entityActionDefinition) : base(entityActionDefinition, ActionCategory.CategoryFleetAction, null)
        {
        }

        public int ProbeStock { get; private set; }
        public int MaxProbeStock { get; private set; }
        public int TurnsBeforeNextProbe { get; private set; }
	    public float MovementPointCost { get; protected set; }

	    public virtual void RefreshFromFleet(Fleet fleet)
	    {
            float maxFleetProbeStock = fleet.GetPropertyValue(SimulationProperties.Fleet.MaximumShipProbeStock);
            DepartmentOfTheTreasury treasury = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
            float currentFleetProbeStock = 0f;
            foreach (Ship ship in fleet.ShipsIncludingHero)
            {
                float value;
                if (treasury.TryGetResourceStockValue(ship, DepartmentOfTheTreasury.Resources.ShipProbe, out value, false))
                {
                    // Each ship's stock is floored before summing, so partial probes do not count;
                    // for example, ships holding 1.6 and 2.3 give 3.
                    currentFleetProbeStock += Mathf.Floor(value);
                }
            }

	        ProbeStock = (int)Mathf.Ceil(currentFleetProbeStock);
            MaxProbeStock = (int)Mathf.Ceil(maxFleetProbeStock);
            float computedTurnsBeforeNextProbe = float.PositiveInfinity;
            // Stays -1 when the fleet's stock has already reached its maximum.
            TurnsBeforeNextProbe = -1;
            if (currentFleetProbeStock < maxFleetProbeStock)
            {
                // Find the ship with the smallest "turn for next probe"
                foreach (Ship ship in fleet.ShipsIncludingHero)
                {
                    float shipProbeStock;
                    if (!treasury.TryGetResourceStockValue(ship, DepartmentOfTheTreasury.Resources.ShipProbe, out shipProbeStock, false)) continue;

                    float maxShipProbeStock = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    // Ships that are full are skipped, as are ships with no stock or net value.
                    if (shipProbeStock >= maxShipProbeStock) continue;

                    float resourceNetValue;
                    if (!treasury.TryGetNetResourceValue(ship, DepartmentOfTheTreasury.Resources.ShipProbe, out resourceNetValue, false)) continue;

                    float leftToNextUnit = Mathf.Ceil(shipProbeStock)-shipProbeStock;
                    // A ship's estimate is the fraction left to its next whole probe divided by
                    // its net gain per turn, and a stock that is exactly whole needs a full unit.
                    // For example, stock 1.25 with net 0.25 gives 0.75 / 0.25 = 3 turns, and stock
                    // 2.0 with net 0.5 gives 2. A net gain of zero or less gives int.MaxValue.
                    var turnsBeforeNextProbe = resourceNetValue > 0 ? (System.Math.Abs(leftToNextUnit) < float.Epsilon ? 1f : leftToNextUnit) / resourceNetValue : int.MaxValue;
                    if (turnsBeforeNextProbe >= computedTurnsBeforeNextProbe) continue;

                    computedTurnsBeforeNextProbe = turnsBeforeNextProbe;
                }

                // int.MaxValue means no ship is regenerating, and it also covers the infinity left
                // when no ship qualified. Otherwise the smallest estimate is rounded up.
                TurnsBeforeNextProbe = computedTurnsBeforeNextProbe >= int.MaxValue ? int.MaxValue : (int)Mathf.Ceil(computedTurnsBeforeNextProbe);
            }
	    }
    }
