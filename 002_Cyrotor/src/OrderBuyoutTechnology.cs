/*
 * Asks to buy out a technology for one empire, identified by the id stored in
 * ConstructionGameEntityGUID, paying with a named resource or for free. The first constructor
 * takes an explicit resource and free flag. The id-only constructor uses the literal name
 * "EmpireEmpirePoint". The private string overload forwards with Free set to false. Pack and
 * Unpack use this order: id, cost, free flag, resource name.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBuyoutTechnology : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfScience/OrderBuyoutTechnology";

    public OrderBuyoutTechnology(int empireIndex, ulong constructionGUID, StaticString resourceName, bool forFree = false)
        : base(empireIndex)
    {
        ConstructionGameEntityGUID = (GameEntityGUID)constructionGUID;
        Free = forFree; 
        ResourceName = resourceName;
    }

    public OrderBuyoutTechnology(int empireIndex, ulong constructionGUID)
        : base(empireIndex)
    {
        ConstructionGameEntityGUID = (GameEntityGUID)constructionGUID;
        Free = false;
        // With only an id given, the resource is this literal name and the buyout is not free.
        ResourceName = "EmpireEmpirePoint";
    }

    private OrderBuyoutTechnology(int empireIndex, ulong constructionGUID, string resourceName)
		: this(empireIndex, constructionGUID, (StaticString)resourceName, false) { }

	public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

    public bool Free { get; private set; }

    public StaticString ResourceName { get; private set; }

	public override StaticString Path { get { return OrderBuyoutTechnology.AuthenticationPath; } }

    /// <summary>
    /// BuyoutCost is zero after every constructor and is sent only with whatever value it holds
    /// when Pack runs.
    /// </summary>
    public float BuyoutCost { get; set; }

    public override string ToString()
    {
        return base.ToString() + string.Format(", contruction guid: {0:X8}, resource name : {1}, buyout cost: {2}", ConstructionGameEntityGUID, ResourceName, BuyoutCost);
    }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
        writer.Write(this.BuyoutCost);
        writer.Write(Free);
        writer.Write((string)ResourceName);
    }

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
		this.BuyoutCost = reader.ReadSingle();
        this.Free = reader.ReadBoolean();
        this.ResourceName = reader.ReadString();
    }
}
