/*
 * Base for fleet actions: it validates the initiating fleet and handles optional extra resource
 * costs paid by its ships. CheckInitiator rejects a fleet that is missing, destroyed, automated
 * (unless a subclass allows it), locked, or unable to afford an extra cost. TryPayExtraCost and
 * CanFleetAffordExtraCost both go through PayOrCheckExtraCost and differ only in whether resources
 * are withdrawn. PayOrCheckExtraCost calls PayOrCheckCost for each ship against the empire's
 * treasury.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Xml.Serialization;

public abstract class FleetActionDefinition : EntityActionDefinition
{
	/// <summary>
	/// Extra costs come from repeated ExtraCost elements; null means there are none.
	/// </summary>
	[XmlElement("ExtraCost")]
	public FleetActionExtraCost[] ExtraCosts { get; set; }

	/// <summary>
	/// A subclass returns true here to let automated fleets run the action.
	/// </summary>
	protected virtual bool AllowAutomatedFleets
	{
		get
		{
			return false;
		}
	}

	public bool TryPayExtraCost(Fleet fleet, IActionExtraCost cost, List<FailureInfo> failureInfos = null)
	{
		return this.PayOrCheckExtraCost(fleet, cost, failureInfos, true, null);
	}

	public bool CanFleetAffordExtraCost(Fleet fleet, IActionExtraCost cost, List<FailureInfo> failureInfos = null, List<CheckedCost> checkedCosts = null)
	{
		return this.PayOrCheckExtraCost(fleet, cost, failureInfos, false, checkedCosts);
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null)
	{
		Fleet fleet = initiator as Fleet;
		// A null or destroyed fleet fails without adding any failure info.
		if (fleet == null || fleet.Destroyed)
		{
			return false;
		}
		if (fleet.IsAutomated && !this.AllowAutomatedFleets)
		{
			FailureInfo.Add((StaticString)"Discard", failureInfos);
			return false;
		}
		if (!base.CheckInitiator(initiator, failureInfos))
		{
			return false;
		}
		if (this.ExtraCosts != null)
		{
			for (int i = 0; i < this.ExtraCosts.Length; i++)
			{
				// Each extra cost is checked with a null checkedCosts list, so costs from
				// different entries are not combined here.
				if (!this.CanFleetAffordExtraCost(fleet, this.ExtraCosts[i], failureInfos, null))
				{
					return false;
				}
			}
		}
		// The lock test runs last, after base checks and costs have passed.
		if (fleet.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return false;
		}
		return true;
	}

	private bool PayOrCheckExtraCost(Fleet fleet, IActionExtraCost cost, List<FailureInfo> failureInfos, bool doPay, List<CheckedCost> checkedCosts = null)
	{
		Game.AssertNotNull(fleet.Empire);
		DepartmentOfTheTreasury departmentOfTheTreasury = fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		// AllShips needs every ship, hero included, to pay. OneShip needs the first ship in order
		// that can. Any other location returns false without failure info.
		switch (cost.Location)
		{
		case ExtraCostLocation.AllShips:
			using (IEnumerator<Ship> shipEnumerator = fleet.ShipsIncludingHero.GetEnumerator())
			{
				while (shipEnumerator.MoveNext())
				{
					Ship ship = shipEnumerator.Current;
					// With doPay, ships are charged one at a time, and the loop stops at the first
					// ship that cannot pay.
					if (!this.PayOrCheckCost(departmentOfTheTreasury, ship.SimulationObject, cost.ResourceName, cost.Value, doPay, checkedCosts))
					{
						// If the cost defines its own flags, they replace the default failure and
						// receive the cost value as an argument.
						if (cost.Flags == null)
						{
							FailureInfo.Add(FailureFlags.CannotAffordExtraCostsOnAllShips, cost, ship, failureInfos);
						}
						else
						{
							FailureInfo.AddFlags(cost.Flags, failureInfos, new object[]
							{
								cost.Value
							});
						}
						return false;
					}
				}
			}
			return true;
		case ExtraCostLocation.OneShip:
		{
			using (IEnumerator<Ship> shipEnumerator = fleet.ShipsIncludingHero.GetEnumerator())
			{
				while (shipEnumerator.MoveNext())
				{
					Ship ship = shipEnumerator.Current;
					if (this.PayOrCheckCost(departmentOfTheTreasury, ship.SimulationObject, cost.ResourceName, cost.Value, doPay, checkedCosts))
					{
						return true;
					}
				}
			}
			if (cost.Flags == null)
			{
				FailureInfo.Add(FailureFlags.CannotAffordExtraCostsOnOneShip, cost, fleet, failureInfos);
			}
			else
			{
				FailureInfo.AddFlags(cost.Flags, failureInfos, new object[]
				{
					cost.Value
				});
			}
			return false;
		}
		}
		return false;
	}

	private bool PayOrCheckCost(DepartmentOfTheTreasury departmentOfTheTreasury, SimulationObject referenceLocation, StaticString resourceName, float value, bool doPay, List<CheckedCost> checkedCosts)
	{
		float combinedCost = value;
		// Combine folds in whatever checkedCosts already recorded for this location and resource.
		// On success only the plain value is recorded, not the combined one.
		combinedCost = CheckedCost.Combine(referenceLocation, resourceName, combinedCost, checkedCosts);
		// A negative amount asks the treasury for a withdrawal from the stock.
		float withdrawal = -combinedCost;
		bool canPay;
		if (doPay)
		{
			canPay = departmentOfTheTreasury.TryTransferResources(referenceLocation, resourceName, withdrawal);
		}
		else
		{
			canPay = departmentOfTheTreasury.IsTransferOfResourcePossible(referenceLocation, resourceName, ref withdrawal);
		}
		if (canPay)
		{
			CheckedCost.Add(referenceLocation, resourceName, value, checkedCosts);
		}
		return canPay;
	}
}
