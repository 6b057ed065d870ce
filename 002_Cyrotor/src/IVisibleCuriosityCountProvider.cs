/// <summary>
/// Exposes one read-only count of searchable curiosities to its consumers.
/// </summary>
public interface IVisibleCuriosityCountProvider
{
	int SearchableCuriosityCount { get; }
}
