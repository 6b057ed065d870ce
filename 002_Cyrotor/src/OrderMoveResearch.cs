/*
 * Asks an empire to move a research construction, identified by GUID, by an index offset. The GUID
 * and the offset are the whole payload and are serialized after the base order data.
 */
#region Using Directives

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

#endregion

public class OrderMoveResearch : Order
{
    #region Constants and Fields

    public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfScience/OrderMoveResearch";

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// indexOffset is stored as given, with no range check here.
    /// </summary>
    public OrderMoveResearch(int empireIndex, GameEntityGUID constructionGuid, int indexOffset) : base(empireIndex)
    {
        this.ConstructionGUID = constructionGuid;
        this.IndexOffset = indexOffset;
    }

    #endregion

    #region Public Properties

    public override Cyrotor.StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public GameEntityGUID ConstructionGUID { get; private set; }

    [Order.Flow(Order.Control.Mandatory | Order.Control.RepeatAllowed)]
    public int IndexOffset { get; private set; }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Layout after the base data: an 8-byte GUID, then a 4-byte offset, read back in the same
    /// order by Unpack.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.ConstructionGUID);
        writer.Write(this.IndexOffset);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ConstructionGUID = reader.ReadUInt64();
        this.IndexOffset = reader.ReadInt32();
    }

    /// <summary>
    /// Gives "&lt;base&gt;: &lt;guid&gt; &lt;offset&gt;"; for example, an offset of -1 shows as
    /// "-1".
    /// </summary>
    public override string ToString()
    {
        return string.Format("{0}: {1} {2}", base.ToString(), this.ConstructionGUID, this.IndexOffset);
    }

    #endregion
}
