/*
 * Packs a coordination request: the empire that asks, the request type, a galaxy position and a
 * free-text message. It also packs the GUID of the created request, which starts at its default.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Places a coordination request of an empire on the map. The server gives it its GUID.
/// </summary>
public class OrderCreateCoordinationRequest : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderCreateCoordinationRequest");

    /// <summary>
    /// No empire index goes to the base constructor; the index lives in this class's own
    /// EmpireIndex property.
    /// </summary>
    public OrderCreateCoordinationRequest(int empireIndex, CoordinationRequest.CoordinationRequestType requestType, GalaxyPosition galaxyPosition, string message)
    {
        this.EmpireIndex = empireIndex;
        this.RequestType = requestType;
        this.GalaxyPosition = galaxyPosition;
        this.Message = message;
    }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public int EmpireIndex { get; private set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public CoordinationRequest.CoordinationRequestType RequestType { get; private set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public GalaxyPosition GalaxyPosition { get; private set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public string Message { get; private set; }

    /// <summary>
    /// Not set by the constructor; it is packed anyway, so a value set later goes out with the
    /// order.
    /// </summary>
    public GameEntityGUID CoordinationRequestGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EmpireIndex);
        writer.Write((int)this.RequestType);
        // The position goes out as X then Y; Unpack passes the two reads to the GalaxyPosition
        // constructor in that order, because C# evaluates arguments from left to right.
        writer.Write(this.GalaxyPosition.X);
        writer.Write(this.GalaxyPosition.Y);
        // A null message is written as empty, so after a round trip Message is never null.
        writer.Write(this.Message ?? string.Empty);
        writer.Write((ulong)this.CoordinationRequestGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = reader.ReadInt32();
        this.RequestType = (CoordinationRequest.CoordinationRequestType)reader.ReadInt32();
        this.GalaxyPosition = new GalaxyPosition(reader.ReadSingle(), reader.ReadSingle());
        this.Message = reader.ReadString();
        // Written as ulong and cast back from ReadUInt64.
        this.CoordinationRequestGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    public override string ToString()
    {
        return string.Format("{0}; EmpireIndex {1}; RequestType {2}; GalaxyPosition {3}; RequestGUID {4}", base.ToString(), this.EmpireIndex, this.RequestType, this.GalaxyPosition, this.CoordinationRequestGUID);
    }
}
