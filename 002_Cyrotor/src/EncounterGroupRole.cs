/// <summary>
/// Encounter group roles; Undefined is -1, so the default value is Attacker.
/// </summary>
public enum EncounterGroupRole
{
	Undefined = -1, 
	Attacker, 
	Defender, 
	Spectator
}
