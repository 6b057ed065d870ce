/*
 * Asks for an empire, described by a WarEmpireDescriptor, to join a war instance in a given role.
 * Pack writes the war instance GUID, the role as one byte, and then lets the descriptor pack
 * itself. Unpack reads the same sequence and rebuilds the descriptor through the static
 * WarEmpireDescriptor.Unpack.
 */
#region Using Directives

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderJoinWarInstance : Cyrotor.Unity.Game.Orders.Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"GameServer/OrderJoinWarInstance";

    #endregion

    #region Constructors and Destructors

    public OrderJoinWarInstance(GameEntityGUID warInstanceGuid, WarEmpireDescriptor empireDescriptor, WarGroup.Role role)
    {
        this.WarInstanceGUID = warInstanceGuid;
        this.EmpireDescriptor = empireDescriptor;
        this.Role = role;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public GameEntityGUID WarInstanceGUID { get; private set; }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public WarEmpireDescriptor EmpireDescriptor { get; private set; }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public WarGroup.Role Role { get; private set; }

    #endregion

    #region Public Methods and Operators

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.WarInstanceGUID);
        // Role is narrowed to a byte, so only role values from 0 to 255 survive the round trip.
        writer.Write((byte)this.Role);
        // EmpireDescriptor must be non-null, and what it writes must match what
        // WarEmpireDescriptor.Unpack reads, since it is the last field.
        this.EmpireDescriptor.Pack(writer);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.WarInstanceGUID = reader.ReadUInt64();
        this.Role = (WarGroup.Role)reader.ReadByte();
        this.EmpireDescriptor = WarEmpireDescriptor.Unpack(reader);
    }

    /// <summary>
    /// The descriptor and role appear in the text through their own ToString output.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}: WarInstance#{1} Empire#{2} {3}", base.ToString(), this.WarInstanceGUID, this.EmpireDescriptor, this.Role);
    }

    #endregion
}
