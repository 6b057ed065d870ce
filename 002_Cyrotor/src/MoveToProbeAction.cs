/*
 * Moves a probe in a straight line from the position it had at initialization to a target galaxy
 * position, over a delay and a duration taken from its definition. ServerInitialize fixes the
 * departure and arrival times, which are carried in the binary stream. The client interpolates the
 * probe's position between them on each update and terminates once arrival time passes. Finalizing
 * snaps the probe to the target, ends the move and spends one unit of lifetime, destroying the
 * probe when none was left.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Xna.Simulation;

public class MoveToProbeAction : EntityAction, ISerializable
{
	/// <summary>
	/// Start point for interpolation; it is set in ClientInitialize and saved as an attribute.
	/// </summary>
	private GalaxyPosition departure;

	public double DepartureTime { get; set; }

	public double ArrivalTime { get; set; }

	public Probe Probe
	{
		get
		{
			return base.Initiator as Probe;
		}
	}

	public MoveToProbeActionDefinition MoveToProbeActionDefinition
	{
		get
		{
			return base.Definition as MoveToProbeActionDefinition;
		}
	}

	public EntityActionContext_GalaxyPosition Context_GalaxyPosition
	{
		get
		{
			return base.Context as EntityActionContext_GalaxyPosition;
		}
	}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public MoveToProbeAction(ulong entityActionID, MoveToProbeActionDefinition definition, Probe probe, EntityActionContext_GalaxyPosition context) : base(entityActionID, definition, probe, context)
	{
	}

	protected MoveToProbeAction()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.departure = serializer.SerializeAttribute<GalaxyPosition>("Departure", this.departure);
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			// On load, ArrivalTime is set just before the current game time, so the next
			// ClientUpdate terminates the move at once instead of resuming it.
			this.ArrivalTime = Game.Time - 1.0;
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// Deserialize must read the two times in this same order.
		writer.Write(this.DepartureTime);
		writer.Write(this.ArrivalTime);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.DepartureTime = reader.ReadDouble();
		this.ArrivalTime = reader.ReadDouble();
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		// For example, time 100, a delay of 2 and a duration of 5 give departure 102 and arrival
		// 107.
		this.DepartureTime = Game.Time + this.MoveToProbeActionDefinition.DepartureDelayInSecondsWithModifier;
		this.ArrivalTime = this.DepartureTime + this.MoveToProbeActionDefinition.DurationInSecondsWithModifier;
		return true;
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		this.TerminateAction();
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		this.departure = this.Probe.GalaxyPosition;
		this.Probe.OnStartMove();
	}

	protected override void ClientFinalize()
	{
		this.Probe.UpdateMove(this.Context_GalaxyPosition.Position);
		this.Probe.OnStopMove();
		Probe probe;
		// remainingLifetime holds the value from before the decrement. A probe at 1 drops to 0 and
		// survives, while one already at 0 drops to -1 and is destroyed.
		int remainingLifetime = (probe = this.Probe).RemainingLifetime;
		probe.RemainingLifetime = remainingLifetime - 1;
		if (remainingLifetime <= 0)
		{
			IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
			visibilityService.ForceRefresh(0L);
			DepartmentOfDefense departmentOfDefense = this.Probe.Empire.GetAgency<DepartmentOfDefense>();
			Game.AssertNotNull(departmentOfDefense);
			departmentOfDefense.DestroyProbe(this.Probe);
		}
		base.ClientFinalize();
	}

	protected override void ClientUpdate()
	{
		base.ClientUpdate();
		// The arrival check comes first, so a load that moves ArrivalTime into the past ends the
		// move even before departure.
		if (this.ArrivalTime <= Game.Time)
		{
			this.TerminateAction();
			return;
		}
		if (this.DepartureTime > Game.Time)
		{
			return;
		}
		// Arrival is later than now and departure is not, so this fraction stays between 0 and 1.
		float travelFraction = (float)((Game.Time - this.DepartureTime) / (this.ArrivalTime - this.DepartureTime));
		this.Probe.UpdateMove(this.departure + (this.Context_GalaxyPosition.Position - this.departure) * travelFraction);
	}

	public static readonly StaticString ActionDefinitionReference = "MoveToProbeAction";
}
