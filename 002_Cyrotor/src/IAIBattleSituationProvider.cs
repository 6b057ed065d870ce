/// <summary>
/// Exposes the AI's battle situations as an array.
/// </summary>
public interface IAIBattleSituationProvider
{
	AIBattleSituation[] AIBattleSituations { get; }
}
