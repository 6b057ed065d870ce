/*
 * Requests that a count of time bubbles of one definition be added to an empire's stock. The
 * definition name and an Int32 count are packed after the base order data.
 */
using Cyrotor;
using System.IO;

public class OrderAddTimeBubbleStock : Order
{
    
    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderAddTimeBubbleStock";

    
    public override StaticString Path { get { return AuthenticationPath; } }

    [Flow(Control.Local)]
    public int Count { get; private set; }

    [Flow(Control.Local)]
    public StaticString DefinitionName { get; private set; }

    public OrderAddTimeBubbleStock(int empireIndex, StaticString definitionName, int count) : base(empireIndex)
    {
        this.DefinitionName = definitionName;
        this.Count = count;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.DefinitionName);
        writer.Write(this.Count);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.DefinitionName = reader.ReadString();
        this.Count = reader.ReadInt32();
    }

    /// <summary>
    /// Appends the payload to the base order's text, giving output such as "&lt;base&gt;,
    /// DefinitionName: X, Count: 3".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}, DefinitionName: {1}, Count: {2}", base.ToString(), this.DefinitionName, this.Count);
    }
}
