/*
 * Contract for anything that can be built. It combines the category, cost, prerequisite, score,
 * effect and gain provider interfaces with a name, tags, descriptors for the in-progress and
 * queued states, and a construction-queue entity action. It adds stackable and hidden flags and a
 * count of additional GUIDs. Availability is checked per empire and context entity, and
 * NotifyConstructionUsage reports a Construction together with a bool usage flag.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
public interface IConstructible : ICategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider, IScoreProviderProvider, IPopulationEventDefinitionProvider, IDescriptorEffectInQueueProvider, ISupervisorGainProvider, IDescriptorEffectProvider
{
	StaticString Name { get; }

	Tags Tags { get; }

	SimulationDescriptor[] InProgressDescriptors { get; }

	SimulationDescriptor[] QueuedDescriptors { get; }

	EntityActionDefinition ConstructionQueueEntityActionDefinition { get; }

	bool Stackable { get; }

	bool Hidden { get; }

	int AdditionalGUIDsCount { get; }

	bool IsAvailableOnContext(Empire empire, IGameEntity context);

	void NotifyConstructionUsage(Construction construction, bool usage);
}
