/// <summary>
/// Lifecycle stages a galaxy view technique reports as it changes: loaded, ready, releasing, then
/// released.
/// </summary>
public enum GalaxyViewTechniqueChangeAction
{
	Loaded,
	Ready,
	Releasing,
	Released
}
