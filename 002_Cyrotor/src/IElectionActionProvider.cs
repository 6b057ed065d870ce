/// <summary>
/// Exposes a single election action info object.
/// </summary>
public interface IElectionActionProvider
{
	ElectionActionInfo ElectionActionInfo { get; }
}
