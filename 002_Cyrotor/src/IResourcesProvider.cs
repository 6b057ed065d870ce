/// <summary>
/// Exposes the resources as a single string property.
/// </summary>
public interface IResourcesProvider
{
  string ResourcesToString { get; }

}
