/*
 * Points an empire's spaceport, keyed by its star system GUID, at a destination star system. The
 * public constructor takes typed GUIDs, and a private one casts raw UInt64 values and delegates to
 * it. Pack and Unpack carry the spaceport GUID and then the destination GUID, after the base order
 * data.
 */
namespace Base.Simulation.Game.Orders.GameClient
{
	using System;
	using System.IO;
	using Cyrotor;

	public class OrderSetSpaceportDestination : Order
	{
		public static StaticString AuthenticationPath = "GameClient/OrderSetSpaceportDestination";

		public OrderSetSpaceportDestination(int empireIndex, GameEntityGUID spaceportStarSystemGUID, GameEntityGUID destinationStarSystemGUID)
			: base(empireIndex)
		{
			this.SpaceportStarSystemGUID = spaceportStarSystemGUID;
			this.DestinationStarSystemGUID = destinationStarSystemGUID;
		}

		private OrderSetSpaceportDestination(int empireIndex, UInt64 spaceportStarSystemGuid, UInt64 destinationStarSystemGuid)
			: this(empireIndex, (GameEntityGUID)spaceportStarSystemGuid, (GameEntityGUID)destinationStarSystemGuid)
		{
		}

		[Flow(Control.Server)]
		public GameEntityGUID SpaceportStarSystemGUID { get; private set; }

		[Flow(Control.Server)]
		public GameEntityGUID DestinationStarSystemGUID { get; private set; }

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
			writer.Write(this.SpaceportStarSystemGUID);
			writer.Write(this.DestinationStarSystemGUID);
		}

		/// <summary>
		/// Reads back in Pack's order. Both GUIDs have the same type, so swapping these lines would
		/// still compile but would exchange spaceport and destination.
		/// </summary>
		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			this.SpaceportStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
			this.DestinationStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
		}
		#endregion
	}
}
