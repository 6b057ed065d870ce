/*
 * Base event for a resource transfer on a colonized star system that also feeds the population
 * system. The constructor builds the raising context from the same empire, instigator and system
 * it gives the base, and keeps the population event name. PopulationEventDefinitions later turns
 * that name into at most one definition.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class EventResourcesTransferOnSystem : EventOnResourcesTransfer, IPopulationEventProvider, IPopulationEventDefinitionProvider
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
			// The lookup runs lazily each time the sequence is enumerated, not at construction, so
			// a definition added to the database later is still found.
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition;
			// An unknown name logs an error and ends the sequence empty, so callers get zero
			// definitions rather than a null entry.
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

	public EventResourcesTransferOnSystem(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem, string notificationEventName, string populationEventName) : base(empire, instigator, colonizedStarSystem, notificationEventName)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem);
		this.PopulationEventName = populationEventName;
	}
}
