/*
 * Raises a population event and a score entry when a hero is given an assignation, and picks names
 * by whether that assignation is a Fleet or a ColonizedStarSystem. The constructor fixes the
 * raising context once, and the other members read it or the stored hero and assignation.
 * PopulationEventDefinitions is an iterator, so it looks up definitions by name in the
 * PopulationEventDefinition database again on each enumeration. Any other assignation type makes
 * both ScoreProviderReferenceName and the definition lookup throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class EventHeroAssigned : EmpireEvent, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	public EventHeroAssigned(Empire empire, Hero hero, IHeroAssignation heroAssignation):base(empire)
	{
		this.Hero = hero;
		this.HeroAssignation = heroAssignation;
        // For a fleet, the empire fills all three context slots; for anything else, the
        // assignation object itself is passed as the third argument.
        if(heroAssignation is Fleet) 
        {
            this.raisingContext = new PopulationEventRaisingContext(empire, empire, empire);
        }
        else
        {
            this.raisingContext = new PopulationEventRaisingContext(empire, empire, heroAssignation);
        }
	}

	public Hero Hero { get; private set; }

	public IHeroAssignation HeroAssignation { get; private set; }

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            // Fleet is tested before ColonizedStarSystem, and any other type throws instead of
            // returning a name.
            if (this.HeroAssignation is Fleet)
            {
                return ScoreProviderEvent.HeroAssignedToFleet;
            }

            if (this.HeroAssignation is ColonizedStarSystem)
            {
                return ScoreProviderEvent.HeroAssignedToSystem;
            }

            throw new ArgumentException("Unhandled hero assignation");
        }
    }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
            PopulationEventDefinition eventDefinition = null;

            // Because this runs inside an iterator, an ArgumentException for an unhandled
            // assignation surfaces on the first MoveNext, not when the property is read.
            StaticString eventName = ResolveEventName(this.HeroAssignation, this.Hero);
            bool eventDefinitionFetched = eventDatabase.TryGetValue(eventName, out eventDefinition);
            Game.Assert(eventDefinitionFetched, "Could not find PopulationEventDefinition '{0}'", eventName);
            yield return eventDefinition;

            // Only system assignations may add a second definition, and only when it exists in the
            // database, so the sequence holds one or two items.
            if (this.HeroAssignation is ColonizedStarSystem)
            {
                // The hero's PoliticsReference.Name is appended with no separator, for example
                // "PopulationPoliticalEventHeroAssignedToSystem" followed directly by that name.
                eventName = ReadOnlyPopulationEventDefinitionHeroAssignedToSystem + this.Hero.Definition.PoliticsReference.Name;
                if (eventDatabase.TryGetValue(eventName, out eventDefinition))
                {
                    yield return eventDefinition;
                }
            }
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext
    {
        get
        {
            return this.raisingContext;
        }
    }

    /// <summary>
    /// For a fleet the name gets "_" and the hero's Politics, so Politics P gives
    /// "PopulationPoliticalEventHeroAssignedToFleet_P"; a system gets the plain base name.
    /// </summary>
    private static StaticString ResolveEventName(IHeroAssignation assignation, Hero hero)
    {
        if (assignation is Fleet)
        {
            return ReadOnlyPopulationEventDefinitionHeroAssignedToFleet + "_" + hero.Definition.Politics;
        }

        if (assignation is ColonizedStarSystem)
        {
            return ReadOnlyPopulationEventDefinitionHeroAssignedToSystem;
        }

        throw new ArgumentException("Unhandled hero assignation");
    }

    private static readonly StaticString ReadOnlyPopulationEventDefinitionHeroAssignedToFleet = "PopulationPoliticalEventHeroAssignedToFleet";

    private static readonly StaticString ReadOnlyPopulationEventDefinitionHeroAssignedToSystem = "PopulationPoliticalEventHeroAssignedToSystem";

    private readonly PopulationEventRaisingContext raisingContext;

    /// <summary>
    /// These explicit interface members forward the base Empire and Instigator.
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
