/*
 * Describes the recruitment of a hero, identified by definition name, and carries it through Pack
 * and Unpack. The definition object is never serialized: the name-based constructors and Unpack
 * resolve it from the HeroDefinition database, while the other constructors receive it directly. A
 * private constructor gives every instance sentinel values first, and the public constructors then
 * fill in their own fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderRecruitHero : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfEducation/OrderRecruitHero";

	public override StaticString Path => AuthenticationPath;

	public StaticString HeroDefinitionName { get; private set; }

	[Flow(Control.Write)]
	public HeroDefinition HeroDefinition { get; private set; }

	[Flow(Control.Write)]
	public int GaugeIndex { get; set; }

	[Flow(Control.Write)]
	public int HeroLevel { get; set; }

	[Flow(Control.HostHasControl)]
	public GameEntityGUID HeroGUID { get; set; }

	[Flow(Control.OnlyDistributed)]
	public GameEntityGUID ShipGUID { get; set; }

	[Flow(Control.OnlyDistributed)]
	public GameEntityGUID ShipDesignGUID { get; set; }

	[Flow(Control.OnlyDistributed)]
	public uint ShipModel { get; set; }

	public OrderRecruitHero(int empireIndex, StaticString heroDefinitionName, int gaugeIndex)
		: this(empireIndex)
	{
		HeroDefinitionName = heroDefinitionName;
		GaugeIndex = gaugeIndex;
		RetrieveHeroDefinition();
	}

	/// <summary>
	/// Takes the definition object directly, so no database lookup happens and the name is copied
	/// from it.
	/// </summary>
	public OrderRecruitHero(int empireIndex, HeroDefinition heroDefinition)
		: this(empireIndex)
	{
		HeroDefinition = heroDefinition;
		HeroDefinitionName = heroDefinition.Name;
	}

	public OrderRecruitHero(int empireIndex, HeroDefinition heroDefinition, GameEntityGUID heroGUID)
		: this(empireIndex, heroDefinition)
	{
		HeroGUID = heroGUID;
	}

	public OrderRecruitHero(int empireIndex, string heroDefinitionName, int gaugeIndex)
		: this(empireIndex)
	{
		HeroDefinitionName = (StaticString)heroDefinitionName;
		GaugeIndex = gaugeIndex;
		RetrieveHeroDefinition();
	}

	/// <summary>
	/// Every public constructor chains here, so fields they leave alone keep these sentinels:
	/// GameEntityGUID.Zero for the hero and -1 for level and gauge index.
	/// </summary>
	private OrderRecruitHero(int empireIndex)
		: base(empireIndex)
	{
		HeroGUID = GameEntityGUID.Zero;
		HeroLevel = -1;
		GaugeIndex = -1;
	}

	/// <summary>
	/// The field order must match Unpack exactly, because the reader consumes values by position
	/// after the base fields.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)HeroGUID);
		writer.Write((string)HeroDefinitionName);
		writer.Write((ulong)ShipDesignGUID);
		writer.Write((ulong)ShipGUID);
		writer.Write(ShipModel);
		writer.Write(GaugeIndex);
		writer.Write(HeroLevel);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		HeroGUID = (GameEntityGUID)reader.ReadUInt64();
		HeroDefinitionName = (StaticString)reader.ReadString();
		// Rebuilds HeroDefinition from the name just read, before the remaining fields are
		// consumed.
		RetrieveHeroDefinition();
		ShipDesignGUID = (GameEntityGUID)reader.ReadUInt64();
		ShipGUID = (GameEntityGUID)reader.ReadUInt64();
		ShipModel = reader.ReadUInt32();
		GaugeIndex = reader.ReadInt32();
		HeroLevel = reader.ReadInt32();
	}

	/// <summary>
	/// On a lookup miss it logs an error but still assigns whatever TryGetValue left in value, so
	/// HeroDefinition may be unset after a failed lookup.
	/// </summary>
	private void RetrieveHeroDefinition()
	{
		IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(true);
		Game.AssertNotNull(database);
		if (!database.TryGetValue(HeroDefinitionName, out var value))
		{
			Game.LogError("Could not find Hero definition '{0}'", HeroDefinitionName);
		}
		HeroDefinition = value;
	}
}
