/*
 * Sets an empire's default happiness status set by definition name, together with the
 * OverrideCurrentStatus flag, which defaults to true in the constructor. Pack and Unpack carry the
 * name and then the flag, after the base order data.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfTheInterior
{
	using System.IO;
	using Cyrotor;

	public class OrderSetDefaultHappinessStatusSetDefinition : Order
	{
		public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSetHappinessStatusSetDefinition";

		public OrderSetDefaultHappinessStatusSetDefinition(int empireIndex, StaticString happinessStatusSetDefinitionName, bool overrideCurrentStatus = true)
			: base(empireIndex)
		{
			this.HappinessStatusSetDefinitionName = happinessStatusSetDefinitionName;
			this.OverrideCurrentStatus = overrideCurrentStatus;
		}

		[Order.Flow(Order.Control.Server)]
		public StaticString HappinessStatusSetDefinitionName { get; private set; }

		[Order.Flow(Order.Control.Server)]
		public bool OverrideCurrentStatus { get; private set; }

		#region Overrides
		public override StaticString Path
		{
			get
			{
				return OrderSetDefaultHappinessStatusSetDefinition.AuthenticationPath;
			}
		}
		#endregion

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.HappinessStatusSetDefinitionName);
			writer.Write(this.OverrideCurrentStatus);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.HappinessStatusSetDefinitionName = reader.ReadString();
			// ReadBoolean takes one byte after the name string, matching the order in which Pack
			// wrote them.
			this.OverrideCurrentStatus = reader.ReadBoolean();
		}
		#endregion

		#region Debugging Methods
		public override string ToString()
		{
			return string.Format("{0}, HappinessStatusSet: {1}, OverrideCurrentStatus: {2}", base.ToString(), this.HappinessStatusSetDefinitionName, this.OverrideCurrentStatus);
		}
		#endregion
	}
}
