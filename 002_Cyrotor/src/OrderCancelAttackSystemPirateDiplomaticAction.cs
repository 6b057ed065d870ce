/*
 * Describes a request to cancel a diplomatic action, identified by the empire that owns the action
 * and a 64-bit action id, and carries a cost that is assigned after construction. Pack writes the
 * base order data, then the two indices, the id and the cost. Unpack reads them back in the same
 * order and with the same widths, so any change to one method must be mirrored in the other.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;
public class OrderCancelAttackSystemPirateDiplomaticAction : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameClient/OrderCancelAttackSystemPirateDiplomaticAction";

    public override StaticString Path
    {
        get
        {
            return OrderCancelAttackSystemPirateDiplomaticAction.AuthenticationPath;
        }
    }
    [Flow(Order.Control.Serialize)]
    public int EmpireIndex
    {
        get;
        private set;
    }
     [Flow(Order.Control.Serialize)]
    public int ActionEmpireIndex
    {
        get;
        private set;
    }
     [Flow(Order.Control.Serialize)]
    public ulong ActionId
    {
        get;
        private set;
    }
    /// <summary>
    /// Marked Update rather than Serialize and publicly settable; the constructor leaves it at 0,
    /// yet Pack still writes it as a 4-byte float.
    /// </summary>
    [Flow(Order.Control.Update)]
    public float Cost
    {
        get;
        set;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EmpireIndex);
        writer.Write(this.ActionEmpireIndex);
        writer.Write(this.ActionId);
        writer.Write(this.Cost);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = reader.ReadInt32();
        this.ActionEmpireIndex = reader.ReadInt32();
        this.ActionId = reader.ReadUInt64();
        this.Cost = reader.ReadSingle();
    }

    /// <summary>
    /// Only the identifying values are taken here; Cost must be set separately before Pack if a
    /// non-zero value is needed.
    /// </summary>
    public OrderCancelAttackSystemPirateDiplomaticAction(int empireIndex, int actionEmpireIndex, ulong actionId)
    {
        this.EmpireIndex = empireIndex;
        this.ActionEmpireIndex = actionEmpireIndex;
        this.ActionId = actionId;
    }
}
