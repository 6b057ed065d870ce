/*
 * A term by which the proposing empire renounces an alliance, where the relation state is named by
 * the definition. Applying the term posts an OrderRenounceAlliance for the proposer, but only when
 * that empire has a server controller; otherwise nothing happens.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class DiplomaticTermRenounceAlliance : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermRenounceAlliance(DiplomaticTermRenounceAllianceDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
	}

	protected DiplomaticTermRenounceAlliance()
	{
	}

	public DiplomaticTermRenounceAllianceDefinition RenounceDefinition
	{
		get
		{
			return this.Definition as DiplomaticTermRenounceAllianceDefinition;
		}
	}

	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermRenounceAlliance diplomaticTermRenounceAlliance = other as DiplomaticTermRenounceAlliance;
		// Two renounce terms are equal when their definitions share a name. The empires are not
		// compared.
		return !(diplomaticTermRenounceAlliance == null) && diplomaticTermRenounceAlliance.RenounceDefinition.Name == this.RenounceDefinition.Name;
	}

	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		Empire empireWhichProposes = diplomaticContract.EmpireWhichProposes;
		// Acts on the contract's proposer, not on this term's provider or receiver.
		if (empireWhichProposes.PlayerControllers.Server != null)
		{
			// The order carries the definition's relation state and the proposer's index.
			Cyrotor.Unity.Game.Orders.Order order = new OrderRenounceAlliance(true, true, this.RenounceDefinition.DiplomaticRelationStateReference, empireWhichProposes.Index);
			empireWhichProposes.PlayerControllers.Server.PostOrder(order);
		}
	}
}
