/// <summary>
/// Exposes one flag stating whether resource surplus is consumed.
/// </summary>
public interface IResourceSurplusConsumer
{
    bool ConsumeResourceSurplus { get; }
}
