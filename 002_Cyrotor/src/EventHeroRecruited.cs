/*
 * Reports a recruited hero. The notificationOnly flag decides whether gameplay effects follow.
 * When it is true, the raising context stays null, the score name is the empty string, and
 * PopulationEventDefinitions yields nothing. Otherwise one definition is looked up under a name
 * that carries the hero's politics.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class EventHeroRecruited : EventOnHero, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	public EventHeroRecruited(Empire empire, Hero hero, bool notificationOnly = false) : base(empire, hero)
	{
		// The flag is the inverse of notificationOnly, so a call that omits the optional argument
		// triggers effects.
		this.triggerGameplayEffects = !notificationOnly;
		
        // raisingContext is readonly and assigned only here, so notification-only events expose
        // null from PopulationEventRaisingContext.
        if (this.triggerGameplayEffects)
        {
            this.raisingContext = new PopulationEventRaisingContext(empire, empire, empire);
        }
	}

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            if (this.triggerGameplayEffects)
            {
                return ScoreProviderEvent.HeroRecruited;
            }

            // An empty name is returned in the notification-only case instead of a score
            // reference.
            return string.Empty;
        }
    }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            if (this.triggerGameplayEffects)
            {
                IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
                PopulationEventDefinition eventDefinition = null;

                // The name is formatted as "{0}_{1}", so politics P gives
                // "PopulationPoliticalEventHeroRecruited_P".
                StaticString eventName = string.Format("{0}_{1}", ReadOnlyPopulationEventDefinitionHeroRecruited, this.Hero.Definition.Politics);

                bool eventDefinitionFetched = eventDatabase.TryGetValue(eventName, out eventDefinition);
                Game.Assert(eventDefinitionFetched, "Could not find PopulationEventDefinition '{0}'", eventName);
                yield return eventDefinition;
            }
            else
            {
                // Ends the iterator at once, so enumeration gives an empty sequence.
                yield break;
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

    private static readonly StaticString ReadOnlyPopulationEventDefinitionHeroRecruited = "PopulationPoliticalEventHeroRecruited";

    private readonly PopulationEventRaisingContext raisingContext;

    private bool triggerGameplayEffects;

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
