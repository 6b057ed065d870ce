/*
 * Auctions star system improvements that cost money upkeep across all colonized star systems.
 * Improvements tagged NoBailiff or Indestructible are left out. Each remaining improvement is
 * scored with the configured scoring function on its simulation object. Selling one records a Sell
 * instruction with its upkeep saved and its scrap value gained, then returns a scrap order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Game.Orders;

public class BailiffAuction_Improvement : BailiffSimulationAuction<AuctionItem_GameEntity>
{
	public BailiffAuction_Improvement()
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
		for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.ColonizedStarSystems[i];
			for (int j = 0; j < colonizedStarSystem.StarSystemImprovements.Count; j++)
			{
				StarSystemImprovement starSystemImprovement = colonizedStarSystem.StarSystemImprovements[j];
				// Improvements with zero or negative upkeep are never offered, so selling always
				// saves money upkeep.
				if (starSystemImprovement.MoneyUpkeep > 0f)
				{
					// Either tag excludes the improvement before it is scored.
					if (starSystemImprovement.StarSystemImprovementDefinition.Tags.Contains(StarSystemImprovementDefinition.NoBailiff))
					{
						continue;
					}
					if (starSystemImprovement.StarSystemImprovementDefinition.Tags.Contains(StarSystemImprovementDefinition.Indestructible))
					{
						continue;
					}
					float score = this.ComputeSimulationScore(starSystemImprovement.SimulationObject);
					base.AuctionItems.Add(new AuctionItem_GameEntity(starSystemImprovement, score));
				}
			}
		}
	}

    protected override Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
		{
			StarSystemImprovement starSystemImprovement = auctionItem.GameEntity as StarSystemImprovement;
			Game.AssertNotNull(starSystemImprovement);
			string context = string.Empty;
			AuctionInstruction.AuctionLocationType locationType;
			// The context GUID goes into the scrap order along with the improvement's own GUID.
			GameEntityGUID gUID = starSystemImprovement.Context.GUID;
			if (starSystemImprovement.Context is ColonizedStarSystem)
			{
				context = (starSystemImprovement.Context as ColonizedStarSystem).LocalizedName;
				locationType = AuctionInstruction.AuctionLocationType.StarSystem;
			}
			else
			{
				// Any context that is not a colonized star system is read as a colonized planet
				// and reported with the Planet location type.
				context = (starSystemImprovement.Context as ColonizedPlanet).LocalizedName;
				locationType = AuctionInstruction.AuctionLocationType.Planet;
			}
			AuctionInstruction.ResourceAmount savedUpkeep = new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireMoneyUpkeep, starSystemImprovement.MoneyUpkeep);
			// The gain uses the treasury's scrap value for this improvement, even though the
			// instruction action is Sell.
			AuctionInstruction.ResourceAmount immediateGain = new AuctionInstruction.ResourceAmount(DepartmentOfTheTreasury.Resources.EmpireMoney, DepartmentOfTheTreasury.GetScrapValue(empire, starSystemImprovement));
			instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Improvement, AuctionInstruction.AuctionAction.Sell, starSystemImprovement.StarSystemImprovementDefinition.Name, context, locationType, savedUpkeep, immediateGain));
			// One order per improvement, with a one-element array of improvement GUIDs.
			return new OrderScrapStarSystemImprovements(empire.Index, gUID, new GameEntityGUID[]
			{
				starSystemImprovement.GUID
			});
		}
	}
