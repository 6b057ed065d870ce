/*
 * Auctions the empire's faction pacts. Each pact is scored with the configured scoring function,
 * evaluated on the simulation object that the foreign affairs department keeps for the pact
 * partner's empire. Selling one pact records a Destroy instruction and returns an order cancelling
 * the pact with that partner.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class BailiffAuction_FactionPact : BailiffSimulationAuction<AuctionItem_FactionPact>
	{
		public BailiffAuction_FactionPact()
		{
		}
		
		public override void GatherAuctionItems(Empire empire)
		{
			base.GatherAuctionItems(empire);
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			// Without the department the list stays empty, since the base call already cleared it.
			if (departmentOfForeignAffairs == null)
			{
				return;
			}
			for (int i = 0; i < departmentOfForeignAffairs.DiplomaticFactionPacts.Count; i++)
			{
				DiplomaticFactionPactEffect diplomaticFactionPactEffect = departmentOfForeignAffairs.DiplomaticFactionPacts[i];
				// The score is looked up by the partner's empire index, not by the pact itself.
				SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(diplomaticFactionPactEffect.Empire.Index);
				float score = this.ComputeSimulationScore(diplomaticEmpireSimulationObject.SimulationObject);
				base.AuctionItems.Add(new AuctionItem_FactionPact(diplomaticFactionPactEffect, score));
			}
		}

		protected override Order SellOne(Empire empire, AuctionItem_FactionPact auctionItem, ref List<AuctionInstruction> instructions)
		{
			DiplomaticFactionPactEffect factionPact = auctionItem.FactionPact;
			Game.AssertNotNull(factionPact);
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(departmentOfForeignAffairs);
			SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(factionPact.Empire.Index);

			// The location type is Empire, and the location name given below is the selling
			// empire's own localized name.
			AuctionInstruction.AuctionLocationType locationType = AuctionInstruction.AuctionLocationType.Empire;
			AuctionInstruction.AuctionAction action = AuctionInstruction.AuctionAction.Destroy;
			
			// The saved amount is the pact's empire point upkeep read from the partner's
			// diplomatic simulation object. It is recorded under the empire's empire point upkeep
			// property, and no immediate gain is recorded.
			AuctionInstruction.ResourceAmount resourceAmount = new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireEmpirePointUpkeep,
				diplomaticEmpireSimulationObject.SimulationObject.GetPropertyValue(SimulationProperties.DiplomaticEmpire.FactionPactEmpirePointUpkeep));
			
			instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.FactionPact,
				action,
				DiplomaticAbilityDefinition.Names.FactionPact,
				empire.LocalizedName,
				locationType,
				resourceAmount));

			// Built from the selling empire's index and the partner's index.
			OrderCancelFactionPact order = new OrderCancelFactionPact(empire.Index, factionPact.Empire.Index);
			
			return order;
		}
	}
