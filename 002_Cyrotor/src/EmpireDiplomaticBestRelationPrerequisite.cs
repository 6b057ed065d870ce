/*
 * Passes when the target empire's best diplomatic relation, as reported by its foreign affairs
 * department, is the one it holds with the checking empire; it has no value string to display.
 */
using System;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;



public class EmpireDiplomaticBestRelationPrerequisite : EmpireDiplomaticRelationPrerequisite
{
    public EmpireDiplomaticBestRelationPrerequisite()
    {
    }


    [XmlIgnore]
    public override string StringValue
    {
        get
        {
            return string.Empty;
        }
    }


    /// <summary>
    /// Compares empire indexes only; the base Inverted flag is not read in this check.
    /// </summary>
    public override bool Check(Empire empire, Empire targetEmpire)
    {
        DepartmentOfForeignAffairs departmentOfForeignAffairs = targetEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        if (departmentOfForeignAffairs.GetBestDiplomaticRelation().OtherEmpireIndex != empire.Index)
        {
            return false;
        }
        return true;
    }
}
