/*
 * Asks for the empire at a given index to join the entity identified by GUID. It calls the
 * parameterless base constructor, so the empire index lives in its own property and is serialized
 * after the GUID.
 */
#region Using Directives

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderJoinAlliance : Cyrotor.Unity.Game.Orders.Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"GameServer/OrderJoinAlliance";

    #endregion

    #region Constructors and Destructors

    public OrderJoinAlliance(GameEntityGUID guid, int empireIndex)
    {
        this.GUID = guid;
        this.EmpireIndex = empireIndex;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public GameEntityGUID GUID { get; private set; }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public int EmpireIndex { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Writes the GUID as 8 bytes and then the 4-byte index; Unpack reads them in the same order.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.GUID);
        writer.Write(this.EmpireIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.GUID = reader.ReadUInt64();
        this.EmpireIndex = reader.ReadInt32();
    }

    /// <summary>
    /// Produces text like "&lt;base&gt;: #&lt;guid&gt; Empire#&lt;index&gt;"; for example, index 2
    /// gives "Empire#2".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}: #{1} Empire#{2}", base.ToString(), this.GUID, this.EmpireIndex);
    }

    #endregion
}
