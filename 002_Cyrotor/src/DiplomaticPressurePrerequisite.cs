/*
 * Gates a diplomatic contract on how much diplomatic pressure one empire exerts on the other,
 * taking the value from the foreign affairs department of the empire picked by Relation. The
 * contract-aware Check ignores the contract and option and passes straight to the two-empire
 * Check, which compares the value with MinValue and then applies the inherited Inverted flag.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Xml.Serialization;


public class DiplomaticPressurePrerequisite : DiplomaticPrerequisite, IDiplomaticContractStubPrerequisite
{
	public enum RelationType
	{
		/// <summary>
		/// From contract provider to contract recipient.
		/// </summary>
		ProviderToReceiver,

		/// <summary>
		/// From contract recipient to contract provider.
		/// </summary>
		ReceiverToProvider,
	}

	/// <summary>
	/// An absent attribute leaves the enum's first member, ProviderToReceiver, which also matches
	/// the declared default.
	/// </summary>
	[XmlAttribute("Relation"), DefaultValue(RelationType.ProviderToReceiver)]
	public RelationType Relation
	{
		get;
		set;
	}

	[XmlAttribute("MinValue")]
	public float MinValue
	{
		get;
		set;
	}

	#region IDiplomaticContractStubPrerequisite implementation

	public override bool Check(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		return this.Check(empireWhichProvides, empireWhichReceives);
	}

	public bool Check(Empire empireWhichProvides, Empire empireWhichReceives)
	{
		float diplomaticPressure = 0f;
		switch (Relation)
		{
		case RelationType.ProviderToReceiver:
			DepartmentOfForeignAffairs providerForeignAffairs = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
			// An empire without the department fails the check outright, before Inverted is
			// applied, so an inverted prerequisite fails here too.
			if (providerForeignAffairs == null)
			{
				Game.LogError("Empire#{0} has no DepartmentOfForeignAffairs.", empireWhichProvides.Index);
				return false;
			}
			diplomaticPressure = providerForeignAffairs.GetDiplomaticPressureValueTowardEmpire(empireWhichReceives);
			break;
		case RelationType.ReceiverToProvider:
			DepartmentOfForeignAffairs receiverForeignAffairs = empireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
			if (receiverForeignAffairs == null)
			{
				Game.LogError("Empire#{0} has no DepartmentOfForeignAffairs.", empireWhichReceives.Index);
				return false;
			}
			diplomaticPressure = receiverForeignAffairs.GetDiplomaticPressureValueTowardEmpire(empireWhichProvides);
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		// The >= binds tighter than ^, so this is (pressure >= MinValue) XOR Inverted: with
		// MinValue 10, a pressure of 10 or 12 passes, or fails when Inverted is set.
		return diplomaticPressure >= this.MinValue ^ this.Inverted;
	}

	#endregion
}
