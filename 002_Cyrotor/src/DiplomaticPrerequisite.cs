/*
 * Decides whether a diplomatic term may apply between a providing and a receiving empire; this
 * file holds the base rule and one concrete rule. The base class carries XML-bound settings.
 * Inverted flips a rule's result, and Flags is stored as one attribute. XmlText is the element
 * text that subclasses override. DiplomaticRelationStatePrerequisite reads that text as a relation
 * state name and compares it with the current relation, seen from the side named by Responsible.
 */
using System.Text;
using Cyrotor;

public abstract class DiplomaticPrerequisite : IDiplomaticPrerequisite
{
	protected DiplomaticPrerequisite()
	{
		this.Inverted = false;
	}

	public abstract bool Check(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, global::Empire empireWhichProvides, global::Empire empireWhichReceives);

	[System.Xml.Serialization.XmlIgnore]
	public string[] Flags { get; set; }

	[System.ComponentModel.DefaultValue(false)]
	[System.Xml.Serialization.XmlAttribute]
	public bool Inverted { get; set; }

	[System.Xml.Serialization.XmlAttribute("Flags")]
	public string XmlSerializableFlags
	{
		get
		{
			// Null and empty Flags both write an empty string, and reading it back gives a
			// zero-length array, so null does not survive a round trip.
			if (this.Flags == null || this.Flags.Length == 0)
			{
				return string.Empty;
			}

			if (this.Flags.Length == 1)
			{
				return this.Flags[0];
			}

			StringBuilder stringBuilder = new StringBuilder();
			// Entries are joined with the first separator only and no trailing separator, for
			// example three flags give A, sep, B, sep, C.
			for (int i = 0; i < this.Flags.Length; i++)
			{
				stringBuilder.Append(this.Flags[i]);
				if (i < this.Flags.Length - 1)
				{
					stringBuilder.Append(Cyrotor.String.Separators[0]);
				}
			}

			return stringBuilder.ToString();
		}
		set
		{
			// Reading splits on every separator in Cyrotor.String.Separators, not only the first
			// one used when writing.
			this.Flags = string.IsNullOrEmpty(value) ? new string[0] : value.Split(Cyrotor.String.Separators);
		}
	}

	[System.Xml.Serialization.XmlIgnore]
	public virtual string XmlText { get; set; }
}

public class DiplomaticRelationStatePrerequisite : DiplomaticPrerequisite, IDiplomaticRelationPrerequisite, IDiplomaticContractStubPrerequisite, ISimpleDiplomaticPrerequisite
{
	public DiplomaticRelationStatePrerequisite() : base()
	{
		// This matches the DefaultValue below, so an omitted attribute yields the same value the
		// constructor sets.
		this.Responsible = DiplomaticCostResponsible.EmpireWhichProvides;
	}

	[System.Xml.Serialization.XmlAttribute("Responsible")]
	[System.ComponentModel.DefaultValue(DiplomaticCostResponsible.EmpireWhichProvides)]
	public DiplomaticCostResponsible Responsible { get; set; }

	[System.Xml.Serialization.XmlIgnore]
	public StaticString DiplomaticRelationState { get; protected set; }

	[System.Xml.Serialization.XmlText]
	public override string XmlText
	{
		get
		{
			return this.DiplomaticRelationState;
		}
		set
		{
			this.DiplomaticRelationState = value;
		}
	}

	public bool Check(Empire empireWhichProvides, Empire empireWhichReceives)
	{
		Game.Assert(empireWhichProvides != null && empireWhichReceives != null);
		DiplomaticRelation diplomaticRelation = null;
		// With provider responsibility, the provider's department looks up its relation to the
		// receiver. Otherwise the receiver's department looks up its relation to the provider.
		if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides)
		{
			var departmentOfForeignAffairs = empireWhichProvides.GetAgency<global::DepartmentOfForeignAffairs>();
			Game.Assert(departmentOfForeignAffairs != null);

			diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empireWhichReceives);
		}
		else
		{
			var departmentOfForeignAffairs = empireWhichReceives.GetAgency<global::DepartmentOfForeignAffairs>();
			Game.Assert(departmentOfForeignAffairs != null);

			diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empireWhichProvides);
		}

		// A relation with no state fails even when Inverted is set.
		if (diplomaticRelation.State == null)
		{
			return false;
		}

		// With Inverted false the check passes when the state names match. With Inverted true it
		// passes when they differ.
		return this.Inverted ^ (diplomaticRelation.State.Name == this.DiplomaticRelationState);
	}

	public override bool Check(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		// The contract and option are not consulted; only the two empires matter.
		return Check(empireWhichProvides, empireWhichReceives);
	}
}
