/*
 * Prices a fleet action in movement points per ship, using a formula evaluated for each ship, plus
 * optional resource costs the chosen ship must afford. Setting the formula tokenizes it once into
 * reverse Polish notation. Every evaluation runs those tokens through one shared interpreter
 * context, locked for each call. A ship whose formula yields zero, or that cannot afford every
 * listed resource cost, is not eligible. GetMovementCost returns the first eligible ship's cost
 * capped by its movement, ComputeShipCost picks the eligible ship that keeps the most movement,
 * and CheckInitiator reports whether any ship is eligible.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

public class FleetActionMovementCost
{
	private string privateSpentMovementPointsFormula;

	/// <summary>
	/// All evaluations of this instance share this one context. The lock in GetMovementCostForShip
	/// stops one ship's registration from being used by another ship's evaluation.
	/// </summary>
	private InterpreterContext context = new InterpreterContext();

	/// <summary>
	/// Token form of the formula; only the formula setter refreshes it.
	/// </summary>
	[XmlIgnore]
	public object[] MovementPointsCostFormulaTokens { get; private set; }

	[XmlElement("Formula")]
	public string SpentMovementPointsFormula
	{
		get
		{
			return this.privateSpentMovementPointsFormula;
		}
		set
		{
			this.privateSpentMovementPointsFormula = value;
			// Tokenizing in the setter means deserialization from XML prepares the formula once,
			// not on every evaluation.
			this.MovementPointsCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	[XmlIgnore]
	public virtual ICost[] CostsOnShipWithLowestMovementImpact
	{
		get
		{
			return this.XmlSerializableCostsOnShipWithLowestMovementImpact;
		}
	}

	[XmlAttribute("Flags")]
	public string MovementPointsCostFailureFlag { get; set; }

	[XmlIgnore]
	public ICost[] XmlSerializableCostsOnShipWithLowestMovementImpact { get; set; }

	/// <summary>
	/// The XML serializer reads both element kinds into this array. The setter casts each element
	/// to ICost, and null stays null.
	/// </summary>
	[XmlElement(Type = typeof(ConstructionCost), ElementName = "CostOnShipWithLowestMovementImpact")]
	[XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCostOnShipWithLowestMovementImpact")]
	public object[] XmlSerializableCostElementsOnShipWithLowestMovementImpact { get { return this.XmlSerializableCostsOnShipWithLowestMovementImpact; } set { this.XmlSerializableCostsOnShipWithLowestMovementImpact = value?.Cast<ICost>().ToArray(); } }

	public float GetMovementCostForShip(Ship ship)
	{
		// Register and Execute must run under the same lock, because the context holds one ship at
		// a time.
		lock (context)
		{
			context.Register(InterpreterContext.ContextName, ship.SimulationObject);
			try
			{
				return (float)Interpreter.Execute(MovementPointsCostFormulaTokens, context);
			}
			catch (Exception exc)
			{
				// A failing formula is logged and counts as zero, which every caller treats as an
				// ineligible ship.
				Game.LogException(exc);
			}
		}
		return 0f;
	}

	public float GetMovementCost(Fleet fleet, ICostProvider costProvider)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		foreach (Ship ship in fleet.ShipsIncludingHero)
		{
			float movementCostForShip = this.GetMovementCostForShip(ship);
			// A zero cost means the ship cannot perform the action, so it is skipped.
			if (movementCostForShip == 0f)
			{
				continue;
			}
			if (this.CostsOnShipWithLowestMovementImpact != null)
			{
				bool canAfford = true;
				ICostResolutionContext costResolutionContext = ship;
				for (int i = 0; i < this.CostsOnShipWithLowestMovementImpact.Length; i++)
				{
					ICost cost = this.CostsOnShipWithLowestMovementImpact[i];
					float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, null);
					float withdrawal = -productionCostWithBonus;
					if (!departmentOfTheTreasury.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref withdrawal))
					{
						canAfford = false;
						break;
					}
				}
				if (!canAfford)
				{
					continue;
				}
			}
			// Returns for the first eligible ship in fleet order, not the cheapest one. Example:
			// movement 3 and a formula result of 5 give 3.
			return Math.Min(ship.Movement, movementCostForShip);
		}
		return 0f;
	}

	public bool ComputeShipCost(Fleet fleet, ICostProvider costProvider, out FleetActionShipComputedCosts computedCost)
	{
		computedCost = null;
		DepartmentOfTheTreasury departmentOfTheTreasury = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		// Zero means no ship has been chosen yet.
		GameEntityGUID ship = GameEntityGUID.Zero;
		// Starting at float.MinValue lets the first eligible ship win even when its remaining
		// movement is negative.
		float bestRemainingMovement = float.MinValue;
		float movementPointsCost = 0f;
		EntityActionComputedCost[] computedCosts = null;
		List<EntityActionComputedCost> list = new List<EntityActionComputedCost>();
		foreach (Ship candidateShip in fleet.ShipsIncludingHero)
		{
			float movementCostForShip = this.GetMovementCostForShip(candidateShip);
			if (movementCostForShip == 0f)
			{
				continue;
			}
			if (this.CostsOnShipWithLowestMovementImpact != null)
			{
				bool canAfford = true;
				// The list is reused for each candidate; ToArray takes a copy only when the
				// candidate is chosen.
				list.Clear();
				ICostResolutionContext costResolutionContext = candidateShip;
				for (int i = 0; i < this.CostsOnShipWithLowestMovementImpact.Length; i++)
				{
					ICost cost = this.CostsOnShipWithLowestMovementImpact[i];
					float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, null);
					float withdrawal = -productionCostWithBonus;
					if (!departmentOfTheTreasury.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref withdrawal))
					{
						canAfford = false;
						break;
					}
					list.Add(new EntityActionComputedCost(cost.ResourceName, productionCostWithBonus));
				}
				if (!canAfford)
				{
					continue;
				}
			}
			// Example: ship A with movement 6 and cost 2 keeps 4; ship B with movement 5 and cost
			// 4 keeps 1; A is chosen. On a tie the earlier ship stays, because the comparison is
			// strict.
			float remainingMovement = candidateShip.Movement - movementCostForShip;
			if (remainingMovement > bestRemainingMovement)
			{
				movementPointsCost = movementCostForShip;
				bestRemainingMovement = remainingMovement;
				ship = candidateShip.GUID;
				// With no resource costs configured, the list stays empty, so the array is empty
				// rather than null.
				computedCosts = list.ToArray();
			}
		}
		// No eligible ship: the method returns false and computedCost stays null.
		if (!ship.IsValid)
		{
			return false;
		}
		computedCost = new FleetActionShipComputedCosts(ship, computedCosts, movementPointsCost);
		return true;
	}

	public bool CheckInitiator(Fleet fleet, ICostProvider costProvider, List<FailureInfo> failureInfos = null)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		foreach (Ship ship in fleet.ShipsIncludingHero)
		{
			if (this.GetMovementCostForShip(ship) == 0f)
			{
				// A zero-cost ship records the flag named by the Flags attribute and the loop
				// moves on to the next ship.
				FailureInfo.Add(1, (Cyrotor.StaticString)this.MovementPointsCostFailureFlag, failureInfos);
				continue;
			}
			if (this.CostsOnShipWithLowestMovementImpact != null)
			{
				bool canAfford = true;
				ICostResolutionContext costResolutionContext = ship;
				for (int i = 0; i < this.CostsOnShipWithLowestMovementImpact.Length; i++)
				{
					ICost cost = this.CostsOnShipWithLowestMovementImpact[i];
					float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, null);
					float withdrawal = -productionCostWithBonus;
					if (!departmentOfTheTreasury.IsTransferOfResourcePossible(costResolutionContext.StockLocationSimulationObject, cost.ResourceName, ref withdrawal))
					{
						canAfford = false;
						break;
					}
				}
				if (!canAfford)
				{
					FailureInfo.Add(2, FailureFlags.CannotAfford, this.CostsOnShipWithLowestMovementImpact, costResolutionContext, failureInfos);
					continue;
				}
			}
			// One eligible ship is enough; failures recorded for earlier ships are cleared.
			FailureInfo.Clear(failureInfos);
			return true;
		}
		// No ship qualified, so the gathered failures are left sorted in descending order for the
		// caller.
		FailureInfo.SortDescending(failureInfos);
		return false;
	}
}
