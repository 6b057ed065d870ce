/*
 * An order that carries one AIClientState value and serializes it after the base order's own
 * fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderAIClientStateChange : Cyrotor.Unity.Game.Orders.Order
{
	public OrderAIClientStateChange(AIClientState aiClientState)
	{
		this.AIClientState = aiClientState;
	}

	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderAIClientStateChange";

	public override StaticString Path
	{
		get
		{
			return OrderAIClientStateChange.AuthenticationPath;
		}
	}

	public AIClientState AIClientState { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The state travels as a single byte, so Unpack must read exactly one byte back with
		// ReadByte at this same position.
		writer.Write((byte)this.AIClientState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AIClientState = (AIClientState)reader.ReadByte();
	}

	public override string ToString()
	{
		return string.Format("{0}: AI Client state {1}", base.ToString(), this.AIClientState);
	}
}
