/*
 * Reports a hero's injury as one population event and a HeroInjured score entry. The raising
 * context uses the empire in all three slots and is set once in the constructor. Each enumeration
 * of PopulationEventDefinitions queries the database again and yields exactly one definition,
 * found under a fixed name.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class EventHeroInjured : EventOnHero, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	public EventHeroInjured(Empire empire, Hero hero):base(empire, hero)
	{
        this.raisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
            PopulationEventDefinition eventDefinition = null;

            // The lookup is asserted, and the result is yielded either way.
            bool eventDefinitionFetched = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionName, out eventDefinition);
            Game.Assert(eventDefinitionFetched, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionName);
            yield return eventDefinition;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext
    {
        get
        {
            return this.raisingContext;
        }
    }

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            return ScoreProviderEvent.HeroInjured;
        }
    }

    private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventHeroInjured";

    private readonly PopulationEventRaisingContext raisingContext;

    /// <summary>
    /// These explicit interface members pass the base Empire and Instigator through to score
    /// handling.
    /// </summary>
    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
    {
        get
        {
            return base.Empire;
        }
    }

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
    {
        get
        {
            return base.Instigator;
        }
    }
}
