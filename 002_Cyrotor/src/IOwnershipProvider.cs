/// <summary>
/// Reports an owner name, a float ownership value and a per-turn ownership value.
/// </summary>
public interface IOwnershipProvider
{
	string Owner();

	float GetOwnership();

	float GetOwnershipPerTurn();
}
