/// <summary>
/// Reports the integer number of remaining charge turns.
/// </summary>
public interface IPlanetDestructionInfosProvider
{
	int RemainingChargeTurns { get; }
}
