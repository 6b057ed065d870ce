/*
 * Quest event that also holds the remaining-turn count supplied by whoever raises it.
 */
using Cyrotor.Unity.Game;

public class EventCompetitiveQuestWarning : EventOnQuest
{
	public int RemainingTurns { get; private set; }

	public EventCompetitiveQuestWarning(Cyrotor.Unity.Game.Empire empire, Quest quest, int remainingTurns)
		: base(empire, quest)
	{
		RemainingTurns = remainingTurns;
	}
}
