/*
 * Empire event for a finished constructible. Its score key and population definitions are read
 * from the constructible on every access, so a constructible must be supplied for those members to
 * work. The raising context combines the empire, the base event's instigator and the context
 * entity.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventConstructionCompleted : EmpireEvent, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	private readonly PopulationEventRaisingContext populationEventRaisingContext;

	public IGameEntity Context { get; private set; }

	public IConstructible Constructible { get; private set; }

	public StaticString ScoreProviderReferenceName => Constructible.ScoreProviderReference;

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions => Constructible.PopulationEventDefinitions;

	public PopulationEventRaisingContext PopulationEventRaisingContext => populationEventRaisingContext;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire => base.Empire;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator => base.Instigator;

	public EventConstructionCompleted(Empire empire, IGameEntity context, IConstructible constructible)
		: base(empire)
	{
		Context = context;
		Constructible = constructible;
		// The instigator comes from the base event and is cast to Empire, the same way the buyout
		// event builds its context.
		populationEventRaisingContext = new PopulationEventRaisingContext(empire, (Empire)base.Instigator, context);
	}
}
