/*
 * Asks for one or more empires to leave their alliance, with options to destroy an emptied
 * alliance, move relations to a named state and leave wars. The two shorter constructors fill in
 * the remaining options and funnel into the full one. The first turns relation handling and war
 * leaving off and uses an empty state name; the second converts a plain string name and also keeps
 * wars. Pack and Unpack share a fixed field order that differs from the constructor's parameter
 * order.
 */
#region Using Directives

using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderLeaveAlliance : Cyrotor.Unity.Game.Orders.Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"GameClient/OrderLeaveAlliance";

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// empireIndices is a params array, so callers may list indices inline. The array reference is
    /// stored as given, not copied.
    /// </summary>
    public OrderLeaveAlliance(bool destroyAllianceIfEmpty, bool handleRelationStateChanges, Cyrotor.StaticString newRelationStateName, bool leaveWars, params int[] empireIndices)
    {
        this.EmpireIndices = empireIndices;
        this.DestroyAllianceIfEmpty = destroyAllianceIfEmpty;
        this.HandleRelationStateChanges = handleRelationStateChanges;
        this.NewRelationStateName = newRelationStateName;
        this.LeaveWars = leaveWars;
    }

    public OrderLeaveAlliance(bool destroyAllianceIfEmpty, params int[] empireIndices)
        : this(destroyAllianceIfEmpty, false, Cyrotor.StaticString.Empty, false, empireIndices)
    {
    }

    public OrderLeaveAlliance(bool destroyAllianceIfEmpty, bool handleRelationStateChanges, string newRelationStateName, params int[] empireIndices)
        : this(destroyAllianceIfEmpty, handleRelationStateChanges, (Cyrotor.StaticString)newRelationStateName, false, empireIndices)
    {
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public int[] EmpireIndices { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public bool DestroyAllianceIfEmpty { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public bool HandleRelationStateChanges { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public Cyrotor.StaticString NewRelationStateName { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public bool LeaveWars { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Layout: flag, 4-byte count, 4 bytes per index, flag, state name, flag. EmpireIndices must be
    /// non-null.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.DestroyAllianceIfEmpty);
        writer.Write(this.EmpireIndices.Length);
        for (int i = 0; i < this.EmpireIndices.Length; i++)
        {
            writer.Write(this.EmpireIndices[i]);
        }

        writer.Write(this.HandleRelationStateChanges);
        writer.Write(this.NewRelationStateName);
        writer.Write(this.LeaveWars);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.DestroyAllianceIfEmpty = reader.ReadBoolean();
        // The count is validated at 4 bytes per index before the array is allocated; for example,
        // 8 bytes left allows at most 2 indices.
        this.EmpireIndices = new int[ReadCount(reader, sizeof(int))];
        for (int i = 0; i < this.EmpireIndices.Length; i++)
        {
            this.EmpireIndices[i] = reader.ReadInt32();
        }

        this.HandleRelationStateChanges = reader.ReadBoolean();
        this.NewRelationStateName = reader.ReadString();
        this.LeaveWars = reader.ReadBoolean();
    }

    /// <summary>
    /// On a seekable stream, a count larger than the remaining bytes divided by elementSize throws
    /// InvalidDataException before any allocation.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int elementSize)
    {
        int count = reader.ReadInt32();
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
        {
            throw new InvalidDataException("Element count exceeds the remaining data.");
        }

        return count;
    }

    /// <summary>
    /// Returns only the base description; none of this order's own fields appear.
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}", base.ToString());
    }

    #endregion
}
