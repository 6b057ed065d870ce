/*
 * Empire event carrying the terms of a forced truce: tributes, per-entity compensations for the
 * winner and the looser sides, the war exhaust and the total exhaust compensation. The constructor
 * assigns the array and lists directly, so the event shares them with the caller and later changes
 * to them show through. The answered and proposed events derive from this class.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventForceTruce : EmpireEvent
{
	public EventForceTruce(Empire empire, DiplomaticTribute[] diplomaticTributes, List<KeyValuePair<GameEntityGUID, float>> winnerCompensationsPerEntity, List<KeyValuePair<GameEntityGUID, float>> looserCompensationsPerEntity, float warExhaust, float totalWarExhaustCompensation)
		: base(empire)
	{
		this.DiplomaticTributes = diplomaticTributes;
		this.WinnerCompensationsPerEntity = winnerCompensationsPerEntity;
		this.LooserCompensationsPerEntity = looserCompensationsPerEntity;
		this.WarExhaust = warExhaust;
		this.TotalWarExhaustCompensation = totalWarExhaustCompensation;
	}

	public DiplomaticTribute[] DiplomaticTributes { get; private set; }

	public List<KeyValuePair<GameEntityGUID, float>> WinnerCompensationsPerEntity { get; private set; }

	public List<KeyValuePair<GameEntityGUID, float>> LooserCompensationsPerEntity { get; private set; }

	public float WarExhaust { get; private set; }

	public float TotalWarExhaustCompensation { get; private set; }
}
