/// <summary>
/// Exposes one read-only string, PoliticalModifier.
/// </summary>
public interface IPoliticalModifierProvider
{
	string PoliticalModifier { get; }
}
