namespace Generator.Items
{
	/// <summary>
	/// A place on a node or an orbit that its tags fill: a deposit, an anomaly, a curiosity, an
	/// encounter, a luxury, an empire descriptor.
	/// </summary>
	public class Slot : Item
	{
	}
}
