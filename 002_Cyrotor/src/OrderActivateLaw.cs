/*
 * An order that names a law definition to activate for an empire, with a flag for forcing it.
 * Every constructor chains down to the three-argument one, and IsForced defaults to false. No
 * constructor sets LawGUID, yet it is carried on the wire between the name and the flag.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderActivateLaw : Order
{
	public OrderActivateLaw(int empireIndex, StaticString lawDefinitionName, bool isForced) : base(empireIndex)
	{
		this.LawDefinitionName = lawDefinitionName;
		this.IsForced = isForced;
	}

	public OrderActivateLaw(int empireIndex, StaticString lawDefinitionName) : this(empireIndex, lawDefinitionName, false)
	{
	}

	public OrderActivateLaw(int empireIndex, string lawDefinitionName) : this(empireIndex, (StaticString)lawDefinitionName, false)
	{
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDomesticAffairs/OrderActivateLaw";

	public override StaticString Path
	{
		get
		{
			return OrderActivateLaw.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Both)]
	public StaticString LawDefinitionName { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public bool IsForced { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID LawGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The wire order is name, LawGUID, then IsForced. Unpack reads them in exactly that order,
		// so the two methods must change together.
		writer.Write(this.LawDefinitionName);
		writer.Write(this.LawGUID);
		writer.Write(this.IsForced);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.LawDefinitionName = reader.ReadString();
		this.LawGUID = reader.ReadUInt64();
		this.IsForced = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return string.Format("{0}, LawDefinitionName: {1}, IsForced: {2}, LawGUID: {3}", new object[] { base.ToString(), this.LawDefinitionName, this.IsForced, this.LawGUID });
	}
}
