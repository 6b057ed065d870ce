/*
 * Failure notice with no payload; only the base message data is packed, since Pack is not
 * overridden.
 */
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Game
{
    using System.Runtime.CompilerServices;

    public class GameServerDownloadGameFailureMessage : GameServerMessage
    {
        public GameServerDownloadGameFailureMessage()
            : base(GameServerMessageID.DownloadGameFailure)
        {
        }
    }
}
