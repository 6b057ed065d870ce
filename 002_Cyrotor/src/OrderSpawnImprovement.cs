/*
 * Describes an order that spawns an improvement, named by its definition, on a target entity for
 * an empire, and moves it to and from a binary stream. Pack and Unpack must stay in the same order
 * after the base order's fields: target GUID, definition name, then improvement GUID.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnImprovement : Order
{
	public override StaticString Path
	{
		get
		{
			return OrderSpawnImprovement.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ServerToAllPlayers)]
	public StaticString ImprovementDefinitionName { get; set; }

	[Order.Flow(Order.Control.ServerToAllPlayers)]
	public GameEntityGUID TargetGUID { get; set; }

	[Order.Flow(Order.Control.ServerToAllPlayers)]
	public GameEntityGUID ImprovementGUID { get; set; }

	/// <summary>
	/// ImprovementGUID starts as GameEntityGUID.Zero here. The four-argument constructor sets it to
	/// a given value instead.
	/// </summary>
	public OrderSpawnImprovement(int empireIndex, GameEntityGUID target, StaticString improvementDefinitionName) : base(empireIndex)
	{
		this.TargetGUID = target;
		this.ImprovementDefinitionName = improvementDefinitionName;
		this.ImprovementGUID = GameEntityGUID.Zero;
	}

	public OrderSpawnImprovement(int empireIndex, GameEntityGUID target, StaticString improvementDefinitionName, GameEntityGUID improvementGUID) : base(empireIndex)
	{
		this.TargetGUID = target;
		this.ImprovementDefinitionName = improvementDefinitionName;
		this.ImprovementGUID = improvementGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Each GUID is written as 8 bytes through its ulong conversion. The name goes through
		// BinaryWriter's length-prefixed string form, which ReadString in Unpack expects.
		writer.Write((ulong)this.TargetGUID);
		writer.Write(this.ImprovementDefinitionName);
		writer.Write((ulong)this.ImprovementGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TargetGUID = reader.ReadUInt64();
		this.ImprovementDefinitionName = reader.ReadString();
		this.ImprovementGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}; ImprovementName: {1}; TargetGUID: {2}; ImprovementGUID: {3}", new object[]
		{
			base.ToString(),
			this.ImprovementDefinitionName,
			this.TargetGUID,
			this.ImprovementGUID
		});
	}

	/// <summary>
	/// Path returns this static field. Because it is a shared, assignable field, changing it
	/// changes the path of every instance.
	/// </summary>
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSpawnImprovement";
}
