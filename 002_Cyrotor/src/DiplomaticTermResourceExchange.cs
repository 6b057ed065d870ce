/*
 * Checks the provider's stock before the term may be applied, then debits the provider and credits
 * the receiver through their treasuries. The term is packed and unpacked in binary for transfer
 * and saved through SerializeAttributes, with its fields always following the base term's in the
 * same order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// Term that moves an amount of one resource from the providing empire's stock to the receiving
/// empire's.
/// </summary>
public class DiplomaticTermResourceExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermResourceExchange(DiplomaticTermResourceExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, StaticString resourceName, float amount = 0f) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.ResourceName = resourceName;
		this.Amount = amount;
	}

	protected DiplomaticTermResourceExchange()
	{
	}

	public StaticString ResourceName { get; private set; }

	public float Amount { get; set; }

	/// <summary>
	/// Besides the base checks, the provider must still hold the amount.
	/// </summary>
	public override bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos = null)
	{
		if (!base.CanApply(diplomaticContract, diplomaticOption, failureInfos))
		{
			return false;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = this.EmpireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
		float stock;
		// A failed stock lookup counts the same as a short stock. For example, 40 in stock against
		// an Amount of 50 fails and is recorded as Discard.
		if (!departmentOfTheTreasury.TryGetResourceStockValue(this.EmpireWhichProvides.SimulationObject, this.ResourceName, out stock, true) || stock < this.Amount)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		return true;
	}

	public override bool CheckTermDataValidity()
	{
		// A term needs a named resource and an Amount above zero, so 0, the constructor's default,
		// is invalid until it is set.
		return base.CheckTermDataValidity() && !StaticString.IsNullOrEmpty(this.ResourceName) && this.Amount > 0f;
	}

	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermResourceExchange diplomaticTermResourceExchange = other as DiplomaticTermResourceExchange;
		// Amount is not compared, so two exchanges of the same resource between the same parties
		// are equal whatever their amounts.
		return diplomaticTermResourceExchange != null && base.Equals(other) && this.ResourceName == diplomaticTermResourceExchange.ResourceName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The resource name is written as a string, then the amount as a float; Unpack must read
		// them back in this order.
		writer.Write(this.ResourceName.ToString());
		writer.Write(this.Amount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ResourceName = reader.ReadString();
		this.Amount = reader.ReadSingle();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.ResourceName = serializer.SerializeAttribute<StaticString>("ResourceName", this.ResourceName);
		this.Amount = serializer.SerializeAttribute<float>("Amount", this.Amount);
	}

	public override string ToString()
	{
		return string.Format("{0} Resource: {1} x{2}", base.ToString(), this.ResourceName, this.Amount);
	}

	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		DepartmentOfTheTreasury providerTreasury = this.EmpireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
		DepartmentOfTheTreasury receiverTreasury = this.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
		Game.Assert(providerTreasury != null && receiverTreasury != null);
		// The provider receives the negated amount and the receiver the positive one. If the debit
		// fails, the error is logged and the receiver gets nothing.
		if (!providerTreasury.TryTransferResources(this.EmpireWhichProvides.SimulationObject, this.ResourceName, -this.Amount))
		{
			Game.LogError("Cannot apply term {0}: empire {1} cannot give {2} {3}.", this.Definition.Name, this.EmpireWhichProvides.Index, this.Amount, this.ResourceName);
			return;
		}
		receiverTreasury.TryTransferResources(this.EmpireWhichReceives.SimulationObject, this.ResourceName, this.Amount);
	}
}
