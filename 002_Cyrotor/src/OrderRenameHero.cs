/*
 * Requests that a hero, given by GUID, be renamed, and serializes the GUID as a ulong followed by
 * the new name as a length-prefixed string. The constructor throws ArgumentNullException for a
 * null hero and keeps the name unchanged.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderRenameHero : Order
{
	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfEducation/OrderRenameHero";

	public override StaticString Path => AuthenticationPath;

	[Flow(Control.Write)]
	public GameEntityGUID HeroGUID { get; set; }

	[Flow(Control.Write)]
	public string HeroName { get; private set; }

	public OrderRenameHero(int empireIndex, Hero hero, string newHeroName)
		: base(empireIndex)
	{
		if (hero == null)
		{
			throw new ArgumentNullException("hero");
		}
		HeroGUID = hero.GUID;
		HeroName = newHeroName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)HeroGUID);
		// A null name makes BinaryWriter.Write(string) throw here.
		writer.Write(HeroName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		HeroGUID = (GameEntityGUID)reader.ReadUInt64();
		HeroName = reader.ReadString();
	}

	public override string ToString()
	{
		return $"{base.ToString()}, RenameHero: {HeroName}, HeroGUID: {HeroGUID}";
	}
}
