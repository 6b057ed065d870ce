/*
 * Records that an empire saw a minor empire. The viewing empire becomes the base Empire and the
 * seen one the Instigator, with null as the third base argument. The raising context uses the
 * viewing empire in all three slots. The event also exposes the witness, the MinorEmpireMet score
 * name and one population definition, looked up on each enumeration.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class EventMinorEmpireMet : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IEventWitnessed, IPopulationEventDefinitionProvider
{
	public EventMinorEmpireMet(Empire empireWhoSaw, Cyrotor.Unity.Game.Empire empireWhoHasBeenSeen, IGameEntityWithVision witness) : base(empireWhoSaw, empireWhoHasBeenSeen, null)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empireWhoSaw, empireWhoSaw, empireWhoSaw);
		Witness = witness;
	}

	/// <summary>
	/// This is an alias for base.Instigator.
	/// </summary>
	public Cyrotor.Unity.Game.Empire EmpireWhoHasBeenSeen
	{
		get
		{
			return base.Instigator;
		}
	}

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
            return ScoreProviderEvent.MinorEmpireMet;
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

            // The lookup is asserted, and the definition is yielded unconditionally afterward.
            bool eventDefinitionFetched = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionMinorMet, out eventDefinition);
            Game.Assert(eventDefinitionFetched, "Could not find PopulationEventDefinition '{0}'", ReadOnlyPopulationEventDefinitionMinorMet);
            yield return eventDefinition;
        }
    }

    private static readonly StaticString ReadOnlyPopulationEventDefinitionMinorMet= "PopulationPoliticalEventMinorEmpireMet";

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
