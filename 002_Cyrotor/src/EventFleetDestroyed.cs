/*
 * Fleet event that also serves as a score source under the literal key FleetDestroyed. The
 * interface's Empire and Instigator are implemented explicitly and forward to the inherited
 * properties, so they can be reached only through IScoreProviderEvent.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;


public class EventFleetDestroyed : EventOnFleet, IScoreProviderEvent
{
	#region Constructors and Destructor

	public EventFleetDestroyed(Empire empire, Fleet fleet)
		: base(empire, fleet)
	{
	}
	#endregion

	#region IScoreProviderEvent Members

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			return "FleetDestroyed";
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
