/*
 * Asks to assign a hero entity to an assignation target for one empire, with an optional Force
 * flag. Both constructors reduce their arguments to two GUIDs and a flag. Pack and Unpack write
 * and read them after the base order data in the same order: hero, assignation, force.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;

public class OrderAssignHero : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderAssignHero";

	/// <summary>
	/// hero and assignation are dereferenced at once for their GUIDs, so neither may be null.
	/// </summary>
	public OrderAssignHero(int empireIndex, Hero hero, IHeroAssignation assignation, bool force = false) : base(empireIndex)
	{
		HeroGUID = hero.GUID;
		AssignationGUID = assignation.GUID;
		Force = force;
	}

	/// <summary>
	/// Takes raw 64-bit ids and casts them, so the order can be built without the entity objects.
	/// </summary>
	public OrderAssignHero(int empireIndex, ulong hero, ulong assignation, bool force = false) : base(empireIndex)
	{
		HeroGUID = (GameEntityGUID)hero;
		AssignationGUID = (GameEntityGUID)assignation;
		Force = force;
	}

	public override StaticString Path { get { return OrderAssignHero.AuthenticationPath; } }

	[Flow(Control.Input)]
	public GameEntityGUID HeroGUID { get; set; }

	[Flow(Control.Input)]
	public GameEntityGUID AssignationGUID { get; set; }

	[Flow(Control.Input)]
	public bool Force { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((ulong)this.HeroGUID);
		writer.Write((ulong)this.AssignationGUID);
		writer.Write(Force);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.HeroGUID = (GameEntityGUID)reader.ReadUInt64();
		this.AssignationGUID = (GameEntityGUID)reader.ReadUInt64();
		Force = reader.ReadBoolean();
	}
}
