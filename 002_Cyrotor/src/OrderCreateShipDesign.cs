/*
 * Builds an order that creates a ship design from the data of an existing design. The constructor
 * rejects a null or invalid design. It then copies the model, revisions, names, hull and role
 * names, tags and flags, and takes the layout through Duplicate. Pack writes these after the base
 * order data and turns null strings into empty ones. Unpack reads them in the same sequence and
 * turns empty strings back into null. The layout packs and unpacks its own block in the middle of
 * the stream, so its position must match in both methods.
 */
using System;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Newtonsoft.Json;

public class OrderCreateShipDesign : Order
{
	public OrderCreateShipDesign(int empireIndex, ShipDesign shipDesignReference, bool incrementDisplayedRevision = true) : base(empireIndex)
	{
		// Throws before any property is set, so a null design, or one whose IsValid is false,
		// never produces an order.
		if (shipDesignReference == null || !shipDesignReference.IsValid)
		{
			throw new Cyrotor.Diagnostics.Exception("The ship design is not valid");
		}
		// The GUID of the design being created starts as Zero and is assigned later through its
		// setter or by Unpack.
		this.ShipDesignGUID = GameEntityGUID.Zero;
		this.Model = shipDesignReference.Model;
		this.UserName = shipDesignReference.UserName;
		this.DefaultName = (string)shipDesignReference.DefaultName;
		this.Revision = shipDesignReference.Revision;
		this.DisplayedRevision = shipDesignReference.DisplayedRevision;
		this.Layout = shipDesignReference.Layout.Duplicate();
		this.HullName = shipDesignReference.Hull.Name;
		this.RoleName = shipDesignReference.Role.Name;
		this.Tags = shipDesignReference.Tags;
		this.Hidden = shipDesignReference.Hidden;
		this.Editable = shipDesignReference.Editable;
		// Defaults to true when the caller leaves this argument out.
		this.IncrementDisplayedRevision = incrementDisplayedRevision;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateShipDesign.AuthenticationPath;
		}
	}

	[Flow(Order.Control.CatastrophicSession)]
	public GameEntityGUID ShipDesignGUID { get; set; }

	[Flow(Order.Control.KnowledgePublic)]
	public uint Model { get; set; }

	[Flow(Order.Control.KnowledgePublic)]
	public uint Revision { get; set; }

	[Flow(Order.Control.KnowledgePublic)]
	public uint DisplayedRevision { get; set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public string UserName { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public string DefaultName { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	[JsonIgnore]
	public ShipDesignLayout Layout { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public StaticString HullName { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public StaticString RoleName { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public Tags Tags { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public bool Hidden { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public bool Editable { get; private set; }

	[Flow(Order.Control.Information | Order.Control.HandleWithoutSyncing)]
	public bool IncrementDisplayedRevision { get; private set; }

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ShipDesignGUID);
		writer.Write(this.Model);
		writer.Write(this.Revision);
		writer.Write(this.DisplayedRevision);
		// A null name is written as an empty string, because BinaryWriter.Write(string) throws on
		// null. Unpack maps the empty string back to null.
		if (this.UserName != null)
		{
			writer.Write(this.UserName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		if (this.DefaultName != null)
		{
			writer.Write(this.DefaultName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		if (this.HullName != null)
		{
			writer.Write(this.HullName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		if (this.RoleName != null)
		{
			writer.Write(this.RoleName.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		// The layout writes its own block here, between RoleName and Tags, and Unpack reads it
		// from the same place.
		this.Layout.Pack(writer);
		if (this.Tags != null)
		{
			writer.Write(this.Tags.ToString());
		}
		else
		{
			writer.Write(string.Empty);
		}
		writer.Write(this.Hidden);
		writer.Write(this.Editable);
		writer.Write(this.IncrementDisplayedRevision);
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipDesignGUID = reader.ReadUInt64();
		this.Model = reader.ReadUInt32();
		this.Revision = reader.ReadUInt32();
		this.DisplayedRevision = reader.ReadUInt32();
		string userName = reader.ReadString();
		// Any empty string read here becomes null, so a name that was empty when packed also comes
		// back as null.
		if (string.IsNullOrEmpty(userName))
		{
			this.UserName = null;
		}
		else
		{
			this.UserName = userName;
		}
		string defaultName = reader.ReadString();
		if (string.IsNullOrEmpty(defaultName))
		{
			this.DefaultName = null;
		}
		else
		{
			this.DefaultName = defaultName;
		}
		string hullName = reader.ReadString();
		if (string.IsNullOrEmpty(hullName))
		{
			this.HullName = null;
		}
		else
		{
			this.HullName = hullName;
		}
		string roleName = reader.ReadString();
		if (string.IsNullOrEmpty(roleName))
		{
			this.RoleName = null;
		}
		else
		{
			this.RoleName = roleName;
		}
		// A new layout and a new tag set are created and filled only from the stream.
		this.Layout = new ShipDesignLayout();
		this.Layout.Unpack(reader);
		this.Tags = new Tags();
		// Tags are rebuilt by parsing the string that Pack wrote with Tags.ToString().
		this.Tags.ParseTags(reader.ReadString());
		this.Hidden = reader.ReadBoolean();
		this.Editable = reader.ReadBoolean();
		this.IncrementDisplayedRevision = reader.ReadBoolean();
	}

	public static StaticString AuthenticationPath = new StaticString("DepartmentOfDefense/OrderCreateShipDesign");
}
