/*
 * Asks to unlock a hero skill at a given level, with flags for a free unlock and for spending
 * specialization points. Both constructors fill the same five properties. Pack writes them after
 * the base fields as GUID, name, level, and then the two flags, and Unpack reads them in that
 * exact order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUnlockHeroSkill : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderUnlockHeroSkill");

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.ClientReadOnly)]
	public GameEntityGUID HeroGUID { get; set; }
	[Order.Flow(Order.Control.ClientReadOnly)]
	public StaticString HeroSkillDefinitionName { get; set; }
	[Order.Flow(Order.Control.ClientReadOnly)]
	public int Level { get; set; }
	[Order.Flow(Order.Control.ClientReadOnly)]
	public bool IsFree { get; set; }
	[Order.Flow(Order.Control.ClientReadOnly)]
	public bool SpendSpecializationPoints { get; set; }

	/// <summary>
	/// Builds the order from entity objects. Only the hero's GUID and the definition's name are
	/// kept, and the two flags default to false.
	/// </summary>
	public OrderUnlockHeroSkill(int empireIndex, Hero hero, HeroSkillDefinition definition, int level, bool free = false, bool spendSpecializationPoints = false) : base(empireIndex)
	{
		HeroGUID = hero.GUID;
		HeroSkillDefinitionName = definition.Name;
		Level = level;
		IsFree = free;
		SpendSpecializationPoints = spendSpecializationPoints;
	}

	/// <summary>
	/// Builds the order from a raw GUID and a name string instead of entity objects. On this path
	/// IsFree and SpendSpecializationPoints are always false.
	/// </summary>
	public OrderUnlockHeroSkill(int empireIndex, ulong heroGUID, string definitionName, int level)
		: base(empireIndex)
	{
		this.HeroGUID = (GameEntityGUID)heroGUID;
		this.HeroSkillDefinitionName = definitionName;
		this.Level = level;
		this.IsFree = false;
		this.SpendSpecializationPoints = false;
	}

	/// <summary>
	/// The field order here must match Unpack byte for byte: UInt64, string, Int32, bool, bool.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)HeroGUID);
		writer.Write(HeroSkillDefinitionName);
		writer.Write(Level);
		writer.Write(IsFree);
		writer.Write(SpendSpecializationPoints);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		HeroGUID = (GameEntityGUID)reader.ReadUInt64();
		HeroSkillDefinitionName = reader.ReadString();
		Level = reader.ReadInt32();
		IsFree = reader.ReadBoolean();
		SpendSpecializationPoints = reader.ReadBoolean();
	}
}
