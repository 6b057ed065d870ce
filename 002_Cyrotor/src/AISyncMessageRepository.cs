/*
 * Registers sync contracts for incoming sync messages before the pooled jobs run. PretreatMessages
 * holds a lock on the AI's SyncContractController and handles two message kinds. A
 * SyncContractMessage gets its contract id from GetOrRegisterContract. A
 * GameEventSyncContractMessage has its type id resolved to a concrete GameEvent subtype and is
 * registered with that type. Handled messages are marked processed, reported to their sender and
 * blanked in the list. A game-event message whose type cannot be found only logs a warning and
 * stays in the list, like messages of any other kind, for the jobs built by InstanciateMessageJob,
 * which share the same controller.
 */
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.Unity.Event;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class AISyncMessageRepository : AIMessageJobPoolRepository<SyncMessageJob, SyncMessage>
{
    public AISyncMessageRepository()
    {
    }

    protected override SyncMessageJob InstanciateMessageJob()
    {
        return new SyncMessageJob() { SyncContractController = this.AI.SyncContractController };
    }

    protected override void PretreatMessages(List<AIMessageHolder<SyncMessage>> messageToTreat)
    {
        base.PretreatMessages(messageToTreat);
        // The controller stays locked for the whole batch, so registrations from one batch are not
        // interleaved with other code locking it.
        lock (this.AI.SyncContractController)
        {
            for (int i = 0; i < messageToTreat.Count; i++)
            {
                SyncContractMessage syncContractMessage;
                if ((syncContractMessage = (messageToTreat[i].Message as SyncContractMessage)) != null)
                {
                    syncContractMessage.Process();
                    syncContractMessage.ContractId = this.AI.SyncContractController.GetOrRegisterContract(syncContractMessage);
                    syncContractMessage.Processed();
                    messageToTreat[i].Sender.OnMessageProcessed(syncContractMessage);
                    messageToTreat[i] = default(AIMessageHolder<SyncMessage>);
                }
                else
                {
                    GameEventSyncContractMessage gameEventSyncContractMessage;
                    if ((gameEventSyncContractMessage = (messageToTreat[i].Message as GameEventSyncContractMessage)) != null)
                    {
                        gameEventSyncContractMessage.Process();
                        Type type = AISyncMessageRepository.FindSubTypeOf<GameEvent>(gameEventSyncContractMessage.TypeId);
                        if (type == null)
                        {
                            // The message is neither marked processed nor answered here, so its
                            // sender gets no notification from this step.
                            Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Message, "Can't retrieve gameplay type '{0}' registered by snapshot {1}.", new object[] { gameEventSyncContractMessage.TypeId, gameEventSyncContractMessage.AIType.GetType().Name });
                        }
                        else
                        {
                            int orRegisterContract = this.AI.SyncContractController.GetOrRegisterContract(type, gameEventSyncContractMessage);
                            gameEventSyncContractMessage.Processed();
                            messageToTreat[i].Sender.OnMessageProcessed(gameEventSyncContractMessage);
                            messageToTreat[i] = default(AIMessageHolder<SyncMessage>);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans every type in every loaded assembly and returns the first non-abstract one assignable
    /// to T whose simple Name equals typeId, ignoring namespaces. With two same-named matches,
    /// assembly enumeration order decides; with none, the result is null.
    /// </summary>
    private static Type FindSubTypeOf<T>(string typeId) where T : class
    {
        Type typeFromHandle = typeof(T);
        foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().SelectMany((Assembly assembly) => { return assembly.GetTypes(); }))
        {
            if (typeFromHandle.IsAssignableFrom(type) && !type.IsAbstract && type.Name == typeId)
            {
                return type;
            }
        }
        return null;
    }
}
