/*
 * Carries an empire's technology unlock as an event that can feed both scoring and population
 * events. The score reference comes from the technology definition. The population events it
 * exposes are the definition's own, unless the constructor was told not to apply them; in that
 * case the sequence is empty.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTechnologyUnlocked : EmpireEvent, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	public TechnologyDefinition TechnologyDefinition { get; private set; }

	bool applyPopulationEvents;

	public EventTechnologyUnlocked(Empire empire, TechnologyDefinition technologyDefinition, bool showNotification, bool applyPopulationEvents = true) : base(empire)
	{
		this.TechnologyDefinition = technologyDefinition;
		// The empire fills all three context slots, so population events raised from this unlock
		// are tied to the unlocking empire alone.
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
		ShowNotification = showNotification;
		this.applyPopulationEvents = applyPopulationEvents;
	}

	#region IScoreProviderEvent

	public StaticString ScoreProviderReferenceName
	{
		get { return TechnologyDefinition.ScoreProviderReference; }
	}

	#endregion

	#region IPopulationEventProvider

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	#endregion

	#region IPopulationEventDefinitionProvider

	public System.Collections.Generic.IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The flag is checked on each enumeration, so a false flag yields an empty sequence,
			// not null.
			if (!applyPopulationEvents)
			{
				yield break;
			}
			foreach (var populationEventDefinition in TechnologyDefinition.PopulationEventDefinitions)
			{
				yield return populationEventDefinition;
			}
		}
	}

	public bool ShowNotification { get; private set; }

	#endregion

	#region IScoreProviderEvent

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
	{
		get { return base.Empire; }
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
	{
		get { return base.Instigator; }
	}

	#endregion
}
