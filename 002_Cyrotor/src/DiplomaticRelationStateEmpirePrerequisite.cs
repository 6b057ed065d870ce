/*
 * Checks a diplomatic contract by running a list of XML-configured prerequisites against a context
 * picked by Responsible. That context is either one of the two empires itself, or the simulation
 * object that one empire's foreign affairs department keeps for its relation with the other. Check
 * selects the context, and CheckPrerequisites runs the prerequisites against it and requires all
 * of them to pass. The result is flipped when Inverted is set, and Flags round-trips through
 * XmlSerializableFlags as a single attribute string.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;


public class DiplomaticRelationStateEmpirePrerequisite : IDiplomaticPrerequisite
{
	public enum PrerequisiteResponsible
	{
		EmpireWhichProvides,
		EmpireWhichReceives,
		RelationOfEmpireWhichProvides,
		RelationOfEmpireWhichReceives,
	}

    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    public Prerequisite[] Prerequisites
    {
        get;
        set;
    }

    [XmlIgnore]
    public string[] Flags
    {
        get;
        set;
    }

    /// <summary>
    /// Joins Flags with the first entry of the separator list and splits on any entry, so
    /// {"A","B","C"} becomes A, separator, B, separator, C. A null or empty array serialises as an
    /// empty string, and reading an empty string yields an empty array rather than null.
    /// </summary>
    [XmlAttribute("Flags")]
    public string XmlSerializableFlags
    {
        get
        {
            if (this.Flags == null || this.Flags.Length == 0)
            {
                return string.Empty;
            }
            if (this.Flags.Length == 1)
            {
                return this.Flags[0];
            }
            StringBuilder stringBuilder = new StringBuilder();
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
            this.Flags = string.IsNullOrEmpty(value) ? new string[0] : value.Split(Cyrotor.String.Separators);
        }
    }

    [XmlAttribute, DefaultValue(false)]
    public bool Inverted
    {
        get;
        set;
    }

	[XmlAttribute("Responsible")]
	public DiplomaticRelationStateEmpirePrerequisite.PrerequisiteResponsible Responsible
	{
		get;
		set;
	}

	public bool Check(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		bool prerequisitesMet = false;
		switch (this.Responsible)
		{
		case PrerequisiteResponsible.EmpireWhichProvides:
			prerequisitesMet = this.CheckPrerequisites(empireWhichProvides);
			break;
		case PrerequisiteResponsible.EmpireWhichReceives:
			prerequisitesMet = this.CheckPrerequisites(empireWhichReceives);
			break;
		// Relation cases look up the named empire's department and take its per-relation object
		// keyed by the other empire's Index, asserting that both exist.
		case PrerequisiteResponsible.RelationOfEmpireWhichProvides:
			{
				DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull(departmentOfForeignAffairs);
				SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(empireWhichReceives.Index);
				Game.AssertNotNull(diplomaticEmpireSimulationObject);
				prerequisitesMet = this.CheckPrerequisites(diplomaticEmpireSimulationObject);
				break;
			}
		case PrerequisiteResponsible.RelationOfEmpireWhichReceives:
			{
				DepartmentOfForeignAffairs receiverForeignAffairs = empireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull(receiverForeignAffairs);
				SimulationObjectWrapper receiverRelation = receiverForeignAffairs.GetDiplomaticEmpireSimulationObject(empireWhichProvides.Index);
				Game.AssertNotNull(receiverRelation);
				prerequisitesMet = this.CheckPrerequisites(receiverRelation);
				break;
			}
		default:
			throw new ArgumentOutOfRangeException("location");
		}
		// Inverted flips every outcome, including the false returned for a null context.
		return this.Inverted ^ prerequisitesMet;
	}

	private bool CheckPrerequisites(SimulationObjectWrapper context)
	{
		if (context == null)
		{
			Diagnostics.LogError("DiplomaticRelationStateEmpirePrerequisite: context empire is null.");
			return false;
		}
		
		// With no prerequisites, any non-null context satisfies the check.
		if (this.Prerequisites == null || this.Prerequisites.Length == 0)
		{
			return true;
		}
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext(context);
		// The wrapped simulation object is registered under the interpreter's context name so the
		// prerequisites can resolve it by that name.
		prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, context.SimulationObject);
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			// Stops at the first failing prerequisite; later ones are not evaluated.
			if (!this.Prerequisites[i].Check(prerequisiteContext))
			{
				return false;
			}
		}
		return true;
	}
}
