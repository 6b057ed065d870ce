/*
 * Asks for a number of representatives with a given population affinity to be added to a named
 * politics for one empire. The payload is two names and an Int32 count, written after the base
 * order data.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderAddRepresentatives : Order
{
    
    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderAddRepresentatives";

    
    public override StaticString Path { get { return AuthenticationPath; } }

    [Flow(Control.Local)]
    public StaticString PoliticsName { get; private set; }

    [Flow(Control.Local)]
    public StaticString PopulationAffinity { get; private set; }

    [Flow(Control.Local)]
    public int Count { get; private set; }

    public OrderAddRepresentatives(int empireIndex, StaticString politicsName, StaticString populationAffinity, int count)
        : base(empireIndex)
    {
        this.PoliticsName = politicsName;
        this.PopulationAffinity = populationAffinity;
        this.Count = count;
    }

    /// <summary>
    /// This field order is the layout Unpack reads back: politics name, then affinity, then count.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.PoliticsName);
        writer.Write(this.PopulationAffinity);
        writer.Write(this.Count);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.PoliticsName = reader.ReadString();
        this.PopulationAffinity = reader.ReadString();
        this.Count = reader.ReadInt32();
    }
}
