/*
 * Asks an empire to move a construction, within a context entity, to a position given as a base
 * (begin, current or end) plus an offset. The shorter constructor measures the offset from the
 * beginning. Pack writes both GUIDs, then the offset, then the base as a byte, and Unpack reads
 * them in that order.
 */
#region Using Directives

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderMoveConstruction : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = (Cyrotor.StaticString)"DepartmentOfIndustry/OrderMoveConstruction";

    #endregion

    #region Constructors and Destructors

    public OrderMoveConstruction(int empireIndex, GameEntityGUID contextGuid, GameEntityGUID constructionGuid, Base indexBase, int indexOffset) : base(empireIndex)
    {
        this.ContextGUID = contextGuid;
        this.ConstructionGUID = constructionGuid;
        this.IndexBase = indexBase;
        this.IndexOffset = indexOffset;
    }

    /// <summary>
    /// Equivalent to the full constructor with Base.Begin, so index is an offset from the start.
    /// </summary>
    public OrderMoveConstruction(int empireIndex, GameEntityGUID contextGuid, GameEntityGUID constructionGuid, int index) : this(empireIndex, contextGuid, constructionGuid, Base.Begin, index)
    {
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public GameEntityGUID ContextGUID { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public GameEntityGUID ConstructionGUID { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public Base IndexBase { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public int IndexOffset { get; private set; }

    #endregion

    #region Public Methods and Operators

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.ContextGUID);
        writer.Write(this.ConstructionGUID);
        // The offset is written before the base, the reverse of the constructor's order, and
        // Unpack must follow this byte order.
        writer.Write(this.IndexOffset);
        writer.Write((byte)this.IndexBase);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ContextGUID = reader.ReadUInt64();
        this.ConstructionGUID = reader.ReadUInt64();
        this.IndexOffset = reader.ReadInt32();
        this.IndexBase = (Base)reader.ReadByte();
    }

    /// <summary>
    /// Lists context, construction, base name and offset separated by spaces; for example, an
    /// end-based offset of 2 ends in "End 2".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}: {1} {2} {3} {4}", base.ToString(), this.ContextGUID, this.ConstructionGUID, this.IndexBase, this.IndexOffset);
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// Backed by a byte to match the single byte Pack writes for IndexBase.
    /// </summary>
    public enum Base : byte
    {
        Begin = 0,

        Current = 1,

        End = 2,
    }

    #endregion
}
