/*
 * Packages a fleet creation from design names. The main constructor turns the name-to-amount map
 * into a NameAndAmount array and sizes ShipGUIDs to the total amount. The other constructors chain
 * to it and add a hero, a fixed fleet GUID, a minor state, a minigame team, or a name with a ship
 * lock. Pack and Unpack move every field in one fixed order, and each array is written as a count
 * followed by its items.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a fleet at a node from ship design names and amounts, with an optional hero, name,
/// minigame team and minor state. ShipGUIDs holds one slot per ship to create; the preprocessor
/// fills them, and the designs' GUIDs and models, index-aligned with ShipDesigns.
/// </summary>
public class OrderCreateFleetFromShipDesignName : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateFleetFromShipDesignName";

	/// <summary>
	/// All optional names start as Empty and all GUIDs start as Zero, whichever constructor is
	/// used.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, Dictionary<StaticString, int> shipAmountsByDesignName) : base(empireIndex)
	{
		this.Position = position;
		this.FleetGUID = GameEntityGUID.Zero;
		this.HeroDefinitionName = StaticString.Empty;
		this.FleetName = StaticString.Empty;
		this.MinigameGUID = GameEntityGUID.Zero;
		this.MinigameTeamName = StaticString.Empty;
		this.FleetMinorStateAtCreation = StaticString.Empty;
		// For example, {A: 2, B: 3} gives two NameAndAmount entries and a shipCount of 5, so
		// ShipGUIDs gets 5 empty slots. The entries follow the dictionary's enumeration order.
		List<OrderCreateFleetFromShipDesignName.NameAndAmount> shipDesigns = new List<OrderCreateFleetFromShipDesignName.NameAndAmount>();
		int shipCount = 0;
		// A null map gives no designs and an empty ShipGUIDs array.
		if (shipAmountsByDesignName != null)
		{
			foreach (KeyValuePair<StaticString, int> pair in shipAmountsByDesignName)
			{
				shipDesigns.Add(new OrderCreateFleetFromShipDesignName.NameAndAmount(pair.Key, pair.Value));
				// Amounts are summed as given, so an amount of 0 adds a design entry but no slot.
				shipCount += pair.Value;
			}
		}
		this.ShipDesigns = shipDesigns.ToArray();
		this.ShipGUIDs = new GameEntityGUID[shipCount];
		// The output arrays start empty rather than null, so Pack writes a count of 0 for them.
		this.ShipDesignGUIDs = new GameEntityGUID[0];
		this.ShipDesignModels = new uint[0];
	}

	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, Dictionary<StaticString, int> shipAmountsByDesignName, StaticString heroDefinitionName) : this(empireIndex, position, shipAmountsByDesignName)
	{
		this.HeroDefinitionName = heroDefinitionName;
	}

	/// <summary>
	/// Chains through the hero constructor, so the map is converted only once.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, Dictionary<StaticString, int> shipAmountsByDesignName, StaticString heroDefinitionName, GameEntityGUID fleetGUID) : this(empireIndex, position, shipAmountsByDesignName, heroDefinitionName)
	{
		this.FleetGUID = fleetGUID;
	}

	/// <summary>
	/// A minor empire's fleet, which remembers the minor's state at its creation.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, Dictionary<StaticString, int> shipAmountsByDesignName, ulong fleetGUID, StaticString fleetMinorStateAtCreation) : this(empireIndex, position, shipAmountsByDesignName)
	{
		// The ulong is assigned to FleetGUID; HeroDefinitionName stays Empty on this path.
		this.FleetGUID = fleetGUID;
		this.FleetMinorStateAtCreation = fleetMinorStateAtCreation;
	}

	/// <summary>
	/// A fleet that joins a minigame's team.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, Dictionary<StaticString, int> shipAmountsByDesignName, ulong fleetGUID, StaticString heroDefinitionName, ulong minigameGUID, StaticString minigameTeamName) : this(empireIndex, position, shipAmountsByDesignName, heroDefinitionName)
	{
		// The hero name is set through the chained constructor; the fleet GUID and the minigame
		// fields are set here.
		this.FleetGUID = fleetGUID;
		this.MinigameGUID = minigameGUID;
		this.MinigameTeamName = minigameTeamName;
	}

	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, Dictionary<StaticString, int> shipAmountsByDesignName, ulong fleetGUID, bool lockShipsInTheFleet, StaticString fleetName, StaticString heroDefinitionName) : this(empireIndex, position, shipAmountsByDesignName, heroDefinitionName)
	{
		// The hero name comes through the chain; the fleet GUID, the ship lock and the name are
		// set here.
		this.FleetGUID = fleetGUID;
		this.LockShipsInTheFleet = lockShipsInTheFleet;
		this.FleetName = fleetName;
	}

	public override StaticString Path
	{
		get { return OrderCreateFleetFromShipDesignName.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public NodePosition Position { get; private set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public OrderCreateFleetFromShipDesignName.NameAndAmount[] ShipDesigns { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public bool LockShipsInTheFleet { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public StaticString FleetName { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public StaticString HeroDefinitionName { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public GameEntityGUID MinigameGUID { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public StaticString MinigameTeamName { get; private set; }

	[Order.Flow(Order.Control.RequiredRead, IsOptional = true)]
	public StaticString FleetMinorStateAtCreation { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID FleetGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID[] ShipGUIDs { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID[] ShipDesignGUIDs { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public uint[] ShipDesignModels { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID HeroGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID HeroShipGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID HeroShipDesignGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public uint HeroShipModel { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		NodePosition.Serialize(writer, this.Position);
		// ShipDesigns is always set by the constructors and by Unpack, so its length is written
		// without a null check.
		writer.Write(this.ShipDesigns.Length);
		for (int i = 0; i < this.ShipDesigns.Length; i++)
		{
			writer.Write(this.ShipDesigns[i].Name);
			writer.Write(this.ShipDesigns[i].Amount);
		}
		writer.Write(this.LockShipsInTheFleet);
		// ?? writes Empty in place of a null name, so the string reads in Unpack stay aligned.
		writer.Write(this.FleetName ?? StaticString.Empty);
		writer.Write(this.HeroDefinitionName ?? StaticString.Empty);
		writer.Write(this.MinigameGUID);
		writer.Write(this.MinigameTeamName ?? StaticString.Empty);
		writer.Write(this.FleetMinorStateAtCreation ?? StaticString.Empty);
		writer.Write(this.FleetGUID);
		// WriteGUIDs writes 0 for a null array, which comes back from Unpack as an empty array,
		// not null.
		OrderCreateFleetFromShipDesignName.WriteGUIDs(writer, this.ShipGUIDs);
		OrderCreateFleetFromShipDesignName.WriteGUIDs(writer, this.ShipDesignGUIDs);
		// The same rule applies to models: a null array goes out as 0 and comes back empty.
		int modelCount = (this.ShipDesignModels != null) ? this.ShipDesignModels.Length : 0;
		writer.Write(modelCount);
		for (int i = 0; i < modelCount; i++)
		{
			writer.Write(this.ShipDesignModels[i]);
		}
		writer.Write(this.HeroGUID);
		writer.Write(this.HeroShipGUID);
		writer.Write(this.HeroShipDesignGUID);
		writer.Write(this.HeroShipModel);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Position = NodePosition.Deserialize(reader);
		this.ShipDesigns = new OrderCreateFleetFromShipDesignName.NameAndAmount[reader.ReadInt32()];
		for (int i = 0; i < this.ShipDesigns.Length; i++)
		{
			// The name is read into a local before the amount, matching the order Pack wrote them.
			StaticString name = reader.ReadString();
			this.ShipDesigns[i] = new OrderCreateFleetFromShipDesignName.NameAndAmount(name, reader.ReadInt32());
		}
		this.LockShipsInTheFleet = reader.ReadBoolean();
		this.FleetName = reader.ReadString();
		this.HeroDefinitionName = reader.ReadString();
		this.MinigameGUID = reader.ReadUInt64();
		this.MinigameTeamName = reader.ReadString();
		this.FleetMinorStateAtCreation = reader.ReadString();
		this.FleetGUID = reader.ReadUInt64();
		this.ShipGUIDs = OrderCreateFleetFromShipDesignName.ReadGUIDs(reader);
		this.ShipDesignGUIDs = OrderCreateFleetFromShipDesignName.ReadGUIDs(reader);
		// The count written by Pack sizes the array; a count of 0 gives an empty array.
		this.ShipDesignModels = new uint[reader.ReadInt32()];
		for (int i = 0; i < this.ShipDesignModels.Length; i++)
		{
			this.ShipDesignModels[i] = reader.ReadUInt32();
		}
		this.HeroGUID = reader.ReadUInt64();
		this.HeroShipGUID = reader.ReadUInt64();
		this.HeroShipDesignGUID = reader.ReadUInt64();
		this.HeroShipModel = reader.ReadUInt32();
	}

	public override string ToString()
	{
		// ShipGUIDs.Length shows the number of slots, not how many have been filled.
		return string.Format("{0}: fleet {1} at {2}, {3} designs, {4} ships, hero {5}", base.ToString(), this.FleetGUID, this.Position, this.ShipDesigns.Length, this.ShipGUIDs.Length, this.HeroDefinitionName);
	}

	/// <summary>
	/// Writes the count, then each GUID; null counts as 0.
	/// </summary>
	private static void WriteGUIDs(BinaryWriter writer, GameEntityGUID[] guids)
	{
		int count = (guids != null) ? guids.Length : 0;
		writer.Write(count);
		for (int i = 0; i < count; i++)
		{
			writer.Write(guids[i]);
		}
	}

	/// <summary>
	/// Sizes the array from the count and reads that many GUIDs; a count of 0 gives an empty array,
	/// never null.
	/// </summary>
	private static GameEntityGUID[] ReadGUIDs(BinaryReader reader)
	{
		GameEntityGUID[] guids = new GameEntityGUID[reader.ReadInt32()];
		for (int i = 0; i < guids.Length; i++)
		{
			guids[i] = reader.ReadUInt64();
		}
		return guids;
	}

	/// <summary>
	/// A ship design's name and how many ships of it to create.
	/// </summary>
	public struct NameAndAmount
	{
		public NameAndAmount(StaticString name, int amount)
		{
			this.Name = name;
			this.Amount = amount;
		}

		/// <summary>
		/// Setters are private to the struct, so values are fixed once the constructor has set
		/// them.
		/// </summary>
		public StaticString Name { get; private set; }

		public int Amount { get; private set; }
	}
}
