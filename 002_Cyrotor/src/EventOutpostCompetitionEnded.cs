/*
 * Star system node event reporting how an outpost competition ended, with the winner and the
 * losing empires.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventOutpostCompetitionEnded : EventOnStarSystemNode
{
    public EventOutpostCompetitionEnded(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire winnerEmpire, List<Empire> loserEmpires)
        : base(empire, colonizedStarSystem.Node)
    {
        this.WinnerEmpire = winnerEmpire;
        this.LoserEmpires = loserEmpires;
    }

    public List<Empire> LoserEmpires { get; private set; }

    public Empire WinnerEmpire { get; private set; }

    /// <summary>
    /// Copies the stored list into a new array; a null list throws here.
    /// </summary>
    public Empire[] GetLoserEmpires()
    {
        return this.LoserEmpires.ToArray();
    }
}
