/*
 * Describes a truce proposal from one empire to another within a war instance, plus an optional
 * set of diplomatic tributes, and serializes it. Every constructor ends in the one taking a
 * GameEntityGUID. The object-taking form only extracts the war's GUID and the two empires'
 * indices. No constructor sets the tributes; they are filled in through the public setter. Pack
 * and Unpack handle the tributes as a count followed by each tribute's own packed data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderProposeForceTruce : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// No empire index is passed to a base constructor here. Both empires are kept in this order's
	/// own properties.
	/// </summary>
	public OrderProposeForceTruce(GameEntityGUID warInstanteGuid, int empireIndexWhichInitiates, int empireIndexWhichReceives)
	{
		this.WarInstanteGUID = warInstanteGuid;
		this.EmpireIndexWhichInitiates = empireIndexWhichInitiates;
		this.EmpireIndexWhichReceives = empireIndexWhichReceives;
	}

	public OrderProposeForceTruce(WarInstance warInstance, Empire empireWhichInitiates, Empire empireWhichReceives) : this(warInstance.GUID, empireWhichInitiates.Index, empireWhichReceives.Index)
	{
	}

	private OrderProposeForceTruce(ulong warInstanteGuid, int empireIndexWhichInitiates, int empireIndexWhichReceives) : this((GameEntityGUID)warInstanteGuid, empireIndexWhichInitiates, empireIndexWhichReceives)
	{
	}

	public static StaticString AuthenticationPath = (StaticString)"GameClient/OrderProposeForceTruce";

	public override StaticString Path
	{
		get
		{
			return OrderProposeForceTruce.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public GameEntityGUID WarInstanteGUID { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public int EmpireIndexWhichInitiates { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public int EmpireIndexWhichReceives { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public DiplomaticTribute[] DiplomaticTributes { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.WarInstanteGUID);
		writer.Write(this.EmpireIndexWhichInitiates);
		writer.Write(this.EmpireIndexWhichReceives);
		// A null array is written as a count of 0, so after Unpack it comes back as an empty array
		// rather than null. For example, three tributes write 3 followed by three packed tributes.
		if (this.DiplomaticTributes != null)
		{
			writer.Write(this.DiplomaticTributes.Length);
			for (int i = 0; i < this.DiplomaticTributes.Length; i++)
			{
				this.DiplomaticTributes[i].Pack(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.WarInstanteGUID = reader.ReadUInt64();
		this.EmpireIndexWhichInitiates = reader.ReadInt32();
		this.EmpireIndexWhichReceives = reader.ReadInt32();
		int count = reader.ReadInt32();
		List<DiplomaticTribute> diplomaticTributes = new List<DiplomaticTribute>();
		for (int i = 0; i < count; i++)
		{
			DiplomaticTribute diplomaticTribute = new DiplomaticTribute();
			diplomaticTribute.Unpack(reader);
			diplomaticTributes.Add(diplomaticTribute);
		}
		this.DiplomaticTributes = diplomaticTributes.ToArray();
	}

	/// <summary>
	/// Reports only the number of tributes, not their contents, and shows 0 when the array is null.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}, warInstanceGUID: {1}, empireIndexWhichInitiates: {2}, empireIndexWhichReceives: {3}, DiplomaticTributes: {4}", new object[]
		{
			base.ToString(),
			this.WarInstanteGUID,
			this.EmpireIndexWhichInitiates,
			this.EmpireIndexWhichReceives,
			(this.DiplomaticTributes != null) ? this.DiplomaticTributes.Length : 0
		});
	}
}
