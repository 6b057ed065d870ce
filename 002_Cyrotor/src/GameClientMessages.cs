/*
 * Network messages a game client sends or receives, each tagged with its GameClientMessageID
 * through the base constructor. Every type writes its own fields after the base fields in Pack and
 * reads them back in Unpack in the same order and with the same widths, so the two methods of a
 * type must change together. A parameterless constructor gives an empty message for Unpack to
 * fill. An order travels as its assembly-qualified type name followed by the order's own packed
 * data.
 */
using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;

public class GameClientAuthTicketMessage : GameClientMessage
{
	public GameClientAuthTicketMessage() : base(GameClientMessageID.AuthTicket)
	{ }

	public GameClientAuthTicketMessage(byte[] ticket, uint length) : base(GameClientMessageID.AuthTicket)
	{
		this.Ticket = ticket;
		this.Length = length;
	}

	public byte[] Ticket { get; set; }

	public uint Length { get; set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Length);
		// Only the first Length bytes of Ticket are sent; if Length exceeds the array,
		// BinaryWriter throws ArgumentException.
		writer.Write(this.Ticket, 0, (int)this.Length);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Length = reader.ReadUInt32();
		// A zero length yields an empty array, never null.
		this.Ticket = this.Length > 0U ? reader.ReadBytes((int)this.Length) : new byte[0];
	}
}

public class GameClientDiagnosticsInfoMessage : GameClientMessage
{
	public GameClientDiagnosticsInfoMessage()
		: base(GameClientMessageID.GameDiagnosticsInfo)
	{ }

	public GameClientDiagnosticsInfoMessage(int turn, DumpingMethod dumpingMethod, string checksum)
		: base(GameClientMessageID.GameDiagnosticsInfo)
	{
		this.Turn = turn;
		this.Checksum = checksum;
		this.DumpingMethod = dumpingMethod;
	}

	public int Turn { get; private set; }

	public DumpingMethod DumpingMethod { get; private set; }

	public string Checksum { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Turn travels as a 16-bit value, so only turns from -32768 to 32767 survive the round
		// trip; 40000 comes back as -25536.
		writer.Write((short)this.Turn);
		writer.Write((byte)this.DumpingMethod);
		// BinaryWriter writes the string with a length prefix and throws on a null Checksum.
		writer.Write(this.Checksum);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Turn = reader.ReadInt16();
		this.DumpingMethod = (DumpingMethod)reader.ReadByte();
		this.Checksum = reader.ReadString();
	}
}

public class GameClientDownloadDumpFailureMessage : GameClientMessage
{
	public GameClientDownloadDumpFailureMessage()
		: base(GameClientMessageID.DumpDownloadFailure)
	{ }
}

public class GameClientDownloadDumpResponseMessage : GameClientMessage
{
	public GameClientDownloadDumpResponseMessage()
		: base(GameClientMessageID.DumpDownloadResponse)
	{ }

	public GameClientDownloadDumpResponseMessage(string filename, long uncompressedLength, byte[] buffer)
		: base(GameClientMessageID.DumpDownloadResponse)
	{
		this.Filename = filename;
		this.UncompressedLength = uncompressedLength;
		// The length comes from the buffer, so a null buffer throws here.
		this.Length = buffer.Length;
		this.Buffer = buffer;
	}

	public string Filename { get; private set; }

	public byte[] Buffer { get; private set; }

	public long UncompressedLength { get; private set; }

	private int Length { get; set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Filename);
		writer.Write(this.UncompressedLength);
		// The explicit Int32 length goes before the raw bytes because Write(byte[]) writes no
		// length of its own.
		writer.Write(this.Length);
		writer.Write(this.Buffer);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Filename = reader.ReadString();
		this.UncompressedLength = reader.ReadInt64();
		this.Length = reader.ReadInt32();
		// ReadBytes returns fewer bytes than asked when the stream ends early.
		this.Buffer = reader.ReadBytes(this.Length);
	}
}

