/*
 * Sends a message reference to a list of empires. Pack writes a count-prefixed array of empire
 * indexes followed by the message string. Unpack reads them back in that order and validates the
 * count against the remaining stream length before allocating.
 */
#region Using Directives

using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderInformEmpires : Cyrotor.Unity.Game.Orders.Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"GameServer/OrderInformEmpires";

    #endregion

    #region Constructors and Destructors

    public OrderInformEmpires(int[] empireIndexes, string messageReference)
    {
        this.EmpireIndexes = empireIndexes;
        this.MessageReference = messageReference;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public int[] EmpireIndexes { get; private set; }

    [Order.Flow(Order.Control.Optional | Order.Control.RepeatAllowed)]
    public string MessageReference { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// EmpireIndexes must be non-null, and so must MessageReference, since BinaryWriter rejects a
    /// null string. An empty array is written as a count of 0 and reads back as an empty array.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EmpireIndexes.Length);
        for (int i = 0; i < this.EmpireIndexes.Length; i++)
        {
            writer.Write(this.EmpireIndexes[i]);
        }

        writer.Write(this.MessageReference);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        int length = ReadCount(reader, sizeof(int));
        this.EmpireIndexes = new int[length];
        for (int i = 0; i < this.EmpireIndexes.Length; i++)
        {
            this.EmpireIndexes[i] = reader.ReadInt32();
        }

        this.MessageReference = reader.ReadString();
    }

    /// <summary>
    /// Each index needs 4 bytes, so with 12 bytes left a count above 3 throws InvalidDataException.
    /// A negative count passes this check and then fails when the array is created.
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

    #endregion
}
