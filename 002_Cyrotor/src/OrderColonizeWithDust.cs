using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Colonizes a planet by buying the outpost out: the preprocessor fixes the cost in MoneyCost and
/// the processor charges that amount once the colonization is done.
/// </summary>
public class OrderColonizeWithDust : OrderColonize
{
	public static new StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderColonizeWithDust";

	public OrderColonizeWithDust(int empireIndex, GameEntityGUID planetGUID) : base(empireIndex, planetGUID)
	{
	}

	public override StaticString Path
	{
		get { return OrderColonizeWithDust.AuthenticationPath; }
	}

	[Order.Flow(Order.Control.Determinist | Order.Control.CleanRead)]
	public float MoneyCost { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.MoneyCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MoneyCost = reader.ReadSingle();
	}

	public override string ToString()
	{
		return string.Format("{0}, money cost {1}", base.ToString(), this.MoneyCost);
	}
}
