/// <summary>
/// Exposes a constellation.
/// </summary>
public interface IConstellationProvider
{
	Constellation Constellation { get; }
}
