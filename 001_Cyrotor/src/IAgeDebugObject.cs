/// <summary>
/// Objects that dump their state and check it, optionally recovering.
/// </summary>
public interface IAgeDebugObject
{
	void Dump(AgeDebug.Dump dump);

	void CheckInternalState(bool recoverIFP = true);
}
