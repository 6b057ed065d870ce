/*
 * Requests a population boost for one empire and a named population. The constructor sets only the
 * population name. ResourceName, Cost and Duration stay at their defaults until they are assigned
 * through their public setters, and they are packed with whatever values they hold.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderApplyPopulationBoost : Order
{
    
    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderApplyPopulationBoost";

    
    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Control.Local)]
    public StaticString PopulationName { get; set; }

    [Flow(Control.Local | Control.Server)]
    public StaticString ResourceName { get; set; }

    [Flow(Control.Local | Control.Server)]
    public float Cost { get; set; }

    [Flow(Control.Local | Control.Server)]
    public int Duration { get; set; }

    public OrderApplyPopulationBoost(int empireIndex, StaticString populationName)
        : base(empireIndex)
    {
        this.PopulationName = populationName;
    }

    /// <summary>
    /// Accepts a plain string and converts it to the population name before delegating to the
    /// public constructor.
    /// </summary>
    private OrderApplyPopulationBoost(int empireIndex, string assimilatedPopulationAffinity)
        : this(empireIndex, (StaticString)assimilatedPopulationAffinity)
    {
        // Empty.
    }

    /// <summary>
    /// The stream order is population name, resource name, float cost, then Int32 duration. Unpack
    /// reads the same sequence.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.PopulationName);
        writer.Write(this.ResourceName);
        writer.Write(this.Cost);
        writer.Write(this.Duration);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.PopulationName = reader.ReadString();
        this.ResourceName = reader.ReadString();
        this.Cost = reader.ReadSingle();
        this.Duration = reader.ReadInt32();
    }

    /// <summary>
    /// Reports the empire index and the population, but not the resource, cost or duration.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}, EmpireIndex: {1}, Population: {2}", base.ToString(), this.EmpireIndex, this.PopulationName);
    }
}
