/// <summary>
/// Exposes a single read-only description string.
/// </summary>
public interface IDescriptionProvider
{
	string Description { get; }
}
