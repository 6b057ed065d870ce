/*
 * Puts a hero of a given definition on the market, along with the unique id, the hero and ship
 * GUIDs, the ship model and the hero level. Only the definition's name travels in the packed data.
 * Unpack resolves that name back to a HeroDefinition through the hero definition database.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderPutHeroOnMarket : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// Keeps both the definition and its name. Pack writes only the name, so the receiving side can
	/// restore HeroDefinition only if the database holds that name.
	/// </summary>
	public OrderPutHeroOnMarket(HeroDefinition heroDefinition)
	{
		this.HeroDefinition = heroDefinition;
		this.heroDefinitionName = heroDefinition.Name;
	}

	public static StaticString AuthenticationPath = (StaticString)"GameServer/OrderPutHeroOnMarket";

	public override StaticString Path
	{
		get
		{
			return OrderPutHeroOnMarket.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public HeroDefinition HeroDefinition { get; private set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public ulong UID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID HeroGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ShipGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public GameEntityGUID ShipDesignGUID { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public uint ShipModel { get; set; }

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public int HeroLevel { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.UID);
		writer.Write(this.HeroGUID);
		writer.Write(this.heroDefinitionName);
		writer.Write(this.ShipDesignGUID);
		writer.Write(this.ShipGUID);
		writer.Write(this.ShipModel);
		writer.Write(this.HeroLevel);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.UID = reader.ReadUInt64();
		this.HeroGUID = reader.ReadUInt64();
		this.heroDefinitionName = reader.ReadString();
		// The lookup runs between reads but consumes nothing from the stream, so the field order
		// is undisturbed. It does need the HeroDefinition database to be available when unpacking.
		this.RetrieveHeroDefinition();
		this.ShipDesignGUID = reader.ReadUInt64();
		this.ShipGUID = reader.ReadUInt64();
		this.ShipModel = reader.ReadUInt32();
		this.HeroLevel = reader.ReadInt32();
	}

	private void RetrieveHeroDefinition()
	{
		IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(true);
		Game.AssertNotNull(database);
		HeroDefinition heroDefinition;
		// A missing name is logged, not thrown. The property is still assigned whatever the lookup
		// returned, and unpacking continues with the remaining fields.
		if (!database.TryGetValue(this.heroDefinitionName, out heroDefinition))
		{
			Game.LogError("Could not find Hero definition '{0}'", new object[]
			{
				this.heroDefinitionName
			});
		}
		this.HeroDefinition = heroDefinition;
	}

	private StaticString heroDefinitionName;
}
