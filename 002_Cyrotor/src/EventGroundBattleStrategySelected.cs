/*
 * Game event with no members; only its type carries meaning.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGroundBattleStrategySelected : GameEvent
{

}
