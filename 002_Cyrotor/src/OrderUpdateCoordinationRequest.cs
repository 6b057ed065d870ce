/*
 * Edits an existing coordination request for an empire, giving it a new galaxy position and a new
 * message. Every constructor fills the same four properties. Pack writes the empire index, the
 * request GUID, the X and Y coordinates as floats, and the message, and Unpack reads them back in
 * that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;

public class OrderUpdateCoordinationRequest : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderUpdateCoordinationRequest");

    /// <summary>
    /// Asserts that the request is not null before its GUID is read. newMessage must be non-null
    /// for Pack to succeed, because BinaryWriter.Write rejects a null string.
    /// </summary>
    public OrderUpdateCoordinationRequest(int empireIndex, CoordinationRequest request, GalaxyPosition newGalaxyPosition, string newMessage)
    {
        this.EmpireIndex = empireIndex;
        Gui.AssertNotNull(request);
        this.CoordinationRequestGUID = request.GUID;
        NewGalaxyPosition = newGalaxyPosition;
        NewMessage = newMessage;
    }

    /// <summary>
    /// Delegates with string.Empty, so this overload always has a non-null message.
    /// </summary>
    public OrderUpdateCoordinationRequest(int empireIndex, ulong guid, float galaxyPositionX, float galaxyPositionY)
        : this(empireIndex, guid, galaxyPositionX, galaxyPositionY, string.Empty)
    {
    }

    /// <summary>
    /// Rebuilds the position from raw coordinates and casts the raw GUID.
    /// </summary>
    public OrderUpdateCoordinationRequest(int empireIndex, ulong guid, float galaxyPositionX, float galaxyPositionY, string message)
    {
        this.EmpireIndex = empireIndex;
        this.CoordinationRequestGUID = (GameEntityGUID)guid;
        this.NewGalaxyPosition = new GalaxyPosition(galaxyPositionX, galaxyPositionY);
        this.NewMessage = message;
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
    public string NewMessage { get; private set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public GalaxyPosition NewGalaxyPosition { get; private set; }

    [Order.Flow(Order.Control.ClientReadOnly)]
    public GameEntityGUID CoordinationRequestGUID { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.EmpireIndex);
        writer.Write((ulong)this.CoordinationRequestGUID);
        // Position travels as two floats, X first and then Y.
        writer.Write(this.NewGalaxyPosition.X);
        writer.Write(this.NewGalaxyPosition.Y);
        writer.Write(this.NewMessage); 
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EmpireIndex = reader.ReadInt32();
        this.CoordinationRequestGUID = (GameEntityGUID)reader.ReadUInt64();
        // C# evaluates arguments left to right, so the first ReadSingle supplies X and the second
        // supplies Y, matching the write order in Pack.
        this.NewGalaxyPosition = new GalaxyPosition(reader.ReadSingle(), reader.ReadSingle());
        this.NewMessage = reader.ReadString();
    }

    public override string ToString()
    {
        return string.Format("{0}; EmpireIndex {1}; RequestGUID {2}; GalaxyPosition {3}; NewMessage {4}", base.ToString(), this.EmpireIndex, this.CoordinationRequestGUID, this.NewGalaxyPosition, NewMessage);
    }
}
