/*
 * Fleet version of the resource transfer event. The owning empire is passed twice, as target and
 * instigator, to both the base and the raising context. The population definition is found by the
 * name given at construction.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventResourcesTransferStartedOnFleet : EventOnFleet, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public PopulationEventRaisingContext PopulationEventRaisingContext
	{
		get;
		protected set;
	}

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition;
			// A missing name logs an error and yields nothing, so enumeration returns an empty
			// sequence.
			if (!eventDatabase.TryGetValue(this.PopulationEventName, out eventDefinition))
			{
				Game.LogError("Could not find PopulationEventDefinition '{0}'", new object[]
				{
					this.PopulationEventName
				});
				yield break;
			}
			yield return eventDefinition;
			yield break;
		}
	}

	public string PopulationEventName
	{
		get;
		private set;
	}

	public EventResourcesTransferStartedOnFleet(Empire empire, Fleet fleet, string populationEventName) : base(empire, empire, fleet)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, fleet);
		this.PopulationEventName = populationEventName;
	}
}
