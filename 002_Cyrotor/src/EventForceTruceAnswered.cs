/*
 * Forced-truce event that records which empire answered and the ForceTruce.State of that answer.
 * All the truce terms are forwarded unchanged to EventForceTruce, so the answer carries the full
 * terms as well.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;


public class EventForceTruceAnswered : EventForceTruce
{
	public EventForceTruceAnswered(Empire empire, Empire empireWhichAnswered, ForceTruce.State state, DiplomaticTribute[] diplomaticTributes, List<KeyValuePair<GameEntityGUID, float>> winnerCompensationsPerEntity, List<KeyValuePair<GameEntityGUID, float>> looserCompensationsPerEntity, float warExhaust, float totalWarExhaustCompensation)
		: base(empire, diplomaticTributes, winnerCompensationsPerEntity, looserCompensationsPerEntity, warExhaust, totalWarExhaustCompensation)
	{
		this.State = state;
		this.EmpireWhichAnswered = empireWhichAnswered;
	}

	public ForceTruce.State State { get; private set; }

    public Empire EmpireWhichAnswered { get; private set; }
}
