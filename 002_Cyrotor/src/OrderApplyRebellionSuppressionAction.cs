/*
 * Requests that a named rebellion suppression action be applied to one star system for one empire.
 * The action name and the star system GUID are packed after the base data.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderApplyRebellionSuppressionAction : Order
{
    
    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderApplyRebellionSuppressionAction";

    
    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Control.Local)]
    public StaticString ActionName { get; private set; }

    [Flow(Control.Local)]
    public GameEntityGUID StarSystemGUID { get; private set; }

    public OrderApplyRebellionSuppressionAction(int empireIndex, StaticString actionName, GameEntityGUID starSystemGUID)
        : base(empireIndex)
    {
        this.ActionName = actionName;
        this.StarSystemGUID = starSystemGUID;
    }

    /// <summary>
    /// Takes a plain string and a raw 64-bit id and assigns them directly, relying on conversions
    /// to StaticString and GameEntityGUID rather than chaining to the public constructor.
    /// </summary>
    private OrderApplyRebellionSuppressionAction(int empireIndex, string actionName, ulong starSystemGUID)
        : base(empireIndex)
    {
        this.ActionName = actionName;
        this.StarSystemGUID = starSystemGUID;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.ActionName);
        writer.Write(this.StarSystemGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ActionName = reader.ReadString();
        this.StarSystemGUID = reader.ReadUInt64();
    }
}
