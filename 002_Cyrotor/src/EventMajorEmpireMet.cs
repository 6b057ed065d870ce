/*
 * Records that one major empire saw another. The base Empire is the one that saw, the Instigator
 * is the one seen, and the third base argument is null. The raising context targets the viewing
 * empire in all three slots. The event also exposes the witnessing entity, the MajorEmpireMet
 * score name and one population definition looked up on each enumeration.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class EventMajorEmpireMet : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IEventWitnessed, IPopulationEventDefinitionProvider
{
    public EventMajorEmpireMet(Empire empireWhoSaw, Cyrotor.Unity.Game.Empire empireWhoHasBeenSeen, IGameEntityWithVision witness) : base(empireWhoSaw, empireWhoHasBeenSeen, null)
    {
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empireWhoSaw, empireWhoSaw, empireWhoSaw);
        this.Witness = witness;
    }

    /// <summary>
    /// This is an alias for base.Instigator, set from the second constructor argument.
    /// </summary>
    public Cyrotor.Unity.Game.Empire EmpireWhoHasBeenSeen
    {
        get
        {
            return base.Instigator;
        }
    }

    /// <summary>
    /// This is an alias for base.Empire.
    /// </summary>
    public Cyrotor.Unity.Game.Empire EmpireWhoSaw
    {
        get
        {
            return base.Empire;
        }
    }

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            return ScoreProviderEvent.MajorEmpireMet;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext
    {
        get;
        private set;
    }

    public IGameEntityWithVision Witness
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

            // The fixed-name lookup is asserted, and its result is yielded whether or not it was
            // found.
            bool eventDefinitionFetched = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionMajorMet, out eventDefinition);
            Game.Assert(eventDefinitionFetched, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionMajorMet);
            yield return eventDefinition;
        }
    }

    private static readonly StaticString ReadOnlyPopulationEventDefinitionMajorMet = "PopulationPoliticalEventMajorEmpireMet";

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
