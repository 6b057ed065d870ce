/*
 * Base for game server messages; narrows the enum ID to a short for Message.
 */
namespace Cyrotor.Unity.Game
{
    using Cyrotor.Unity.Messaging;

    public class GameServerMessage : Message
    {
        public GameServerMessage(GameServerMessageID id) : base((short) id)
        {
        }
    }
}
