/*
 * Fleet action that runs on a timeline. On the server, it sets a departure time after a delay and
 * an arrival time after a further duration. Once game time passes arrival plus an after-feedback
 * delay, it marks itself as waiting and posts a terminate order. Binary serialization carries both
 * times, but element serialization does not store them and resets them to the current time on
 * read. A client end of turn also terminates the action.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public abstract class FleetActionWithFeedback : FleetAction, Cyrotor.Serialization.ISerializable {
	public FleetActionWithFeedback(ulong entityActionID, FleetActionWithFeedbackDefinition definition, Fleet initiator, EntityActionContext context)
		: base(entityActionID, definition, initiator, context)
	{}

	protected FleetActionWithFeedback()
		: base()
	{}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// The times are not stored as elements, so a loaded action gets both set to the current
		// time. It then finishes once Game.Time reaches that time plus the after-feedback delay.
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
		{
			EstimatedTimeOfDeparture = Game.Time;
			EstimatedTimeOfArrival = Game.Time;
		}
	}

	public double EstimatedTimeOfArrival
	{
		get;
		private set;
	}

	public double EstimatedTimeOfDeparture
	{
		get;
		private set;
	}

	protected FleetActionWithFeedbackDefinition NewFleetActionWithFeedbackDefinition
	{
		get { return this.Definition as FleetActionWithFeedbackDefinition; }
	}

	/// <summary>
	/// Reads departure and then arrival, mirroring the write order in Serialize.
	/// </summary>
	public override void Deserialize(System.IO.BinaryReader reader)
	{
		base.Deserialize(reader);
		this.EstimatedTimeOfDeparture = reader.ReadDouble();
		this.EstimatedTimeOfArrival = reader.ReadDouble();
	}

	public override void Serialize(System.IO.BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.EstimatedTimeOfDeparture);
		writer.Write(this.EstimatedTimeOfArrival);
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}

		// Example: with Game.Time 10, delay 2 and duration 5, departure is 12 and arrival is 17.
		// With an after-feedback delay of 1, ServerUpdate ends the action at time 18 or later.
		EstimatedTimeOfDeparture = Game.Time + this.NewFleetActionWithFeedbackDefinition.FeedbackDelayWithModifier;
		EstimatedTimeOfArrival = EstimatedTimeOfDeparture + this.NewFleetActionWithFeedbackDefinition.FeedbackDurationWithModifier;
		Game.Log("fleet action with feedback {0} started : ETA {1}", Id, EstimatedTimeOfArrival);
		return true;
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// Ending the turn ends the action regardless of its arrival time.
		TerminateAction();
	}

	public override void ServerUpdate(PlayerController playerController)
	{
		base.ServerUpdate(playerController);
		if (Game.Time >= EstimatedTimeOfArrival + this.NewFleetActionWithFeedbackDefinition.DelayAfterFeedbackWithModifier)
		{
			Game.Log("fleet action with feedback {0} finished : ETA {1}, Game.Time {2}, true ETA {3}", Id, EstimatedTimeOfArrival, Game.Time, EstimatedTimeOfArrival + NewFleetActionWithFeedbackDefinition.DelayAfterFeedbackWithModifier);
			// The action is flagged as waiting before the terminate order is posted under the
			// fleet's empire index.
			SetAsWaitingForTerminationSignal();
			Order order = new OrderTerminateEntityAction(FleetEmpireIndex, Id);
			playerController.PostOrder(order);
		}
	}
}
