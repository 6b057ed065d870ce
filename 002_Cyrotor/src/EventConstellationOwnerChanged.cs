/*
 * Constellation event carrying two flags set by the raiser: whether the contestant lost control
 * and whether there was a previous contestant.
 */
using Cyrotor.Unity.Game;

public class EventConstellationOwnerChanged : EventOnConstellation
{
	public bool ContestantLostControl { get; private set; }

	public bool HadPreviousContestant { get; private set; }

	public EventConstellationOwnerChanged(Empire empire, Constellation constellation, bool contestantLostControl, bool hadPreviousContestant)
		: base(empire, constellation)
	{
		ContestantLostControl = contestantLostControl;
		HadPreviousContestant = hadPreviousContestant;
	}
}
