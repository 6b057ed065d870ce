/*
 * Planet event for terraforming that reports to scoring under the planet-terraformed score name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPlanetTerraformed : EventOnPlanet, IScoreProviderEvent
{
    public EventPlanetTerraformed(Empire empire, Planet planet)
        : base(empire, planet)
    { }

    public StaticString ScoreProviderReferenceName
    {
        get { return ScoreProviderEvent.PlanetTerraformed; }
    }
}
