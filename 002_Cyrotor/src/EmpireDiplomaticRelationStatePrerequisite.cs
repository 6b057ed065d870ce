/*
 * Checks the state of the relation that the target empire holds with the checking empire against
 * the configured state name, and reverses the result when Inverted is set.
 */
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;



public class EmpireDiplomaticRelationStatePrerequisite : EmpireDiplomaticRelationPrerequisite
{
    public EmpireDiplomaticRelationStatePrerequisite()
    {
    }


    [XmlAttribute(AttributeName = "State")]
    public string StateName
    {
        get;
        set;
    }


    [XmlIgnore]
    public override string StringValue
    {
        get
        {
            return StateName;
        }
    }


    /// <summary>
    /// With no relation, the result is Inverted itself, so a missing relation counts as not being
    /// in the state. Because == binds tighter than ^, the name comparison runs first; for example,
    /// a matching name with Inverted true gives false.
    /// </summary>
    public override bool Check(Empire empire, Empire targetEmpire)
    {
        DepartmentOfForeignAffairs departmentOfForeignAffairs = targetEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire);
        if (diplomaticRelation == null)
        {
            return this.Inverted;
        }

        return this.Inverted ^ diplomaticRelation.State.Name == (Cyrotor.StaticString)this.StateName;
    }
}
