/*
 * Assigns a supervisor definition, by name, to a star system for an empire. Two constructors
 * accept either typed values or a raw UInt64 and a plain string, and both end up with the same
 * GameEntityGUID and StaticString properties. Pack and Unpack carry the GUID followed by the name,
 * after the base order data.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfTheInterior
{
	using System;
	using System.IO;
	using Cyrotor;

	public class OrderSetSystemSupervisor : Order
	{

		public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSetSystemSupervisor";

		public OrderSetSystemSupervisor(int empireIndex, GameEntityGUID starSystemGuid, StaticString systemSupervisorDefinitionName)
			: base(empireIndex)
		{
			this.StarSystemGUID = starSystemGuid;
			this.SystemSupervisorDefinitionName = systemSupervisorDefinitionName;
		}

		/// <summary>
		/// Raw-value overload: the UInt64 is cast explicitly and the string is converted on
		/// assignment to the StaticString property, giving the same state the first constructor
		/// would.
		/// </summary>
		public OrderSetSystemSupervisor(int empireIndex, UInt64 starSystemGuid, string systemSupervisorDefinitionName)
			: base(empireIndex)
		{
			this.StarSystemGUID = (GameEntityGUID)starSystemGuid;
			this.SystemSupervisorDefinitionName = systemSupervisorDefinitionName;
		}

		public GameEntityGUID StarSystemGUID { get; private set; }

		public StaticString SystemSupervisorDefinitionName { get; private set; }

		#region Overrides
		public override StaticString Path
		{
			get
			{
				return AuthenticationPath;
			}
		}
		#endregion

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.StarSystemGUID);
			writer.Write(this.SystemSupervisorDefinitionName);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.StarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
			this.SystemSupervisorDefinitionName = reader.ReadString();
		}
		#endregion

		#region Debugging Methods
		public override string ToString()
		{
			return string.Format("{0}: StarSystemGUID: {1}, SystemSupervisorDefinitionName: {2}", base.ToString(), this.StarSystemGUID, this.SystemSupervisorDefinitionName);
		}
		#endregion
	}
}
