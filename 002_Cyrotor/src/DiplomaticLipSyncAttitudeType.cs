/// <summary>
/// Attitudes used for diplomatic lip sync, where Unset is the zero value.
/// </summary>
public enum DiplomaticLipSyncAttitudeType
{
	Unset, 
	Angry, 
	Cocky, 
	Elated, 
	Offended, 
	Scared, 
	Sly, 
	Suspicious, 
	Warm
}
