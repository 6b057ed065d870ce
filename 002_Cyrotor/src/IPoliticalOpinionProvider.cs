/// <summary>
/// Exposes an array of PopulationDefinition politics definitions.
/// </summary>
public interface IPoliticalOpinionProvider
{
	PopulationDefinition.PopulationPoliticsDefinition[] PopulationPoliticsDefinitions { get; }
}
