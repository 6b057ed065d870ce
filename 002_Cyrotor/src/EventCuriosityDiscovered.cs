/*
 * Curiosity event that gives score consumers the curiosity definition's score key. When the
 * constructor flag is set, it also gives population consumers the definition's population events.
 * With the flag off, the definition sequence is empty and the raising context stays null. The list
 * of effect infos is stored as passed.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventCuriosityDiscovered : EventOnCuriosity, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// This is a public field, not a property, so any holder of the event can replace the list. The
	/// caller's list is stored by reference.
	/// </summary>
	public List<CuriosityEffectInfo> CuriositiesEffectInfos;

	private bool triggerPopulationEvents;

	public StaticString ScoreProviderReferenceName => base.Curiosity.CuriosityDefinition.ScoreProviderReference;

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The flag is checked when enumeration starts, so a false flag yields nothing,
			// whatever the curiosity defines.
			if (!triggerPopulationEvents)
			{
				yield break;
			}
			IEnumerable<PopulationEventDefinition> populationEventDefinitions = base.Curiosity.CuriosityDefinition.PopulationEventDefinitions;
			foreach (PopulationEventDefinition populationEventDefinition in populationEventDefinitions)
			{
				yield return populationEventDefinition;
			}
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire => base.Empire;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator => base.Instigator;

	public EventCuriosityDiscovered(Empire empire, Curiosity curiosity, List<CuriosityEffectInfo> curiositiesEffectInfos, bool triggerPopulationEvents)
		: base(empire, curiosity)
	{
		CuriositiesEffectInfos = curiositiesEffectInfos;
		this.triggerPopulationEvents = triggerPopulationEvents;
		// The raising context is created only when population events are enabled, so readers must
		// allow for a null context otherwise.
		if (triggerPopulationEvents)
		{
			PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
		}
	}
}
