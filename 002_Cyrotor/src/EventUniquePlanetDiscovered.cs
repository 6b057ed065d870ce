/*
 * Reports a unique planet found at a game node. It feeds scoring under the fixed unique-planet
 * reference, whichever planet it is.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventUniquePlanetDiscovered : EventOnGameNode, IScoreProviderEvent
{
	public EventUniquePlanetDiscovered(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, Planet uniquePlanet) : base(empire, gameNode)
	{
		UniquePlanet = uniquePlanet;
	}

	public Planet UniquePlanet { get; private set; }

	public StaticString ScoreProviderReferenceName
	{
		get { return ScoreProviderEvent.UniquePlanetDiscovered; }
	}

	#region IScoreProviderEvent

	/// <summary>
	/// Explicit interface members forward to the base event's empire and instigator.
	/// </summary>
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
