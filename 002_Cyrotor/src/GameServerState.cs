/*
 * Base class for the server's game states, with helpers that check what the connected clients are
 * doing before a state moves on. Subclasses usually poll the verification methods from a
 * coroutine. A check passes when every authenticated, non-pending client matches the host's order
 * serial or reports an expected client state. Disconnected clients are skipped, and a client in
 * any other connection state blocks the check. A cache from type to name avoids working out
 * assembly-qualified names again. The generic subclass updates every empire each frame, passing in
 * the concrete state type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.AI.Common.Threading;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Messaging;
using UnityEngine;

public class GameServerState : GameState
{
    /// <summary>
    /// Maps client state types to their assembly-qualified names. Both verification overloads fill
    /// it lazily, and it stays filled for the state's lifetime.
    /// </summary>
    private Dictionary<Type, string> gameClientStateQualifiedNames = new Dictionary<Type, string>();

    protected GameServer GameServer
    {
        get;
        private set;
    }

    public GameServerState(GameServer gameServer)
    {
        this.GameServer = gameServer;
    }

    /// <summary>
    /// The finalizer drops the server reference and empties the name cache.
    /// </summary>
    ~GameServerState()
    {
        this.GameServer = null;
        this.gameClientStateQualifiedNames.Clear();
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        // Logs the name of the concrete state class each time the state is entered.
        GameServer.Log(base.GetType().Name, new object[0]);
    }

    /// <summary>
    /// Sends the current save to every authenticated client that asked for it and has not had an
    /// answer yet. Nothing is sent if the serialization service, the save descriptor or the file is
    /// missing, so a later call tries again.
    /// </summary>
    protected void RespondToDownloadGameRequests()
    {
        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
        if (gameSerializationService == null)
        {
            return;
        }
        if (gameSerializationService.GameSaveDescriptor == null)
        {
            return;
        }
        if (!File.Exists(gameSerializationService.GameSaveDescriptor.SourceFileName))
        {
            return;
        }
        IJobSchedulerService jobSchedulerService = Services.GetService<IJobSchedulerService>();
        GameServer.AssertNotNull(jobSchedulerService);
        // Skips sending while an archive job that is still in progress targets the same save path,
        // so the file is not read while that job is writing it.
        bool archiveInProgress = jobSchedulerService.JobStatus.Exists((JobStatus match) => match.Job is ArchiveJob && match.CurrentJobState == JobScheduler.JobState.InProgress && ((ArchiveJob)match.Job).FilePath == gameSerializationService.GameSaveDescriptor.SourceFileName);
        if (archiveInProgress)
        {
            return;
        }
        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            GameClientConnectionState gameClientConnectionState = gameClientConnection.GameClientConnectionState;
            // Only fully authenticated connections get a response. Other connections keep their
            // request flag until a later call.
            if (gameClientConnectionState != GameClientConnectionState.AuthenticatedToServer)
            {
                continue;
            }
            if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.DownloadGameRequestReceived) != GameClientConnectionFlags.None && (gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.DownloadGameRequestResponded) == GameClientConnectionFlags.None)
            {
                // The flag is set before the message is built and sent, so each connection is
                // answered at most once.
                gameClientConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestResponded;
                // The save file is read from disk again for each client that requested it.
                Message message = new GameServerDownloadGameResponseMessage(gameSerializationService.GameSaveDescriptor, GameClientDownloadGameMessage.SaveType.InitialGameState, string.Empty);
                this.GameServer.SendMessage(ref message, new SteamID[]
                {
                    gameClientConnection.SteamIDRemote
                });
                GameServer.Log("Download Game Request from 0x{0:x} has been responded to.", new object[]
                {
                    (ulong)gameClientConnection.SteamIDRemote
                });
            }
        }
    }

    /// <summary>
    /// Returns true when every non-pending client has acknowledged the same last order serial as
    /// the host's own connection, which is looked up by the server's Steam ID. With allowZero, a
    /// client still at serial 0 counts as in sync. Example: host at 12 with clients at 12 and 0
    /// gives false without allowZero and true with it. A client at 11 gives false in both cases.
    /// </summary>
    protected bool VerifyGameClientOrderProcessingSynchronization(bool allowZero = false)
    {
        GameClientConnection hostConnection;
        // Without a host connection there is nothing to compare against, so the method reports
        // false.
        if (!this.GameServer.GameClientConnections.TryGetValue((ulong)this.GameServer.SteamIDUser, out hostConnection))
        {
            return false;
        }
        foreach (GameClientConnection clientConnection in this.GameServer.GameClientConnections.Values)
        {
            // Connections flagged as pending are ignored completely.
            if ((clientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) == GameClientConnectionFlags.None)
            {
                switch (clientConnection.GameClientConnectionState)
                {
                    case GameClientConnectionState.AuthenticatedToServer:
                        if (!allowZero || clientConnection.LastAcknowledgedOrderSerial != 0uL)
                        {
                            if (clientConnection.LastAcknowledgedOrderSerial != hostConnection.LastAcknowledgedOrderSerial)
                            {
                                return false;
                            }
                        }
                        break;
                    // Disconnected clients are skipped. Here continue and break have the same
                    // effect, because the loop moves on either way.
                    case GameClientConnectionState.DisconnectedFromServer:
                        continue;
                    // Any other connection state blocks synchronization until the client becomes
                    // authenticated or disconnected.
                    default:
                        return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true when every authenticated, non-pending client reports exactly T's name as its
    /// current state. It skips and blocks clients by the same rules as the order check.
    /// </summary>
    protected bool VerifyGameClientStateSynchronization<T>() where T : GameClientState
    {
        Type typeFromHandle = typeof(T);
        if (!this.gameClientStateQualifiedNames.ContainsKey(typeFromHandle))
        {
            this.gameClientStateQualifiedNames.Add(typeFromHandle, typeFromHandle.AssemblyQualifiedName);
        }
        string expectedStateName = this.gameClientStateQualifiedNames[typeFromHandle];
        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) == GameClientConnectionFlags.None)
            {
                switch (gameClientConnection.GameClientConnectionState)
                {
                    case GameClientConnectionState.AuthenticatedToServer:
                        if (gameClientConnection.GameClientState != expectedStateName)
                        {
                            return false;
                        }
                        break;
                    case GameClientConnectionState.DisconnectedFromServer:
                        continue;
                    default:
                        return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Overload for several types: a client passes if its reported state matches any name in the
    /// cache.
    /// </summary>
    protected bool VerifyGameClientStateSynchronization(params Type[] types)
    {
        for (int i = 0; i < types.Length; i++)
        {
            Type type = types[i];
            if (!this.gameClientStateQualifiedNames.ContainsKey(type))
            {
                this.gameClientStateQualifiedNames.Add(type, type.AssemblyQualifiedName);
            }
        }
        foreach (GameClientConnection gameClientConnection in this.GameServer.GameClientConnections.Values)
        {
            if ((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) != GameClientConnectionFlags.PendingConnection)
            {
                switch (gameClientConnection.GameClientConnectionState)
                {
                    case GameClientConnectionState.AuthenticatedToServer:
                        // ContainsValue searches the whole cache. A name registered by an earlier
                        // call, even for a type not passed in now, also counts as a match.
                        if (!this.gameClientStateQualifiedNames.ContainsValue(gameClientConnection.GameClientState))
                        {
                            return false;
                        }
                        break;
                    case GameClientConnectionState.DisconnectedFromServer:
                        continue;
                    default:
                        return false;
                }
            }
        }
        return true;
    }
}
/// <summary>
/// The type parameter is the concrete state itself, so Run can hand each empire the state typed as
/// that class.
/// </summary>
public class GameServerState<T> : GameServerState where T : GameServerState<T>
{
    public GameServerState(GameServer gameServer) : base(gameServer)
    {
    }

    public override void Run()
    {
        base.Run();
        // If the server, the game or the empire array is missing, this frame only logs a warning
        // and no empire is updated.
        if (this.GameServer == null || this.GameServer.Game == null || this.GameServer.Game.Empires == null)
        {
            Game.LogWarning("Something went wrong in {0}", new object[]
            {
                base.GetType()
            });
        }
        else
        {
            for (int i = 0; i < this.GameServer.Game.Empires.Length; i++)
            {
                Empire empire = this.GameServer.Game.Empires[i];
                // Every empire is updated once per Run, in index order, after the base state's own
                // Run.
                empire.Update(this.GameServer, (T)((object)this));
            }
        }
    }
}
