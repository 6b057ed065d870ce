/*
 * Assigns a fleet to a named team within a minigame, both keyed by GUID. The constructor stores
 * all three values. Pack writes the fleet GUID, the minigame GUID and then the team name, which
 * differs from the order the properties are declared in, and Unpack follows Pack's order.
 */
namespace Base.Simulation.Game.Orders.GameServer
{
	using System.IO;
	using Cyrotor;

	public class OrderSetFleetMinigameTeam : Cyrotor.Unity.Game.Orders.Order
	{

		public static StaticString AuthenticationPath = "GameServer/OrderSetFleetMinigameTeam";

		public OrderSetFleetMinigameTeam(GameEntityGUID fleetGUID, GameEntityGUID minigameGUID, StaticString teamName)
		{
			this.FleetGUID = fleetGUID;
			this.MinigameGUID = minigameGUID;
			this.TeamName = teamName;
		}

		[Order.Flow(Order.Control.Gateway)]
		public GameEntityGUID MinigameGUID { get; private set; }

		[Order.Flow(Order.Control.Gateway)]
		public GameEntityGUID FleetGUID { get; private set; }

		[Order.Flow(Order.Control.Gateway)]
		public StaticString TeamName { get; private set; }

		#region Overrides

		public override Cyrotor.StaticString Path
		{
			get
			{
				return OrderSetFleetMinigameTeam.AuthenticationPath;
			}
		}

		#endregion

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.FleetGUID);
			writer.Write(this.MinigameGUID);
			writer.Write(this.TeamName);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			// Fleet comes first because Pack writes it first, whatever the order of the property
			// declarations.
			this.FleetGUID = reader.ReadUInt64();
			this.MinigameGUID = reader.ReadUInt64();
			this.TeamName = reader.ReadString();
		}
		#endregion
	}
}
