/*
 * Node event for a fleet docking, scored under ScoreProviderEvent.OwnedFleetDockedToNode. The
 * empire and node go to the base while the fleet is kept here. Explicit interface members forward
 * Empire and Instigator to the inherited values, so they can be reached only through
 * IScoreProviderEvent.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class EventFleetDocked : EventOnGameNode, IScoreProviderEvent
{
	#region Constructors and Destructor

	public EventFleetDocked(Empire empire, GameNode node, Fleet fleet)
		: base(empire, node)
	{
		this.Fleet = fleet;
	}
	#endregion

	#region Public Properties

	public Fleet Fleet { get; private set; }

	#endregion

	#region IScoreProviderEvent Members

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.OwnedFleetDockedToNode;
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
	#endregion
}
