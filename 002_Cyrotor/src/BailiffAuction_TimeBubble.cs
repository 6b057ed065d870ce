/*
 * Auctions the empire's time bubbles that have a simulation object, scored with the configured
 * scoring function on that object. Selling one records a Destroy instruction with the money upkeep
 * it saves and returns a destroy order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Game.Orders;

public class BailiffAuction_TimeBubble : BailiffSimulationAuction<AuctionItem_GameEntity>
{
	public BailiffAuction_TimeBubble()
	{
	}

	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior == null)
		{
			return;
		}
		for (int i = 0; i < departmentOfTheInterior.TimeBubbles.Count; i++)
		{
			TimeBubble timeBubble = departmentOfTheInterior.TimeBubbles[i];
			// Bubbles without a simulation object are skipped. Both scoring and the upkeep lookup
			// in SellOne read that object.
			if (timeBubble.SimulationObject != null)
			{
				float score = this.ComputeSimulationScore(timeBubble.SimulationObject);
				base.AuctionItems.Add(new AuctionItem_GameEntity(timeBubble, score));
			}
		}
	}

    protected override Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
		{
			TimeBubble timeBubble = auctionItem.GameEntity as TimeBubble;
			Game.AssertNotNull(timeBubble);

			// Always reported as StarSystem. The location name comes from the bubble's game node.
			AuctionInstruction.AuctionLocationType locationType = AuctionInstruction.AuctionLocationType.StarSystem;
			AuctionInstruction.AuctionAction action = AuctionInstruction.AuctionAction.Destroy;

			// The saved upkeep is read directly from the bubble's money upkeep property, and no
			// immediate gain is recorded.
			AuctionInstruction.ResourceAmount savedUpkeep = new AuctionInstruction.ResourceAmount(
				SimulationProperties.Empire.EmpireMoneyUpkeep,
				timeBubble.SimulationObject.GetPropertyValue(SimulationProperties.TimeBubble.EmpireTimeBubblesMoneyUpkeep));
			instructions.Add(new AuctionInstruction(
				AuctionInstruction.AuctionType.TimeBubble,
				action,
				timeBubble.Definition.Name,
				timeBubble.GameNode.LocalizedName,
				locationType,
				savedUpkeep));

			return new OrderDestroyTimeBubble(empire.Index, timeBubble.GUID);
		}
	}
