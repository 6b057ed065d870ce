/*
 * Auctions active senate laws that can be cancelled and cost empire point or money upkeep. Each
 * law is scored with the configured scoring function, evaluated on the law itself. Selling a law
 * records an Abrogate instruction listing both upkeeps saved and returns a cancel-law order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class BailiffAuction_Law : BailiffSimulationAuction<AuctionItem_GameEntity>
{
	public BailiffAuction_Law()
	{
	}

	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
		if (departmentOfDomesticAffairs == null)
		{
			return;
		}
		for (int i = 0; i < departmentOfDomesticAffairs.Senate.ActiveLaws.Count; i++)
		{
			ActiveLaw activeLaw = departmentOfDomesticAffairs.Senate.ActiveLaws[i];
			// Laws marked NoCancel are never offered.
			if (!activeLaw.NoCancel)
			{
				// Either upkeep above zero is enough. A law with only money upkeep is offered and
				// still reports a zero empire point saving.
				if (activeLaw.GetPropertyValue(SimulationProperties.Law.EmpireEmpirePointUpkeep) > 0f || activeLaw.GetPropertyValue(SimulationProperties.Law.EmpireMoneyUpkeep) > 0f)
				{
					float score = this.ComputeSimulationScore(activeLaw);
					base.AuctionItems.Add(new AuctionItem_GameEntity(activeLaw, score));
				}
			}
		}
	}

    protected override Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
		{
			ActiveLaw activeLaw = auctionItem.GameEntity as ActiveLaw;
			Game.AssertNotNull(activeLaw);
			// Both upkeeps are always listed, in this order, through the array overload, which
			// leaves ImmediateGain empty.
			AuctionInstruction.ResourceAmount[] savedUpkeep = new AuctionInstruction.ResourceAmount[]
			{
				new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireMoneyUpkeep, activeLaw.MoneyUpkeep),
				new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireEmpirePointUpkeep, activeLaw.EmpirePointUpkeep)
			};
			// The location name is the fixed string "Senate" rather than a localized name.
			instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Law, AuctionInstruction.AuctionAction.Abrogate, activeLaw.LawDefinition.Name, "Senate", AuctionInstruction.AuctionLocationType.Senate, savedUpkeep));
			return new OrderCancelLaw(empire.Index, auctionItem.GameEntity.GUID, false, true, true, false);
		}
	}
