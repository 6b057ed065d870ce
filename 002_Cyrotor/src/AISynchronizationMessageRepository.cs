/*
 * Builds synchronization jobs for game-state sync messages, giving each the game plus the AI's
 * JSON and stream-holder controllers.
 */
using Cyrotor.AI.Common.IO;

public class AISynchronizationMessageRepository : AIMessageJobPoolRepository<SynchronizationJob, GameStateSyncMessage>
{
    public AISynchronizationMessageRepository()
    {
    }

    protected override SynchronizationJob InstanciateMessageJob()
    {
        return new SynchronizationJob { Game = this.Game, JsonRepository = this.AI.JsonController, SafeStreamHolderRepository = this.AI.StreamHolderController };
    }
}
