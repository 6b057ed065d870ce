/*
 * Event for a newly unlocked technology stage that feeds scoring and population reactions. The
 * empire fills all three roles of the raising context. The population definitions come straight
 * from the stage definition, and a flag records whether a notification should show.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventTechnologyStageUnlocked : EmpireEvent, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// The constructor parameter eraDefinition is stored as StageDefinition.
	/// </summary>
	public EventTechnologyStageUnlocked(Empire empire, TechnologyStageDefinition eraDefinition, bool showNotification) : base(empire, new object[0])
	{
		this.StageDefinition = eraDefinition;
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
		this.ShowNotification = showNotification;
	}

	public TechnologyStageDefinition StageDefinition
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
			// Not an iterator, so the stage definition is dereferenced when this property is read,
			// and its sequence is returned as it is.
			return this.StageDefinition.PopulationEventDefinitions;
		}
	}

	public bool ShowNotification
	{
		get;
		private set;
	}

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            // Static reference name from ScoreProviderEvent that identifies this event to the
            // score system.
            return ScoreProviderEvent.TechnologyStageUnlocked;
        }
    }

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
    {
        get
        {
            return this.Empire;
        }
    }

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
    {
        get
        {
            return this.Instigator;
        }
    }
}
