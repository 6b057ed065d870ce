/*
 * Asks to unassign a hero, optionally with a force flag. Pack writes the hero GUID as a UInt64 and
 * then the flag, after the base order fields. Unpack reads them in that same order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderUnassignHero : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderUnassignHero");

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
	public bool Force { get; set; }

	/// <summary>
	/// Force defaults to false, so callers that don't pass it get a normal unassign request.
	/// </summary>
	public OrderUnassignHero(int empireIndex, Hero hero, bool force = false) : base(empireIndex)
	{
		this.HeroGUID = hero.GUID;
		this.Force = force;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((UInt64)HeroGUID);
		writer.Write(Force);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		HeroGUID = (GameEntityGUID)reader.ReadUInt64();
		Force = reader.ReadBoolean();
	}
}
