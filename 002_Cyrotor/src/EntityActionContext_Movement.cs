/*
 * Context describing one move from a start node position to a goal position, with its cost,
 * progress values at departure and arrival, and departure and arrival times. Binary keeps every
 * field, in this order: start, goal, cost, progress at departure, progress at arrival, departure
 * time, arrival time. That order differs from the constructor's parameter order. XML keeps the
 * positions, cost and progress values, but not the times.
 */
using System.IO;
using Cyrotor.Serialization;

public class EntityActionContext_Movement : EntityActionContext
{
	public EntityActionContext_Movement()
	{
	}

	public EntityActionContext_Movement(NodePosition startPosition, NodePosition goalPosition, float movementCost, float movementProgressAtDeparture, double estimatedTimeOfDeparture, float movementProgressAtArrival, double estimatedTimeOfArrival)
	{
		this.StartPosition = startPosition;
		this.GoalPosition = goalPosition;
		this.MovementProgressAtDeparture = movementProgressAtDeparture;
		this.MovementProgressAtArrival = movementProgressAtArrival;
		this.EstimatedTimeOfDeparture = estimatedTimeOfDeparture;
		this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
		this.MovementCost = movementCost;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.StartPosition = serializer.SerializeElement<NodePosition>("StartPosition", this.StartPosition);
		this.GoalPosition = serializer.SerializeElement<NodePosition>("GoalPosition", this.GoalPosition);
		this.MovementProgressAtDeparture = serializer.SerializeElement<float>("MovementProgressAtDeparture", this.MovementProgressAtDeparture);
		this.MovementProgressAtArrival = serializer.SerializeElement<float>("MovementProgressAtArrival", this.MovementProgressAtArrival);
		this.MovementCost = serializer.SerializeElement<float>("MovementCost", this.MovementCost);
		// The times are not stored in XML, so on read both are reset to the current game time. For
		// example, a move saved with departure 8.0 and arrival 12.5 and loaded when Game.Time is
		// 10.0 gets 10.0 for both.
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			this.EstimatedTimeOfDeparture = Game.Time;
			this.EstimatedTimeOfArrival = Game.Time;
		}
	}

	/// <summary>
	/// The two times are doubles, matching Game.Time; the cost and progress values are floats.
	/// </summary>
	public double EstimatedTimeOfArrival { get; private set; }

	public double EstimatedTimeOfDeparture { get; private set; }

	public NodePosition GoalPosition { get; private set; }

	public float MovementCost { get; private set; }

	public float MovementProgressAtArrival { get; private set; }

	public float MovementProgressAtDeparture { get; private set; }

	public NodePosition StartPosition { get; private set; }

	public override void Serialize(BinaryWriter writer)
	{
		NodePosition.Serialize(writer, this.StartPosition);
		NodePosition.Serialize(writer, this.GoalPosition);
		writer.Write(this.MovementCost);
		writer.Write(this.MovementProgressAtDeparture);
		writer.Write(this.MovementProgressAtArrival);
		writer.Write(this.EstimatedTimeOfDeparture);
		writer.Write(this.EstimatedTimeOfArrival);
	}

	/// <summary>
	/// The fields are written back to back with no names or lengths, so reads must follow the order
	/// in Serialize exactly.
	/// </summary>
	public override void Deserialize(BinaryReader reader)
	{
		this.StartPosition = NodePosition.Deserialize(reader);
		this.GoalPosition = NodePosition.Deserialize(reader);
		this.MovementCost = reader.ReadSingle();
		this.MovementProgressAtDeparture = reader.ReadSingle();
		this.MovementProgressAtArrival = reader.ReadSingle();
		this.EstimatedTimeOfDeparture = reader.ReadDouble();
		this.EstimatedTimeOfArrival = reader.ReadDouble();
	}

	public override string ToString()
	{
		return string.Format("{0}, {1}->{2} (Cost: {3}) from {4} to {5}.", new object[]
		{
			base.ToString(),
			this.StartPosition.NodeIndex,
			this.GoalPosition.NodeIndex,
			this.MovementCost,
			this.MovementProgressAtDeparture,
			this.MovementProgressAtArrival,
			this.EstimatedTimeOfDeparture,
			this.EstimatedTimeOfArrival
		});
	}
}
