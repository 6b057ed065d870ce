/*
 * Carries an empire's choice of a hero index for a given gauge index and serializes both as two
 * ints after the base order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderPrepareHeroChoice : Order
{
	public OrderPrepareHeroChoice(int empireIndex, int gaugeIndex, int selectedHeroIndex) : base(empireIndex)
	{
		this.SelectedHeroIndex = selectedHeroIndex;
		this.GaugeIndex = gaugeIndex;
	}

	public static StaticString AuthenticationPath = (StaticString)"DepartmentOfEducation/OrderPrepareHeroChoice";

	public override StaticString Path
	{
		get
		{
			return OrderPrepareHeroChoice.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.RequiredRead)]
	public int GaugeIndex { get; set; }

	[Order.Flow(Order.Control.RequiredRead)]
	public int SelectedHeroIndex { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// SelectedHeroIndex is written before GaugeIndex, the reverse of the constructor's
		// parameter order, and Unpack reads them in this same order.
		writer.Write(this.SelectedHeroIndex);
		writer.Write(this.GaugeIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SelectedHeroIndex = reader.ReadInt32();
		this.GaugeIndex = reader.ReadInt32();
	}
}
