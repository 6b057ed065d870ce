/// <summary>
/// Adds a raising context to the inherited population event definitions.
/// </summary>
public interface IPopulationEventProvider : IPopulationEventDefinitionProvider
{
	PopulationEventRaisingContext PopulationEventRaisingContext { get; }
}
