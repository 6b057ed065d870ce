/// <summary>
/// Exposes one read-only float, MovementPointCost.
/// </summary>
public interface IMovementPointCostProvider
{
	float MovementPointCost { get; }
}
