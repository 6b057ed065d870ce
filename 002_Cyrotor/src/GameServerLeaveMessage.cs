/*
 * Leave-game notice that carries nothing beyond the base message ID.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
 
public class GameServerLeaveMessage : GameServerMessage
{
    public GameServerLeaveMessage() : base(GameServerMessageID.LeaveGame)
    { }
}
