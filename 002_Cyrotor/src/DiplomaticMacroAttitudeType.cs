/// <summary>
/// Broad diplomatic attitudes, where Neutral is the zero and default value.
/// </summary>
public enum DiplomaticMacroAttitudeType
{
	Neutral, 
	Friendly, 
	Hostile
}