public class GameClientDownloadGameMessage : GameClientMessage
{
	public enum SaveType : byte
	{
		InitialGameState,
		LastAutoSave,
		OnUserRequest,
		Victory,
	}

	public GameClientDownloadGameMessage()
		: base(GameClientMessageID.DownloadGame)
	{
		this.RequestedSaveType = SaveType.InitialGameState;
		// Title starts empty rather than null, because Pack writes it with
		// BinaryWriter.Write(string), which rejects null.
		this.Title = string.Empty;
	}

	public GameClientDownloadGameMessage(SaveType requestedSaveType, string title = "")
		: base(GameClientMessageID.DownloadGame)
	{
		this.RequestedSaveType = requestedSaveType;
		this.Title = title;
	}

	public SaveType RequestedSaveType { get; set; }
	public string Title { get; set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// SaveType is byte-backed, so it travels as a single byte.
		writer.Write((byte)this.RequestedSaveType);
		writer.Write(this.Title);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.RequestedSaveType = (SaveType)reader.ReadByte();
		this.Title = reader.ReadString();
	}
}

public class GameClientInitiateConnectionMessage : GameClientMessage
{
	public GameClientInitiateConnectionMessage()
		: base(GameClientMessageID.InitiateConnection)
	{ }
}

public class GameClientLeaveMessage : GameClientMessage
{
	public GameClientLeaveMessage()
		: base(GameClientMessageID.LeaveGame)
	{ }
}

public class GameClientPostOrderMessage : GameClientMessage
{
	public GameClientPostOrderMessage()
		: base(GameClientMessageID.PostOrder)
	{ }

	public GameClientPostOrderMessage(Cyrotor.Unity.Game.Orders.Order order) :
		base(GameClientMessageID.PostOrder)
	{
		if (order == null)
		{
			throw new ArgumentNullException("order");
		}
		this.Order = order;
	}

	public Cyrotor.Unity.Game.Orders.Order Order { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The assembly-qualified name lets the receiver resolve the concrete order type with
		// Type.GetType.
		var s = this.Order.GetType().AssemblyQualifiedName;
		writer.Write(s);
		this.Order.Pack(writer);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		var s = reader.ReadString();
		try
		{
			var t = Type.GetType(s);
			// Names that resolve to nothing, to an abstract type or to a type not derived from
			// Order are rejected before any object is created.
			if (t == null || t.IsAbstract || !typeof(Cyrotor.Unity.Game.Orders.Order).IsAssignableFrom(t))
			{
				throw new InvalidCastException(string.Format("'{0}' is not an order type.", s));
			}
			// GetUninitializedObject runs no constructor and no field initializer, so all of the
			// order's state must come from its Unpack.
			this.Order = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t) as Cyrotor.Unity.Game.Orders.Order;
			this.Order.Unpack(reader);
		}
		catch (Exception exception)
		{
			Game.LogError("An exception was raised when unpacking a '{0}'", new object[] { s });
			Game.LogException(exception);
		}
	}
}

public class GameClientPostOrderResponseMessage : GameClientMessage
{
	public GameClientPostOrderResponseMessage()
		: base(GameClientMessageID.PostOrderResponse)
	{ }

	public GameClientPostOrderResponseMessage(ulong orderSerial)
		: base(GameClientMessageID.PostOrderResponse)
	{
		this.OrderSerial = orderSerial;
	}

	public ulong OrderSerial { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.OrderSerial);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.OrderSerial = reader.ReadUInt64();
	}
}

public class GameClientStateMessage : GameClientMessage
{
	public GameClientStateMessage()
		: base(GameClientMessageID.State)
	{ }

	public GameClientStateMessage(Type type)
		: base(GameClientMessageID.State)
	{
		// Only the type's name is kept; the receiver gets the string, not the Type.
		this.AssemblyQualifiedName = type.AssemblyQualifiedName;
	}

	public string AssemblyQualifiedName { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.AssemblyQualifiedName);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AssemblyQualifiedName = reader.ReadString();
	}
}
