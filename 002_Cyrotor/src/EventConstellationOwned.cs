/*
 * Constellation event that reports to score consumers under the fixed constellation-owned key. It
 * exposes the base event's empire and instigator through the score interface.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventConstellationOwned : EventOnConstellation, IScoreProviderEvent
{
	public StaticString ScoreProviderReferenceName => ScoreProviderEvent.ConstellationOwned;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire => base.Empire;

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator => base.Instigator;

	public EventConstellationOwned(Empire empire, Constellation constellation)
		: base(empire, constellation)
	{
	}
}
