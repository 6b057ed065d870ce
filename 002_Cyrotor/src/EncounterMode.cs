/// <summary>
/// Ways to resolve an encounter: automatically, manually, or by retreating.
/// </summary>
public enum EncounterMode
{
	Auto, 
	Manual, 
	Retreat
}
