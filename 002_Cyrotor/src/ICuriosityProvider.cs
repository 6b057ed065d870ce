/// <summary>
/// Exposes a curiosity and its construction cost given as a string.
/// </summary>
public interface ICuriosityProvider
{
	Curiosity Curiosity { get; }
	string ConstructionCost { get; }
}
