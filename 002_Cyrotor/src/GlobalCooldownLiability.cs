/// <summary>
/// Whether a global cooldown applies: default behaviour, forced ignore or forced check.
/// </summary>
public enum GlobalCooldownLiability
{
	Default,
	ForceIgnore,
	ForceCheck
}
