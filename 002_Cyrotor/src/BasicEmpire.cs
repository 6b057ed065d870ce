/*
 * Empire that sets up its standard government agencies when its agencies are created.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class BasicEmpire : Empire
{
    public BasicEmpire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex) : base(guid, name, faction, colorIndex)
    {
    }

    protected BasicEmpire()
    {
    }

    /// <summary>
    /// The base agencies are created first, then eight departments. DepartmentOfTransportation
    /// looks up the defense and labour departments when it initializes, and both are added here.
    /// </summary>
    protected override void CreateAgencies()
    {
        base.CreateAgencies();
        base.AddAgency(new DepartmentOfDefense(this));
        base.AddAgency(new DepartmentOfForeignAffairs(this));
        base.AddAgency(new DepartmentOfIndustry(this));
        base.AddAgency(new DepartmentOfLabour(this));
        base.AddAgency(new DepartmentOfTheInterior(this));
        base.AddAgency(new DepartmentOfTheTreasury(this));
        base.AddAgency(new DepartmentOfTransportation(this));
        base.AddAgency(new DepartmentOfEducation(this));
    }
}
