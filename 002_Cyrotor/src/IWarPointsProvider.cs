/// <summary>
/// Tries to apply a war points gain, returning a bool result.
/// </summary>
public interface IWarPointsProvider
{
	bool TryApplyWarPointsGain();
}
