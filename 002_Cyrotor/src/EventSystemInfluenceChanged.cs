/*
 * Population event for a change in a system's influence state. The definition name is built from
 * the system's current InfluenceState when the sequence is enumerated, not when the event is
 * created. The initiator goes to the base in a one-element array and into the raising context.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventSystemInfluenceChanged : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public EventSystemInfluenceChanged(Empire empire, Empire initiator, ColonizedStarSystem starSystem) : base(empire, new object[]
	{
		initiator
	})
	{
		this.StarSystem = starSystem;
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, initiator, starSystem);
	}

	public ColonizedStarSystem StarSystem
	{
		get;
		private set;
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
            // The None state has no matching definition, so the sequence ends empty.
            if (ColonizedStarSystem.ColonizedInfluenceState.None == this.StarSystem.InfluenceState)
            {
                yield break;
            }

            // The enum is concatenated by its member name, so a state named X looks up
            // "PopulationPoliticalEventSystemInfluenceX".
            string eventName = "PopulationPoliticalEventSystemInfluence" + this.StarSystem.InfluenceState;
            IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
            PopulationEventDefinition definition = null;
            // Unlike the other population events, a missing name here ends the sequence silently
            // with no log.
            if (!database.TryGetValue(eventName, out definition))
            {
                yield break;
            }

            yield return definition;
            yield break;
        }
    }
}
