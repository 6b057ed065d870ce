/// <summary>
/// Aliased states: Green and Valid are 0; Yellow, Compatible and RequiresWorkhopSubscription are 1;
/// Red, Error and Invalid are 2; Undefined is -1.
/// </summary>
public enum RuntimeModuleConfigurationState : int
{
	Undefined = -1,
	Green,
	Yellow,
	Red,
	Valid = 0,
	Compatible,
	RequiresWorkhopSubscription = 1,
	Error,
	Invalid = 2
}
