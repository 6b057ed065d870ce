/*
 * Fixed-value diplomatic cost that is charged to one party of a term, chosen by Responsible, and
 * can be read from XML or from a binary stream.
 */
#region

using System;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;

#endregion

public class DiplomaticCost : IDiplomaticCost, IBinarySerializable
{
	public DiplomaticCost()
	{

	}

	private DiplomaticCost(DiplomaticCostResponsible responsible, StaticString resourceName, float value)
	{
		this.Responsible = responsible;
		this.ResourceName = resourceName;
		this.Value = value;
	}

	#region IDiplomaticCost Members

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlAttribute("Responsible")]
	public DiplomaticCostResponsible Responsible { get; set; }

	[XmlText]
	public float Value { get; set; }

	/// <summary>
	/// String view of ResourceName, used by the XML attribute and by both binary read and write.
	/// </summary>
	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	public IDiplomaticCost Clone()
	{
		return new DiplomaticCost(this.Responsible, this.ResourceName, this.Value);
	}

	/// <summary>
	/// Reads a byte, a string and a single in the same order Serialize writes them.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.Responsible = (DiplomaticCostResponsible)reader.ReadByte();
		this.XmlSerializableResourceName = reader.ReadString();
		this.Value = reader.ReadSingle();
	}
	/// <summary>
	/// Virtual; this version returns Value whatever the relation.
	/// </summary>
	public virtual float GetValue(DiplomaticRelation diplomaticRelation)
	{
		return this.Value;
	}

	public float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm)
	{
		if (referenceEmpire == null)
		{
			throw new ArgumentNullException("referenceEmpire");
		}

		if (diplomaticTerm == null)
		{
			throw new ArgumentNullException("diplomaticTerm");
		}

		return this.GetValueFor(referenceEmpire, diplomaticTerm.EmpireWhichProposes, diplomaticTerm.EmpireWhichProvides, diplomaticTerm.EmpireWhichReceives);
	}

	/// <summary>
	/// Returns GetValue for the relation with the other party only when the reference empire is the
	/// one Responsible names, otherwise 0, and never less than 0. With Responsible set to
	/// EmpireWhichReceives, a reference empire that only proposes pays 0; a Value of -3 from the
	/// responsible side becomes 0.
	/// </summary>
	public float GetValueFor(Empire referenceEmpire, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		if (referenceEmpire == null)
		{
			throw new ArgumentNullException("referenceEmpire");
		}

		// The counterpart is the receiver when the reference empire provides, and the provider in
		// every other case, including when the reference empire only proposes.
		var otherEmpire = (referenceEmpire.Index == empireWhichProvides.Index) ? empireWhichReceives : empireWhichProvides;

		var departmentOfForeignAffairs = referenceEmpire.GetAgency<DepartmentOfForeignAffairs>();
		var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
		float value = 0f;
		if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProposes && referenceEmpire.Index == empireWhichProposes.Index)
		{
			value = GetValue(diplomaticRelation);
		}
		else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides && referenceEmpire.Index == empireWhichProvides.Index)
		{
			value = GetValue(diplomaticRelation);
		}
		else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichReceives && referenceEmpire.Index == empireWhichReceives.Index)
		{
			value = GetValue(diplomaticRelation);
		}
		return Math.Max(0f, value);
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write((byte)this.Responsible);
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.Value);
	}

	#endregion
}
