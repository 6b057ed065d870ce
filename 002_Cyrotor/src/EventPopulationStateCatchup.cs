/*
 * Empire event that raises one given population definition against a specific population. It
 * builds its raising context from the owner, the instigator and any game entity as context.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationStateCatchup : EmpireEvent, ITargetedPopulationEventProvider
{
    private readonly PopulationEventDefinition populationEventDefinition;

    public EventPopulationStateCatchup(Empire empire, Empire instigator, IGameEntity context, Population population, PopulationEventDefinition populationEventDefinition) :
        base(empire, instigator)
    {
        this.populationEventDefinition = populationEventDefinition;
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, instigator, context);
        this.Population = population;
    }

    /// <summary>
    /// Shorter form used when the empire instigates its own event; it forwards the empire twice.
    /// </summary>
    public EventPopulationStateCatchup(Empire empire, IGameEntity context, Population population, PopulationEventDefinition populationEventDefinition)
        : this(empire, empire, context, population, populationEventDefinition)
    {
    }

    public Population Population { get; private set; }

    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        // Yields exactly the stored definition once, null included, with no database lookup.
        get { yield return this.populationEventDefinition; }
    }
}
