/*
 * Passes when a minor target empire holds at least Value relation points toward a major checking
 * empire; StringValue shows that threshold.
 */
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;


public class EmpireDiplomaticRelationPointsPrerequisite : EmpireDiplomaticRelationPrerequisite
{
    public EmpireDiplomaticRelationPointsPrerequisite()
    {
    }


    [XmlAttribute(AttributeName = "Value")]
    public float Value
    {
        get;
        set;
    }


    [XmlIgnore]
    public override string StringValue
    {
        get
        {
            return Value.ToString();
        }
    }


    /// <summary>
    /// The as casts yield null when the empires are of the wrong kinds, which the asserts check.
    /// The comparison includes the threshold: with Value 50, 50 points pass and 49.9 fail. Inverted
    /// is not applied here.
    /// </summary>
    public override bool Check(Empire empire, Empire targetEmpire)
    {
        MinorEmpire minorEmpire = targetEmpire as MinorEmpire;
        Game.AssertNotNull(minorEmpire);

        MajorEmpire majorEmpire = empire as MajorEmpire;
        Game.AssertNotNull(majorEmpire);

        DepartmentOfForeignAffairs departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        float minorRelationPoints = departmentOfForeignAffairs.GetMinorRelationPoints(majorEmpire);
        return minorRelationPoints >= this.Value;
    }
}
