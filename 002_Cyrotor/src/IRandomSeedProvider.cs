/// <summary>
/// Exposes an integer random seed through a single read-only property.
/// </summary>
public interface IRandomSeedProvider
{
    int RandomSeed { get; }
}
