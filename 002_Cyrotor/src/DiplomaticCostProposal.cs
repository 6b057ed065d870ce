/*
 * Wraps the cost of another term so that, for a proposal term, the proposing empire is charged
 * what the wrapped cost would charge the term's provider on the proposed term; binary
 * serialization is not supported.
 */
#region

using System;
using System.IO;

#endregion

public class DiplomaticCostProposal : IDiplomaticCost
{
	private IDiplomaticCost thirdEmpireCost;

	public DiplomaticCostProposal(IDiplomaticCost thirdEmpireCost)
	{
		this.thirdEmpireCost = thirdEmpireCost;
	}

	/// <summary>
	/// Name of the resource.
	/// </summary>
	public Cyrotor.StaticString ResourceName
	{
		get
		{
			if (this.thirdEmpireCost == null)
			{
				return Cyrotor.StaticString.Empty;
			}

			return this.thirdEmpireCost.ResourceName;
		}
	}

	/// <summary>
	/// Clone the instance.
	/// </summary>
	public IDiplomaticCost Clone()
	{
		return new DiplomaticCostProposal(this.thirdEmpireCost);
	}

	/// <summary>
	/// Gets the cost of the contract.
	/// </summary>
	/// <returns>The cost of the contract.</returns>
	public float GetValue(DiplomaticRelation diplomaticRelation)
	{
		return this.thirdEmpireCost.GetValue(diplomaticRelation);
	}

	public float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm)
	{
		var diplomaticTermProposal = diplomaticTerm as DiplomaticTermProposal;
		// Any other empire pays nothing; the comparison is by reference and expects the term to be
		// a DiplomaticTermProposal.
		if (diplomaticTermProposal.EmpireWhichProposes != referenceEmpire)
		{
			return 0f;
		}
		// Evaluated from the provider's point of view against the proposed term.
		return this.thirdEmpireCost.GetValueFor(diplomaticTerm.EmpireWhichProvides, diplomaticTermProposal.ProposedTerm);
	}

	public void Deserialize(BinaryReader reader)
	{
		throw new NotSupportedException();
	}

	public void Serialize(BinaryWriter writer)
	{
		throw new NotSupportedException();
	}
}
