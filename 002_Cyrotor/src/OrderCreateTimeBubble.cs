/*
 * Builds an order that places a time bubble of a named definition on a node. Two constructors
 * accept the definition and node either as game types or as a plain string and a 64-bit value.
 * Pack writes the definition name, the node GUID and the bubble's own GUID after the base order
 * data, and Unpack reads them back in that sequence.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class OrderCreateTimeBubble : Order
{
	public OrderCreateTimeBubble(int empireIndex, StaticString definitionName, GameEntityGUID nodeGUID) : base(empireIndex)
	{
		this.DefinitionName = definitionName;
		this.NodeGUID = nodeGUID;
	}

	/// <summary>
	/// The string and ulong arguments are turned into StaticString and GameEntityGUID by those
	/// types' conversions on assignment.
	/// </summary>
	public OrderCreateTimeBubble(int empireIndex, string definitionName, ulong nodeGUID) : base(empireIndex)
	{
		this.DefinitionName = definitionName;
		this.NodeGUID = nodeGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateTimeBubble.AuthenticationPath;
		}
	}

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public GameEntityGUID NodeGUID { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public StaticString DefinitionName { get; private set; }

	/// <summary>
	/// Neither constructor sets this property; it is filled in through its setter or by Unpack.
	/// </summary>
	[Flow(Order.Control.Information | Order.Control.CatastrophicSession)]
	public GameEntityGUID GUID { get; set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)this.DefinitionName);
		writer.Write((ulong)this.NodeGUID);
		writer.Write((ulong)this.GUID);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefinitionName = reader.ReadString();
		this.NodeGUID = reader.ReadUInt64();
		this.GUID = reader.ReadUInt64();
	}

	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderCreateTimeBubble");
}
