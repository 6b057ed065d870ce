/*
 * Asks to assimilate a population affinity for one empire. The affinity name is the only payload
 * after the base order data, and it is written and read as a plain string.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderAssimilatePopulation : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderAssimilatePopulation";

	public OrderAssimilatePopulation(int empireIndex, StaticString assimilatedPopulationAffinity) : base(empireIndex)
	{
		this.AssimilatedPopulationAffinity = assimilatedPopulationAffinity;
	}

	/// <summary>
	/// The string overload casts to StaticString and forwards, so both constructors store the same
	/// kind of value.
	/// </summary>
	private OrderAssimilatePopulation(int empireIndex, string assimilatedPopulationAffinity) : this(empireIndex, (StaticString)assimilatedPopulationAffinity)
	{
	}

	[Flow(Control.Input)]
	public StaticString AssimilatedPopulationAffinity { get; set; }

	public override StaticString Path { get { return OrderAssimilatePopulation.AuthenticationPath; } }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)AssimilatedPopulationAffinity);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The cast turns the string read from the stream back into the stored StaticString type.
		AssimilatedPopulationAffinity = (StaticString)reader.ReadString();
	}

	public override string ToString()
	{
		return string.Format("{0}, EmpireIndex: {1}, AssimilatedPopulationAffinity: {2}", base.ToString(), this.EmpireIndex, this.AssimilatedPopulationAffinity);
	}
}
