/*
 * Forced-truce event for a proposal, adding the proposing empire and the GameEntityGUID of the war
 * instance concerned. The tributes, compensations and exhaust values pass through to
 * EventForceTruce.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;


public class EventForceTruceProposed : EventForceTruce
{
	public EventForceTruceProposed(Empire empire, Empire empireWhichProposes, GameEntityGUID warInstanceGUID, DiplomaticTribute[] diplomaticTributes, List<KeyValuePair<GameEntityGUID, float>> winnerCompensationsPerEntity, List<KeyValuePair<GameEntityGUID, float>> looserCompensationsPerEntity, float warExhaust, float totalWarExhaustCompensation)
		: base(empire, diplomaticTributes, winnerCompensationsPerEntity, looserCompensationsPerEntity, warExhaust, totalWarExhaustCompensation)
	{
		this.WarInstanceGUID = warInstanceGUID;
        this.EmpireWhichProposes = empireWhichProposes;
	}

	/// <summary>
	/// Identifies the war by GUID rather than by object reference.
	/// </summary>
	public GameEntityGUID WarInstanceGUID { get; private set; }

    public Empire EmpireWhichProposes { get; private set; }
}
