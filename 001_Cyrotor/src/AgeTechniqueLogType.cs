/// <summary>
/// Three technique log levels, Info, Warning and Error, numbered 0 to 2.
/// </summary>
public enum AgeTechniqueLogType
{
	Info,
	Warning,
	Error,
}
