/*
 * Asks to buy out a colonized star system from its previous owner empire, paying with a named
 * resource or for free. The public constructor takes the system and old owner objects and keeps
 * only their GUID and index. The private raw-id constructor sets Free to false and the resource to
 * the empire point resource. BuyoutCost is set only through its setter. Pack and Unpack use this
 * order: system GUID, old owner, cost, free flag, resource name.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBuyoutSystem : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderBuyoutSystem";

	/// <summary>
	/// colonizedStarSystem and oldOwner are dereferenced at once, so neither may be null.
	/// </summary>
	public OrderBuyoutSystem(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire oldOwner, StaticString resourceName, bool forFree = false)
		: base(empireIndex)
	{
		ColonizedStarSystemGUID = colonizedStarSystem.GUID;
		OldOwnerEmpireIndex = oldOwner.Index;

	    Free = forFree;
        ResourceName = resourceName;
	}

    private OrderBuyoutSystem(int empireIndex, ulong colonizedStarSystem, int oldOwner)
		: base(empireIndex)
	{
        ColonizedStarSystemGUID = (GameEntityGUID)colonizedStarSystem;
        OldOwnerEmpireIndex = oldOwner;
        Free = false;
        // With raw ids, the resource name comes from
        // DepartmentOfTheTreasury.Resources.EmpireEmpirePoint.
        ResourceName = DepartmentOfTheTreasury.Resources.EmpireEmpirePoint;
    }

    /// <summary>
    /// Guid
    /// </summary>
    [Flow(Control.Input)]
    public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

    public bool Free { get; private set; }

    /// <summary>
    /// Old owner
    /// </summary>
    [Flow(Control.Input)]
    public int OldOwnerEmpireIndex { get; private set; }	

    public StaticString ResourceName { get; private set; }

	public override StaticString Path { get { return OrderBuyoutSystem.AuthenticationPath; } }

	/// <summary>
	/// BuyoutCost starts at zero from every constructor and is sent with whatever value it holds at
	/// Pack time.
	/// </summary>
	public float BuyoutCost { get; set; }

	public override string ToString()
	{
		return base.ToString() + string.Format(", colonized star system guid: {0}, old owner: {1}, resource name: {2}, buyout cost: {3}",ColonizedStarSystemGUID, OldOwnerEmpireIndex, ResourceName, BuyoutCost);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ColonizedStarSystemGUID);
		writer.Write(this.OldOwnerEmpireIndex);
        writer.Write(this.BuyoutCost);
        writer.Write(Free);
        writer.Write((string)ResourceName);
    }

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
		OldOwnerEmpireIndex = reader.ReadInt32();
        this.BuyoutCost = reader.ReadSingle();
		Free = reader.ReadBoolean();
        ResourceName = reader.ReadString();
    }
}
