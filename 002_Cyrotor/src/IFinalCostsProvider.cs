/// <summary>
/// Turns an ICostResolutionContext into a string of final costs through its single method.
/// </summary>
public interface IFinalCostsProvider
{
    string GetFinalCostsString(ICostResolutionContext costResolutionContext);
}
