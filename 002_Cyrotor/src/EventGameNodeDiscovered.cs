/*
 * Abstract base for node discovery events. It keeps the node's exploration state from before the
 * discovery and implements the score interface's Empire and Instigator. Each subclass must supply
 * its own ScoreProviderReferenceName.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;


public abstract class EventGameNodeDiscovered : EventOnGameNode, IScoreProviderEvent
{
	#region Constructors and Destructor

	public EventGameNodeDiscovered(Cyrotor.Unity.Game.Empire empire, GameNode node, EntityExploration.State previousState)
		: base(empire, node)
	{
		this.PreviousState = previousState;
	}
	#endregion

	#region Public Properties

	public EntityExploration.State PreviousState { get; private set; }
	#endregion

	#region IScoreProviderEvent Members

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
	#endregion

	#region Properties

	/// <summary>
	/// Abstract, so every concrete discovery event has to choose its own score key.
	/// </summary>
	public abstract StaticString ScoreProviderReferenceName { get; }
	#endregion
}
