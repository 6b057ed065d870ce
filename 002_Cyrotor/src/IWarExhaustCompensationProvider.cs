/// <summary>
/// Game entity that computes a float war exhaust compensation for a given empire.
/// </summary>
public interface IWarExhaustCompensationProvider : IGameEntity
{
	float ComputeWarExhaustCompensation(Empire compensatedEmpire);
}
