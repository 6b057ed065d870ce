/*
 * A star system node event that reports itself to scoring under the AcademyDiscovered reference.
 * It exposes its base empire and instigator through explicit IScoreProviderEvent members.
 */
using Cyrotor;

public class EventAcademyDiscovered : EventOnStarSystemNode, IScoreProviderEvent
{
	public EventAcademyDiscovered(Empire empire, Empire instigator, StarSystemNode starSystemNode) : base(empire, instigator, starSystemNode)
	{
	}

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.AcademyDiscovered;
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
	{
		get
		{
			return base.Empire;
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
	{
		get
		{
			return base.Instigator;
		}
	}
}
