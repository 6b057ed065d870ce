/*
 * Stores the minigame's GUID rather than the minigame itself, and keeps the winning-order team
 * list by reference.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;

public class EventMinigameFinished : GameEvent
{
    public EventMinigameFinished(Minigame minigame, List<MinigameTeam> teamsInWinningOrder)
    {
        GUID = minigame.GUID;
        TeamsInWinningOrder = teamsInWinningOrder;
    }

    public GameEntityGUID GUID { get; private set; }

    public List<MinigameTeam> TeamsInWinningOrder { get; private set; }
}
