/// <summary>
/// Two technique log contexts, Command and Step, numbered 0 and 1.
/// </summary>
public enum AgeTechniqueLogContext
{
	Command,
	Step,
}
