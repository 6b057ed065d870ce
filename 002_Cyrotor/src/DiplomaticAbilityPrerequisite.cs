/*
 * Defines an XML-loaded prerequisite that passes when a diplomatic relation between the two
 * empires has the ability named in the element text, with the result flipped by Inverted. The
 * TargetRelation attribute picks whether the provider's or the receiver's view of the relation is
 * read.
 */
using System.Xml.Serialization;
using Cyrotor;

public class DiplomaticAbilityPrerequisite : DiplomaticPrerequisite, IDiplomaticRelationPrerequisite, ISimpleDiplomaticPrerequisite
{
	[XmlIgnore]
	public virtual StaticString DiplomaticAbilityName { get; protected set; }

	/// <summary>
	/// The element text is stored in DiplomaticAbilityName and read back from it in both
	/// directions.
	/// </summary>
	[XmlText]
	public override string XmlText
	{
		get
		{
			return DiplomaticAbilityName;
		}
		set
		{
			DiplomaticAbilityName = value;
		}
	}

	[XmlAttribute("TargetRelation")]
	public PrerequisiteTargetRelation TargetRelation { get; set; }

	/// <summary>
	/// Sets ProviderToReceiver as the value used when the attribute is absent.
	/// </summary>
	public DiplomaticAbilityPrerequisite()
	{
		TargetRelation = PrerequisiteTargetRelation.ProviderToReceiver;
	}

	/// <summary>
	/// The result is Inverted XOR HasAbility: an inverted check on a relation that has the ability
	/// gives true^true = false. Any other TargetRelation logs an error and returns false, whatever
	/// Inverted says.
	/// </summary>
	public bool Check(Empire empireWhichProvides, Empire empireWhichReceives)
	{
		if (TargetRelation == PrerequisiteTargetRelation.ProviderToReceiver)
		{
			DepartmentOfForeignAffairs providerForeignAffairs = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
			DiplomaticRelation providerRelation = providerForeignAffairs.GetDiplomaticRelation(empireWhichReceives);
			return base.Inverted ^ providerRelation.HasAbility(DiplomaticAbilityName);
		}
		if (TargetRelation == PrerequisiteTargetRelation.ReceiverToProvider)
		{
			DepartmentOfForeignAffairs receiverForeignAffairs = empireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
			DiplomaticRelation receiverRelation = receiverForeignAffairs.GetDiplomaticRelation(empireWhichProvides);
			return base.Inverted ^ receiverRelation.HasAbility(DiplomaticAbilityName);
		}
		Diagnostics.LogError("Invalid RelationTarget.");
		return false;
	}

	/// <summary>
	/// The contract and option are ignored; only the two empires matter.
	/// </summary>
	public override bool Check(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		return Check(empireWhichProvides, empireWhichReceives);
	}
}
