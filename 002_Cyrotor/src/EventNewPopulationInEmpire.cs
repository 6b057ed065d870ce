/*
 * Reports a new population affinity joining an empire. The event stores the affinity and builds a
 * raising context that uses the empire in all three slots. It supplies the NewPopulationInEmpire
 * score name. Each enumeration of PopulationEventDefinitions yields one definition found under a
 * fixed name, whatever the affinity.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class EventNewPopulationInEmpire : EmpireEvent, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	public EventNewPopulationInEmpire(Empire empire, StaticString affinity) : base(empire)
	{
		this.Affinity = affinity;
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}

	public StaticString Affinity { get; private set; }

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            return ScoreProviderEvent.NewPopulationInEmpire;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext
    {
        get;
        private set;
    }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
            PopulationEventDefinition eventDefinition = null;

            // The lookup ignores Affinity, so every affinity maps to the same definition; the
            // result is asserted and then yielded.
            bool eventDefinitionFetched = eventDatabase.TryGetValue(ReadOnlyPopulationPoliticalEventDefinitionName, out eventDefinition);
            Game.Assert(eventDefinitionFetched, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationPoliticalEventDefinitionName);
            yield return eventDefinition;
        }
    }

    private static readonly StaticString ReadOnlyPopulationPoliticalEventDefinitionName = "PopulationPoliticalEventNewPopulationInEmpire";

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
