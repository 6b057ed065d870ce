/*
 * Auctions ships that can be scrapped, both from fleets and from hangars, scored with the
 * configured scoring function on each ship's simulation object. Selling a ship depends on the
 * trading service. When the empire can sell ships, it records a Sell instruction priced by the
 * trade service and returns a sellout order. Otherwise it records a Scrap instruction at scrap
 * value and returns a scrap order.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;

public class BailiffAuction_Ship : BailiffSimulationAuction<AuctionItem_GameEntity>
{
	public BailiffAuction_Ship()
	{
	}

	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);

		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			return;
		}

		foreach (Fleet fleet in departmentOfDefense.Fleets)
		{
			// Read-only and disband-only fleets are skipped entirely, including their ships.
			if (fleet.IsReadOnly || fleet.IsDisbandOnly)
			{
				continue;
			}

			foreach (Ship ship in fleet.Ships)
			{
				if (!ship.CanBeScrapped)
				{
					continue;
				}

				float score = this.ComputeSimulationScore(ship.SimulationObject);
				base.AuctionItems.Add(new AuctionItem_GameEntity(ship, score));
			}
		}

		// Every hangar is scanned with no exclusion besides the per-ship CanBeScrapped check.
		foreach (KeyValuePair<GameEntityGUID, Hangar> kvp in departmentOfDefense.HangarsByGameEntityGUID)
		{
			Hangar hangar = kvp.Value;

			foreach (Ship ship in hangar.Ships)
			{
				if (!ship.CanBeScrapped)
				{
					continue;
				}

				float score = this.ComputeSimulationScore(ship.SimulationObject);
				base.AuctionItems.Add(new AuctionItem_GameEntity(ship, score));
			}
		}
	}

    protected override Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
		{
			Ship ship = auctionItem.GameEntity as Ship;
			Game.AssertNotNull(ship);

			// Ships in a fleet report Fleet; any other garrison is reported as StarSystem.
			AuctionInstruction.AuctionLocationType locationType = ship.Garrison is Fleet ?
				AuctionInstruction.AuctionLocationType.Fleet :
				AuctionInstruction.AuctionLocationType.StarSystem;

			AuctionInstruction.ResourceAmount savedUpkeep = new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireMoneyUpkeep, ship.GarrisonMoneyUpkeep);
			float gain;

			AuctionInstruction.AuctionAction action;

			ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
			// The gain is the trade price of the ship's value as a sellout in empire money.
			if (tradingManagementService.CanSellShips(empire, null))
			{
				float tradableShipValue = tradingManagementService.GetTradableShipValue(ship);
				gain = tradingManagementService.GetTradablePrice(TradableTransactionType.Sellout, DepartmentOfTheTreasury.Resources.EmpireMoney, empire, tradableShipValue);
				action = AuctionInstruction.AuctionAction.Sell;
			}
			else
			{
				gain = DepartmentOfTheTreasury.GetScrapValue(empire, ship);
				action = AuctionInstruction.AuctionAction.Scrap;
			}

			AuctionInstruction.ResourceAmount immediateGain = new AuctionInstruction.ResourceAmount(DepartmentOfTheTreasury.Resources.EmpireMoney, gain);

			instructions.Add(new AuctionInstruction(
				AuctionInstruction.AuctionType.Ship,
				action,
				ship.ShipDesign.DefaultName,
				ship.Garrison.LocalizedName,
				locationType,
				savedUpkeep,
				immediateGain));

			// This checks the same condition again to choose the order. It must give the same
			// answer as the first check, or the order will not match the recorded action.
			if (tradingManagementService.CanSellShips(empire, null))
			{
				return new OrderSelloutTradableShips(empire.Index, new GameEntityGUID[] { ship.GUID }, true);
			}
			else
			{
				return new OrderScrapShips(empire.Index, new GameEntityGUID[] { ship.GUID }, true, true);
			}
		}
	}
