/*
 * Auctions heroes that hold a role and cost upkeep, scored with the configured scoring function on
 * each hero's simulation object. Selling a hero records an Unassign instruction with the money
 * upkeep it saves and returns an unassign order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Game.Orders;

public class BailiffAuction_Hero : BailiffSimulationAuction<AuctionItem_GameEntity>
{
	private float ComputeHeroScore(Hero hero)
	{
		return this.ComputeSimulationScore(hero.SimulationObject);
	}

	public BailiffAuction_Hero()
	{
	}

	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		if (departmentOfEducation == null)
		{
			return;
		}
		for (int i = 0; i < departmentOfEducation.ActiveHeroes.Count; i++)
		{
			Hero hero = departmentOfEducation.ActiveHeroes[i];
			// Heroes without a role are never gathered. SellOne reads hero.Role.Assignation and
			// depends on this filter.
			if (hero.Role != null && hero.Upkeep > 0f)
			{
				float heroScore = this.ComputeHeroScore(hero);
				base.AuctionItems.Add(new AuctionItem_GameEntity(hero, heroScore));
			}
		}
	}

    protected override Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
		{
			Hero hero = auctionItem.GameEntity as Hero;
			Game.AssertNotNull(hero);
			AuctionInstruction.AuctionLocationType locationType;
			// A star system assignment reports StarSystem; every other assignment is reported as
			// Fleet.
			if (hero.Role.Assignation is ColonizedStarSystem)
			{
				locationType = AuctionInstruction.AuctionLocationType.StarSystem;
			}
			else
			{
				locationType = AuctionInstruction.AuctionLocationType.Fleet;
			}

			AuctionInstruction.ResourceAmount savedUpkeep = new AuctionInstruction.ResourceAmount(
				SimulationProperties.Empire.EmpireMoneyUpkeep,
				hero.Upkeep);

			instructions.Add(new AuctionInstruction(
				AuctionInstruction.AuctionType.Hero,
				AuctionInstruction.AuctionAction.Unassign,
				hero.Definition.Name,
				hero.Role.Assignation.AssignmentName,
				locationType,
				savedUpkeep));

			// The instruction carries only saved upkeep; there is no immediate gain.
			return new OrderUnassignHero(empire.Index, hero, true);
		}
	}
