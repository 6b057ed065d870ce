/// <summary>
/// Empire point gain for a cost context, given both as a float and as a string.
/// </summary>
public interface IEmpirePointGainProvider
{
	float GetEmpirePointGain(ICostResolutionContext costResolutionContext);
	string GetEmpirePointGainString(ICostResolutionContext costResolutionContext);
}
