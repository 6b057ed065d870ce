/*
 * Keeps one empire's list of in-progress entity actions: it creates them from orders, drives them
 * through each turn phase, and removes them once they reach the Finalized state. Each order type
 * has a Preprocessor and a Processor method. The Preprocessor validates the order and prepares it,
 * for example by generating IDs or GUIDs or by calling ServerCancel or ServerTerminate. The
 * Processor then applies the result to the stored actions. Turn passes registered in OnInitialize,
 * together with the four Update methods, call per-action hooks, mostly only on actions in the Main
 * state. Removing an entity from the repository cancels the actions it started, and cancel flags
 * on a newly executed action can cancel actions in this department or in every empire's
 * department.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;
using Cyrotor.Xna.Simulation;

/// <summary>
/// Each of the eight attributes pairs an order type with a prefix. Every prefix matches a
/// Preprocessor and Processor method pair in the Orders region that takes that order type.
/// </summary>
[OrderProcessorAttribute(typeof(OrderCancelEntityAction), "CancelEntityAction")]
[OrderProcessorAttribute(typeof(OrderEntityAction), "EntityAction")]
[OrderProcessorAttribute(typeof(OrderFixReclaimMothershipFleetAction), "FixReclaimMothershipFleetAction")]
[OrderProcessorAttribute(typeof(OrderForceEntityAction), "ForceEntityAction")]
[OrderProcessorAttribute(typeof(OrderStartAutomatedFleetAction), "StartAutomatedFleetAction")]
[OrderProcessorAttribute(typeof(OrderTerminateAttackSystemPirateDiplomaticAction), "TerminateAttackSystemPirateDiplomaticAction")]
[OrderProcessorAttribute(typeof(OrderTerminateEntityAction), "TerminateEntityAction")]
[OrderProcessorAttribute(typeof(OrderTerminateSleepFleetAction), "TerminateSleepFleetAction")]
public class DepartmentOfLabour : Agency, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>
{
    /// <summary>
    /// Insertion order is kept, so the oldest action comes first. Almost every loop over it runs
    /// from the last index down, so the current item can be removed without skipping any item not
    /// yet visited. Finalized actions leave through cancellation, termination, ClientUpdate or the
    /// clear pass.
    /// </summary>
    private readonly List<EntityAction> entityActions = new List<EntityAction>();
    /// <summary>
    /// This is a live read-only view over entityActions, built once in the constructor. Callers see
    /// every later add and remove but cannot modify the list through it.
    /// </summary>
    private ReadOnlyCollection<EntityAction> readOnlyEntityAction = null;
    /// <summary>
    /// Starts at 1 and only ever increments, so no generated ID is 0, which ExecuteAction asserts.
    /// It is saved as the NextEntityActionID attribute, so IDs after a load continue from the
    /// stored value.
    /// </summary>
    private ulong nextEntityActionID = 0x0000000000000001UL;
    /// <summary>
    /// Fetched in OnInitialize and used for entity lookups and GUID generation. OnRelease
    /// unsubscribes from it and sets it back to null.
    /// </summary>
    private IGameEntityRepositoryService gameEntityRepositoryService;

    public DepartmentOfLabour(Empire owner) : base(owner)
    {
        this.readOnlyEntityAction = this.entityActions.AsReadOnly();
    }

    /// <summary>
    /// Raised through OnEntityActionsChanged: with Add after ExecuteAction, with Remove from the
    /// clear pass, and with Refresh whenever cancel, terminate or ClientUpdate removes a Finalized
    /// action.
    /// </summary>
    public event CollectionChangeEventHandler EntityActionsChanged;

    public ReadOnlyCollection<EntityAction> EntityActions
    {
        get
        {
            return this.readOnlyEntityAction;
        }
    }

    /// <summary>
    /// Counts the raw list, so it can include Finalized actions still waiting for the clear pass.
    /// </summary>
    public int EntityActionsCount
    {
        get
        {
            return this.entityActions.Count;
        }
    }

    /// <summary>
    /// Appends this department's lines after the base dump, listing actions newest first. Finalized
    /// actions and any action without a definition or initiator are skipped. Each line shows the
    /// ID, the definition name padded to 40 characters, the initiator GUID padded to 6, and the
    /// state.
    /// </summary>
    public override void DumpAsText(System.Text.StringBuilder content, string indent)
    {
        base.DumpAsText(content, indent);
        if (this.entityActions.Count > 0)
        {
            content.AppendFormat("{0}[EntityActions]\r\n", indent);
            for (int i = this.entityActions.Count - 1; i >= 0; i--)
            {
                EntityAction action = this.entityActions[i];
                if (action.State != EntityActionState.Finalized)
                {
                    if (action.Definition != null && action.Initiator != null)
                    {
                        content.AppendFormat("{0}  [#{1}] {2,-40} #{3,-6} {4}\r\n", new object[] { indent, action.Id, action.Definition.Name, action.Initiator.GUID, action.State });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancels every action in the Main state that the predicate accepts, or every Main action when
    /// the predicate is null. No refund is given. Actions in any other state are left alone even if
    /// the predicate would accept them.
    /// </summary>
    public void ClientCancelActions(Predicate<EntityAction> cancelPrerequisite)
    {
        for (int index = this.entityActions.Count - 1; index >= 0; index--)
        {
            EntityAction action = this.entityActions[index];
            Game.AssertNotNull(action);
            if (action.State != EntityActionState.Main)
            {
                continue;
            }
            if (cancelPrerequisite != null && !cancelPrerequisite(action))
            {
                continue;
            }
            this.CancelEntityAction(action, false);
        }
    }

    /// <summary>
    /// Produces a byte snapshot that starts with the base dump's bytes. Unlike DumpAsText, actions
    /// are written oldest first. Each non-Finalized action writes its ID, definition name,
    /// initiator GUID and its state cast to one byte.
    /// </summary>
    public override byte[] DumpAsBytes()
    {
        MemoryStream memoryStream = new MemoryStream();
        using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
        {
            binaryWriter.Write(base.DumpAsBytes());
            if (this.entityActions.Count > 0)
            {
                for (int i = 0; i < this.EntityActions.Count; i++)
                {
                    EntityAction action = this.EntityActions[i];
                    if (action.State != EntityActionState.Finalized)
                    {
                        binaryWriter.Write(action.Id);
                        binaryWriter.Write(action.Definition.Name);
                        binaryWriter.Write(action.Initiator.GUID);
                        binaryWriter.Write((byte)action.State);
                    }
                }
            }
        }
        // The using block has already disposed the writer and with it the stream.
        // MemoryStream.ToArray still returns the written bytes after the stream is closed.
        byte[] result = memoryStream.ToArray();
        memoryStream.Close();
        return result;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The field is reassigned from the serializer's return value, so whatever value the
        // serializer yields replaces the counter.
        this.nextEntityActionID = serializer.SerializeAttribute<ulong>("NextEntityActionID", this.nextEntityActionID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Each element is stored with its type name, because the list holds subclasses of
        // EntityAction. StopOnFailure is requested for this collection.
        serializer.SerializeElement<EntityAction>("EntityActions", this.entityActions, "EntityAction", SerializationOption.SerializeTypeName | SerializationOption.StopOnFailure);
    }

    /// <summary>
    /// Terminates, rather than cancels, only those Main-state fleet actions whose initiator is this
    /// exact fleet object and whose TerminateOnInterception is set. Other action types are skipped
    /// by the failed cast.
    /// </summary>
    public void OnFleetIntercepted(Fleet fleet)
    {
        for (int index = this.entityActions.Count - 1; index >= 0; index--)
        {
            FleetAction fleetEntityAction = this.entityActions[index] as FleetAction;
            if (fleetEntityAction == null)
            {
                continue;
            }
            if (fleetEntityAction.State != EntityActionState.Main)
            {
                continue;
            }
            if (fleetEntityAction.Initiator != fleet)
            {
                continue;
            }
            if (!fleetEntityAction.TerminateOnInterception)
            {
                continue;
            }
            this.TerminateEntityAction(fleetEntityAction);
        }
    }

    /// <summary>
    /// Returns the newest action of type T whose initiator is this same object reference, or null
    /// if none matches. Actions in any state, including Finalized ones still in the list, can
    /// match.
    /// </summary>
    public T GetEntityActionByEntityAndType<T>(IGameEntity entity) where T : EntityAction
    {
        for (int index = this.entityActions.Count - 1; index >= 0; index--)
        {
            EntityAction action = this.entityActions[index];
            if ((action.Initiator == entity) && (action is T))
            {
                return (T)action;
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as the entity overload, but matches on initiator GUID. Actions with a null
    /// initiator are skipped, so a GUID never matches them.
    /// </summary>
    public T GetEntityActionByEntityAndType<T>(GameEntityGUID guid) where T : EntityAction
    {
        for (int index = this.entityActions.Count - 1; index >= 0; index--)
        {
            EntityAction action = this.entityActions[index];
            if ((action.Initiator != null) && (action.Initiator.GUID == guid) && (action is T))
            {
                return (T)action;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects every match rather than the first. The array is ordered newest first, and it is
    /// empty rather than null when nothing matches.
    /// </summary>
    public T[] GetEntityActionsByEntityAndType<T>(IGameEntity entity) where T : EntityAction
    {
        List<T> list = new List<T>();
        for (int index = this.entityActions.Count - 1; index >= 0; index--)
        {
            EntityAction action = this.entityActions[index];
            if ((action.Initiator == entity) && (action is T))
            {
                list.Add((T)action);
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Gets all entity actions that met type T starting from the last one.
    /// </summary>
    /// <typeparam name="T">The <see cref="EntityAction"/> type.</typeparam>
    /// <returns>The actions that met the type T.</returns>
    public IEnumerable<T> GetEntityActionsType<T>() where T : EntityAction
    {
        // Runs lazily: the list is read only as the caller enumerates, so the results reflect the
        // list at that moment rather than when the method was called.
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = entityActions[actionIndex];
            if (entityAction is T)
            {
                yield return (T)entityAction;
            }
        }
    }

    /// <summary>
    /// Linear search from newest to oldest. A null result is what every order preprocessor and
    /// processor below reports as a failure to retrieve the action.
    /// </summary>
    public EntityAction GetEntityActionById(ulong entityActionId)
    {
        for (int index = this.entityActions.Count - 1; index >= 0; index--)
        {
            EntityAction action = this.entityActions[index];
            if (action.Id == entityActionId)
            {
                return action;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the first found EmpireLocalAction whose game node is the provided target.
    /// </summary>
    /// <param name="gameNode">The targeted game node.</param>
    /// <returns>The first EmpireLocalAction that targets the provided location or null.</returns>
    public EmpireLocalAction GetEmpireLocalActionOnNode(GameNode gameNode)
    {
        // Reads through the public read-only view, which is the same list as entityActions.
        for (int i = EntityActions.Count - 1; i >= 0; i--)
        {
            EntityAction entityAction = EntityActions[i];
            EmpireLocalAction localAction = entityAction as EmpireLocalAction;
            if (localAction != null && localAction.GameNode == gameNode)
            {
                return localAction;
            }
        }

        return null; // No local action that targets the specified game node was found.
    }

    #region IGameStateUpdatable<GameServerState_Turn_Main> Members

    /// <summary>
    /// The server's Main and Finished turn states both run the same per-frame ServerUpdate.
    /// </summary>
    void IGameStateUpdatable<GameServerState_Turn_Main>.Update(GameInterface gameInterface)
    {
        this.ServerUpdate();
    }

    #endregion

    #region IGameStateUpdatable<GameServerState_Turn_Finished> Members

    void IGameStateUpdatable<GameServerState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        this.ServerUpdate();
    }

    #endregion

    #region IGameStateUpdatable<GameClientState_Turn_Main> Members

    /// <summary>
    /// The client's Main and Finished turn states both run the same per-frame ClientUpdate.
    /// </summary>
    void IGameStateUpdatable<GameClientState_Turn_Main>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    #endregion

    #region IGameStateUpdatable<GameClientState_Turn_Finished> Members

    void IGameStateUpdatable<GameClientState_Turn_Finished>.Update(GameInterface gameInterface)
    {
        this.ClientUpdate();
    }

    #endregion

    /// <summary>
    /// Registers one pass per turn state with the empire, then subscribes to entity removal. Each
    /// pass is a coroutine; the ones below run a single hook over the stored actions and finish at
    /// once. The exception is the wait pass, which keeps yielding.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();

        // Begun the turn as soon as we enter the client turn-begin state
        Empire.RegisterPass("GameClientState_Turn_Begin", "MarkTurnAsBegun", this.GameClientState_Turn_Begin_MarkTurnAsBegun);
        // The extra "MarkTurnAsBegun" argument ties this pass to the MarkTurnAsBegun pass
        // registered just above for the same client state.
        Empire.RegisterPass("GameClientState_Turn_Begin", "ClientBeginTurnEntityActions", this.GameClientState_Turn_Begin_BeginTurnEntityActions, "MarkTurnAsBegun");

        // Begun the turn as soon as we enter the server-side turn-begin state
        Empire.RegisterPass("GameServerState_Turn_Begin", "ServerBeginTurnEntityActions", this.GameServerState_Turn_Begin_BeginTurnEntityActions, "MarkTurnAsBegun");

        // Wait for automated fleet actions with feedback
        Empire.RegisterPass("GameServerState_Turn_Finished", "WaitForFleetActionsWithFeedback", this.GameServerState_Turn_Finished_WaitForFleetActionsWithFeedback);

        // End of turn passes
        Empire.RegisterPass("GameServerState_Turn_End", "ServerEndTurnEntityActions", this.GameServerState_Turn_End_EndTurnEntityActions);
        // The client's end-of-turn hooks are registered under the PreResourceCollection state, not
        // under a state named Turn_End.
        Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "ClientEndTurnEntityActions", this.GameClientState_Turn_End_EndTurnEntityActions);
        Empire.RegisterPass("GameClientState_Turn_ClearEntityActions", "ClearEntityActions", this.GameClientState_Turn_ClearEntityActions);
        Empire.RegisterPass("GameServerState_Turn_Ended", "ServerTurnEndedEntityActions", this.GameServerState_Turn_Ended_TurnEndedEntityActions);


        // Hook to the entity removal event
        this.gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        // Asserted here because the order preprocessors and the removal handler below use this
        // service without checking it again.
        Game.AssertNotNull(this.gameEntityRepositoryService);
        this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
    }

    /// <summary>
    /// After the base load, every stored action gets its Load call. A state beyond
    /// WaitingForClientComputing only produces a warning. A failed Load is logged but the action
    /// stays in the list. Actions saved while WaitingForTerminationSignal are terminated right away
    /// instead of waiting.
    /// </summary>
    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State > EntityActionState.WaitingForClientComputing)
            {
                Game.LogWarning("[{0}] {1} #{2} has been loaded with state {3}", this.empire, entityAction.GetType(), entityAction.Id, entityAction.State);
            }
            if (!entityAction.Load())
            {
                Game.LogError("[{0}] {1} #{2} failed to load", this.empire, entityAction.GetType(), entityAction.Id);
            }
            if (entityAction.State == EntityActionState.WaitingForTerminationSignal)
            {
                entityAction.TerminateAction();
            }
        }
    }

    /// <summary>
    /// Calls Release on every action that is not Finalized, then empties the list without raising
    /// EntityActionsChanged. It then detaches from the repository before the base release.
    /// </summary>
    protected override void OnRelease()
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];

            if (entityAction.State != EntityActionState.Finalized)
            {
                entityAction.Release();
            }
        }
        this.entityActions.Clear();

        if (this.gameEntityRepositoryService != null)
        {
            this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
            this.gameEntityRepositoryService = null;
        }

        base.OnRelease();
    }

    /// <summary>
    /// Client-side execution of an action that a processor has built and loaded. The definition's
    /// cancel flags run first. Flags without SameNodeOnAllEmpires go to cancelFlagsOnAllEmpires and
    /// are applied by CancelActionsByFlags to this department only. Flags with SameNodeOnAllEmpires
    /// are applied to the action's game node in every empire. Example: CancelFlags [A with
    /// SameNodeOnAllEmpires, B] sends B to this empire's CancelActionsByFlags and A to every
    /// empire's CancelActionsByFlagAndNode.
    /// </summary>
    private void ExecuteAction(EntityAction action)
    {
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }

        // An ID of 0 means the action never went through GenerateEntityActionID, which starts at
        // 1.
        Game.Assert(action.Id != 0);

        // Entity actions cancellation by flags
        if (action.Definition.CancelFlags != null)
        {
            // check if we can cancel actions by checking their flags.
            List<EntityActionCancelFlag> cancelFlagsOnAllEmpires = new List<EntityActionCancelFlag>();
            List<EntityActionCancelFlag> cancelFlagsOnSameNode = new List<EntityActionCancelFlag>();

            for (int i = 0; i < action.Definition.CancelFlags.Length; ++i)
            {
                EntityActionCancelFlag cancelFlag = action.Definition.CancelFlags[i];

                // Add the flags that will be cancelled on other empires.
                if (cancelFlag.SameNodeOnAllEmpires)
                {
                    cancelFlagsOnSameNode.Add(cancelFlag);
                    continue;
                }

                // Add the flags to be cancelled on this empire only.
                cancelFlagsOnAllEmpires.Add(cancelFlag);
            }

            // Cancel the flagged actions for the empire (all of them by default).
            if (cancelFlagsOnAllEmpires.Count > 0)
            {
                this.CancelActionsByFlags(action.Initiator, action.Context, cancelFlagsOnAllEmpires);
            }

            // cancel entity actions starting at the same location as this one.
            for (int i = 0; i < cancelFlagsOnSameNode.Count; i++)
            {
                EntityActionCancelFlag entityActionCancelFlags = cancelFlagsOnSameNode[i];

                // A same-node flag only makes sense for an action whose context is an
                // ILocalEntityActionContext, which the assert requires.
                ILocalEntityActionContext localEntityActionContext = action.Context as ILocalEntityActionContext;
                Game.AssertNotNull(localEntityActionContext);

                Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
                Game gameService_Game = gameService.Game as Game;
                GameNode gameNode = localEntityActionContext.GetGameNode();

                Game.Log("Cancelling actions on {0} for all empires with flag {1}. Empire initiator = {2}", gameNode, entityActionCancelFlags, this.empire.Index);

                // Every empire in the game is visited, this one included. Empires without a
                // DepartmentOfLabour are skipped.
                for (int j = 0; j < gameService_Game.Empires.Length; j++)
                {
                    Empire currentEmpire = gameService_Game.Empires[j];
                    DepartmentOfLabour departmentOfLabour = currentEmpire.GetAgency<DepartmentOfLabour>();

                    if (departmentOfLabour == null)
                        continue;

                    departmentOfLabour.CancelActionsByFlagAndNode(gameNode, entityActionCancelFlags);
                }
            }
        }

        // OK execute the action
        action.ClientExecute();

        // An action that finalizes during its first ClientExecute is never stored, but the Add
        // event is still raised for it.
        if (action.State != EntityActionState.Finalized)
        {
            entityActions.Add(action);
        }

        this.OnEntityActionsChanged(CollectionChangeAction.Add, action);
    }

    /// <summary>
    /// Runs ClientBeginTurn on Main-state actions only, newest first.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_BeginTurnEntityActions(string context, string name)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ClientBeginTurn();
            }
        }
        yield break;
    }

    /// <summary>
    /// Sets HasTurnBegun on every stored action, whatever its state.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_MarkTurnAsBegun(string context, string name)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            entityAction.HasTurnBegun = true;
        }
        yield break;
    }

    /// <summary>
    /// Gives each Main-state action the server's player controller for its turn-begin work. The
    /// controller is asserted to exist.
    /// </summary>
    private IEnumerator GameServerState_Turn_Begin_BeginTurnEntityActions(string context, string name)
    {
        PlayerController playerController = this.empire.PlayerControllers.Server;
        Game.AssertNotNull(playerController);
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ServerBeginTurn(playerController);
            }
        }
        yield break;
    }

    /// <summary>
    /// Keeps the server's Finished state waiting until no FleetActionWithFeedback is left in the
    /// list. It waits for removal from the list, not for any particular state. Because the yield
    /// comes first, the pass always waits at least one step even when the list has none.
    /// </summary>
    private IEnumerator GameServerState_Turn_Finished_WaitForFleetActionsWithFeedback(string context, string name)
    {
        bool actionsFinished = false;
        while (!actionsFinished)
        {
            yield return null;
            actionsFinished = true;
            for (int index = this.EntityActions.Count - 1; index >= 0; index--)
            {
                EntityAction entityAction = this.EntityActions[index];
                if (entityAction is FleetActionWithFeedback)
                {
                    actionsFinished = false;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs ServerEndTurn on Main-state actions only.
    /// </summary>
    private IEnumerator GameServerState_Turn_End_EndTurnEntityActions(string context, string name)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ServerEndTurn();
            }
        }
        yield break;
    }

    /// <summary>
    /// Runs ServerTurnEnded with the server's player controller, on Main-state actions only.
    /// </summary>
    private IEnumerator GameServerState_Turn_Ended_TurnEndedEntityActions(string context, string name)
    {
        PlayerController playerController = this.empire.PlayerControllers.Server;
        Game.AssertNotNull(playerController);
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ServerTurnEnded(playerController);
            }
        }
        yield break;
    }

    /// <summary>
    /// Runs ClientEndTurn on Main-state actions only.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_EndTurnEntityActions(string context, string name)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ClientEndTurn();
            }
        }
        yield break;
    }

    /// <summary>
    /// Drops every Finalized action. The Remove event is raised before each removal, so handlers
    /// still see the action in the list. The empire is refreshed once at the end, even when nothing
    /// was removed.
    /// </summary>
    private IEnumerator GameClientState_Turn_ClearEntityActions(string context, string name)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Finalized)
            {
                OnEntityActionsChanged(CollectionChangeAction.Remove, entityAction);
                this.entityActions.Remove(entityAction);
            }
        }

        this.Empire.Refresh(false);

        yield break;
    }

    /// <summary>
    /// Every stored action, not just Main ones, runs ClientExecute on each update. Any action that
    /// becomes Finalized is removed at once and announced with Refresh after removal. The assert
    /// requires every stored action to be at least WaitingForClientComputing.
    /// </summary>
    private void ClientUpdate()
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            Game.Assert(entityAction.State >= EntityActionState.WaitingForClientComputing);
            entityAction.ClientExecute();
            if (entityAction.State == EntityActionState.Finalized)
            {
                this.entityActions.Remove(entityAction);
                this.OnEntityActionsChanged(CollectionChangeAction.Refresh, entityAction);
            }
        }
    }

    /// <summary>
    /// Only Main-state actions advance on the server, each with the server's player controller.
    /// </summary>
    private void ServerUpdate()
    {
        Empire empire = this.Empire as Empire;
        Game.AssertNotNull(empire);
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Main)
            {
                entityAction.ServerUpdate(empire.PlayerControllers.Server);
            }
        }
    }

    /// <summary>
    /// Uses post-increment, so it returns the current value and then advances it. For example, a
    /// counter of 5 returns 5 and leaves 6 for the next call.
    /// </summary>
    private ulong GenerateEntityActionID()
    {
        ulong next = this.nextEntityActionID++;
        return next;
    }

    /// <summary>
    /// Lazily yields non-Finalized actions whose initiator has the given GUID. Actions with no
    /// initiator are skipped.
    /// </summary>
    private IEnumerable<EntityAction> GetEntityActionsByEntityGUID(GameEntityGUID initiatorGUID)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction entityAction = this.entityActions[actionIndex];
            if (entityAction.State == EntityActionState.Finalized)
            {
                continue;
            }
            if (entityAction.Initiator == null)
            {
                continue;
            }
            if (entityAction.Initiator.GUID == initiatorGUID)
            {
                yield return entityAction;
            }
        }
    }

    /// <summary>
    /// Relies on the state enum's ordering: Terminated and every later state are treated as already
    /// over, so cancelling them does nothing. The action is removed only if CancelAction actually
    /// brought it to Finalized; otherwise it stays in the list for later updates.
    /// </summary>
    private void CancelEntityAction(EntityAction entityAction, bool refund = false)
    {
        if (entityAction.State >= EntityActionState.Terminated)
        {
            return;
        }

        Game.AssertNotNull(entityAction);
        entityAction.CancelAction(refund);
        if (entityAction.State == EntityActionState.Finalized)
        {
            this.entityActions.Remove(entityAction);
            this.OnEntityActionsChanged(CollectionChangeAction.Refresh, entityAction);
        }
    }

    /// <summary>
    /// For each non-Finalized action that has flags, the cancel flags are tried in order. A flag
    /// matches when its SameContext and SameEntity conditions hold and at least one of its Flags
    /// appears in the definition's Flags. Example: a cancel flag with Flags [X] and SameEntity set
    /// cancels an action with Flags [X, Y] only if both actions share the initiator GUID.
    /// </summary>
    private void CancelActionsByFlags(IGameEntity gameEntity, EntityActionContext context, List<EntityActionCancelFlag> cancelFlags)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction action = this.entityActions[actionIndex];

            if (action.State == EntityActionState.Finalized)
                continue;

            if (action.Definition == null || action.Definition.Flags == null)
                continue;

            for (int cancelFlagIndex = 0; cancelFlagIndex < cancelFlags.Count; ++cancelFlagIndex)
            {
                EntityActionCancelFlag cancelFlag = cancelFlags[cancelFlagIndex];

                if (cancelFlag.SameContext && !context.Equals(action.Context))
                    continue;

                if (cancelFlag.SameEntity && gameEntity.GUID != action.Initiator.GUID)
                    continue;

                bool flagFound = false;
                for (int flagIndex = 0; flagIndex < cancelFlag.Flags.Count; ++flagIndex)
                {
                    if (action.Definition.Flags.Contains(cancelFlag.Flags[flagIndex]))
                    {
                        flagFound = true;
                        break;
                    }
                }

                if (!flagFound)
                    continue;

                // ClientExecute runs on the cancelled action even after CancelEntityAction may
                // have removed it, so the cancellation is processed at once.
                this.CancelEntityAction(action, false);
                action.ClientExecute();

                // An entity cannot have two actions applied to it with the same flags, therefore
                // we just cancel the first action found and break
                break;
            }
        }
    }

    /// <summary>
    /// Unlike CancelActionsByFlags, there are no context or entity conditions and Finalized actions
    /// are not skipped here. Instead CancelEntityAction returns early for any state from Terminated
    /// on. Only actions whose local context resolves to this same node object are cancelled.
    /// </summary>
    private void CancelActionsByFlagAndNode(GameNode gameNode, EntityActionCancelFlag cancelFlag)
    {
        for (int actionIndex = this.entityActions.Count - 1; actionIndex >= 0; actionIndex--)
        {
            EntityAction action = this.entityActions[actionIndex];

            if (action.Definition == null || action.Definition.Flags == null)
                continue;

            bool flagFound = false;
            for (int flagIndex = 0; flagIndex < cancelFlag.Flags.Count; ++flagIndex)
            {
                if (action.Definition.Flags.Contains(cancelFlag.Flags[flagIndex]))
                {
                    flagFound = true;
                    break;
                }
            }

            if (!flagFound)
                continue;

            ILocalEntityActionContext localEntityActionContext = action.Context as ILocalEntityActionContext;

            if (localEntityActionContext == null)
                continue;

            if (localEntityActionContext.GetGameNode() != gameNode)
                continue;

            this.CancelEntityAction(action, false);
            action.ClientExecute();
        }
    }

    /// <summary>
    /// Mirrors CancelEntityAction, but calls TerminateAction, and logs a warning when the action is
    /// already at or past Terminated.
    /// </summary>
    private void TerminateEntityAction(EntityAction entityAction)
    {
        if (entityAction.State >= EntityActionState.Terminated)
        {
            Game.LogWarning("[ESQC-6574] EntityAction has already been terminated. Skipping Termination...");
            return;
        }

        Game.AssertNotNull(entityAction);
        entityAction.TerminateAction();
        if (entityAction.State == EntityActionState.Finalized)
        {
            this.entityActions.Remove(entityAction);
            this.OnEntityActionsChanged(CollectionChangeAction.Refresh, entityAction);
        }
    }

    #region Orders

    /// <summary>
    /// Accepts the order only if the action exists and reports CanBeCancelled. On success,
    /// ServerCancel runs here, before the processor performs the client-side cancellation.
    /// </summary>
    private bool CancelEntityActionPreprocessor(OrderCancelEntityAction order)
    {
        Game.AssertNotNull(order);

        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);

        if (entityAction == null)
        {
            Diagnostics.LogWarning(
                OrderCancelEntityAction.LogFlags,
                "[{0}] {1} preprocessor failed: Could not retrieve entity action #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            return false;
        }

        if (!entityAction.CanBeCancelled())
        {
            Diagnostics.LogWarning(
                OrderCancelEntityAction.LogFlags,
                "[{0}] {1} preprocessor failed: {2} #{3} cannot be cancelled now",
                this.empire,
                order.GetType(),
                entityAction.GetType(),
                order.EntityActionId);
            return false;
        }

        entityAction.ServerCancel();

        return true;
    }

    /// <summary>
    /// Looks the action up again by ID and cancels it with the order's Refund flag. A missing
    /// action is logged as an error and the coroutine ends without changes.
    /// </summary>
    private IEnumerator CancelEntityActionProcessor(OrderCancelEntityAction order)
    {
        order.Log();

        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);
        if (entityAction == null)
        {
            Diagnostics.LogError(
                OrderCancelEntityAction.LogFlags,
                "[{0}] {1} processor failed: Could not retrieve entity action #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            yield break;
        }

        this.CancelEntityAction(entityAction, order.Refund);
    }

    /// <summary>
    /// Checks run in this order: the linked action still exists and is not past Main; the order's
    /// context loads; the initiator is found in the repository; it is an IEntityActionInitiator
    /// owned by this empire; the definition allows execution. An ID is generated only after all of
    /// these pass, so a rejected check uses up no ID.
    /// </summary>
    private bool EntityActionPreprocessor(OrderEntityAction order)
    {
        Game.AssertNotNull(order);

        if (order.HasALinkedEntityAction)
        {
            EntityAction linkedAction = this.GetEntityActionById(order.LinkedEntityActionId);
            if (linkedAction == null || linkedAction.State > EntityActionState.Main)
            {
                Game.LogWarning(
                    "[Empire {0}] {1} preprocessing failed because the linked entity action was no longer valid."
                    , this.empire.Index
                    , order.GetType());

                return false;
            }
        }

        if (order.Context != null && !order.Context.Load())
        {
            Game.LogWarning(
                "[Empire {0}] {1} preprocessing failed because {2}.Load() failed"
                , this.empire.Index
                , order.GetType()
                , order.Context.GetType());
            return false;
        }

        EntityActionDefinition actionDefinition = EntityActionDefinition.GetEntityActionDefinition(order.ActionDefinitionName);
        Game.AssertNotNull(actionDefinition);

        // Find the source entity
        Game.AssertNotNull(this.gameEntityRepositoryService);
        IGameEntity gameEntity;
        if (!this.gameEntityRepositoryService.TryGetValue(order.InitiatorGUID, out gameEntity))
        {
            Game.LogWarning(
                "[Empire {0}] {1} preprocessing failed because entity #{2} could not be found failed"
                , this.empire.Index
                , order.GetType()
                , actionDefinition.GetType());
            return false;
        }

        // Check up order consistancy
        IEntityActionInitiator entityActionInitiator = gameEntity as IEntityActionInitiator;
        if (entityActionInitiator == null)
        {
            Game.LogWarning(
                "[Empire {0}] {1} preprocessing failed because {2} CanBeExecuted failed"
                , this.empire.Index
                , order.GetType()
                , actionDefinition.GetType());
            return false;
        }

        Empire empireOwner = entityActionInitiator.GetEmpire();
        if (empireOwner != this.empire)
        {
            Game.LogWarning(
                "[Empire {0}] {1} preprocessing failed: {2}'s empire is {3}"
                , this.empire.Index
                , order.GetType()
                , entityActionInitiator
                , empireOwner);
            return false;
        }

        if (!actionDefinition.CanBeExecuted(entityActionInitiator, order.Context))
        {
            Game.LogWarning(
                "[Empire {0}] {1} preprocessing failed because {2} cannot be executed with given parameters."
                , this.empire.Index
                , order.GetType()
                , actionDefinition.GetType());
            return false;
        }

        // Compute parameters
        ulong entityActionId = this.GenerateEntityActionID();

        // Executing the action
        order.EntityAction = actionDefinition.BuildEntityAction(entityActionId, entityActionInitiator, order.Context);
        // The built action is kept on the order so the processor executes this same instance. If
        // ServerInitialize fails, the order is rejected even though an ID has already been used.
        if (!order.EntityAction.ServerInitialize())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Loads the action built by the preprocessor, marks its turn as begun, and hands it to
    /// ExecuteAction. If Load fails, the action is neither marked nor executed.
    /// </summary>
    private IEnumerator EntityActionProcessor(OrderEntityAction order)
    {
        Game.AssertNotNull(order.EntityAction);

        order.Log();

        EntityAction entityAction = order.EntityAction;
        if (entityAction == null)
        {
            Game.LogError("{0} processing failed because the EntityAction is null", order.GetType());
            yield break;
        }
        if (!entityAction.Load())
        {
            Game.LogError("{0} processing failed because {1}.Load() failed.", order.GetType(), entityAction.GetType());
            yield break;
        }

        // Set directly because a newly executed action would otherwise carry none of the
        // HasTurnBegun value that the MarkTurnAsBegun pass sets on stored actions.
        entityAction.HasTurnBegun = true;
        this.ExecuteAction(entityAction);
    }

    /// <summary>
    /// Checks that the ID names a ReclaimMothershipFleetAction, then generates a fresh fleet GUID
    /// and stores it on the order. An invalid GUID rejects the order.
    /// </summary>
    private bool FixReclaimMothershipFleetActionPreprocessor(OrderFixReclaimMothershipFleetAction order)
    {
        Game.AssertNotNull(order);

        ReclaimMothershipFleetAction reclaimMothershipFleetAction = this.GetEntityActionById(order.EntityActionId) as ReclaimMothershipFleetAction;

        if (reclaimMothershipFleetAction == null)
        {
            Diagnostics.LogWarning(
                OrderFixReclaimMothershipFleetAction.LogFlags,
                "[{0}] {1} preprocessor failed: Could not retrieve EntityAction #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            return false;
        }

        Game.AssertNotNull(this.gameEntityRepositoryService);
        order.FleetGUID = this.gameEntityRepositoryService.GenerateGUID();

        if (!order.FleetGUID.IsValid)
        {
            Diagnostics.LogWarning(
                OrderFixReclaimMothershipFleetAction.LogFlags,
                "[{0}] {1} preprocessor failed: GUID generation failed.",
                this.empire,
                order.GetType());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Copies the GUID generated by the preprocessor into the action, so the GUID itself is created
    /// only in the preprocessor.
    /// </summary>
    private IEnumerator FixReclaimMothershipFleetActionProcessor(OrderFixReclaimMothershipFleetAction order)
    {
        Game.AssertNotNull(order);
        
        order.Log();

        ReclaimMothershipFleetAction reclaimMothershipFleetAction = this.GetEntityActionById(order.EntityActionId) as ReclaimMothershipFleetAction;

        if (reclaimMothershipFleetAction == null)
        {
            Diagnostics.LogError(
                    OrderFixReclaimMothershipFleetAction.LogFlags,
                    "[{0}] {1} processor failed: Could not retrieve EntityAction #{2}",
                    this.empire,
                    order.GetType(),
                    order.EntityActionId);
            yield break;
        }

        reclaimMothershipFleetAction.MothershipFleetGUID = order.FleetGUID;
    }

    /// <summary>
    /// Uses exactly the same validation and execution as a plain entity-action order; only the
    /// order type differs.
    /// </summary>
    private bool ForceEntityActionPreprocessor(OrderForceEntityAction order)
    {
        return this.EntityActionPreprocessor(order);
    }

    private IEnumerator ForceEntityActionProcessor(OrderForceEntityAction order)
    {
        yield return this.EntityActionProcessor(order);
    }

    /// <summary>
    /// Resolves the fleet and the destination ColonizedStarSystem, then builds the order's context
    /// from the named definition. A null context rejects the order. Otherwise the shared
    /// preprocessor runs the remaining checks, including loading that context.
    /// </summary>
    private bool StartAutomatedFleetActionPreprocessor(OrderStartAutomatedFleetAction order)
    {
        Game.AssertNotNull(this.gameEntityRepositoryService);
        Fleet fleet;
        if (!this.gameEntityRepositoryService.TryGetValue<Fleet>(order.InitiatorGUID, out fleet))
        {
            Diagnostics.LogWarning(
                OrderStartAutomatedFleetAction.LogFlags,
                "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}",
                this.empire,
                order.GetType(),
                order.InitiatorGUID);
            return false;
        }

        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.DestinationSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogWarning(
                OrderStartAutomatedFleetAction.LogFlags,
                "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}",
                this.empire,
                order.GetType(),
                order.DestinationSystemGUID);
            return false;
        }

        EntityActionDefinition actionDefinition = EntityActionDefinition.GetEntityActionDefinition(order.ActionDefinitionName);
        Game.AssertNotNull(actionDefinition);

        order.Context = actionDefinition.BuildEntityActionContext(fleet, colonizedStarSystem);
        if (order.Context == null)
        {
            return false;
        }

        return this.EntityActionPreprocessor(order);
    }

    private IEnumerator StartAutomatedFleetActionProcessor(OrderStartAutomatedFleetAction order)
    {
        yield return this.EntityActionProcessor(order);
    }

    /// <summary>
    /// Rejects the order once the action has reached Resolve or any later state. Otherwise it calls
    /// ServerTerminate and generates one mission GUID per contender, storing them on the order.
    /// </summary>
    private bool TerminateAttackSystemPirateDiplomaticActionPreprocessor(OrderTerminateAttackSystemPirateDiplomaticAction order)
    {
        Game.AssertNotNull(order);

        AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = this.GetEntityActionById(order.EntityActionId) as AttackSystemPirateDiplomaticAction;

        if (attackSystemPirateDiplomaticAction == null)
        {
            Diagnostics.LogWarning(
                OrderCancelEntityAction.LogFlags,
                "[{0}] {1} preprocessor failed: Could not retrieve entity action #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            return false;
        }

        if (attackSystemPirateDiplomaticAction.State >= EntityActionState.Resolve)
        {
            Diagnostics.LogWarning(
                OrderCancelEntityAction.LogFlags,
                "[{0}] {1} preprocessor failed: {2} #{3} has already been terminated.",
                this.empire,
                order.GetType(),
                attackSystemPirateDiplomaticAction.GetType(),
                order.EntityActionId);
            return false;
        }

        attackSystemPirateDiplomaticAction.ServerTerminate();
        order.MissionGUIDs = this.gameEntityRepositoryService.GenerateGUID(attackSystemPirateDiplomaticAction.ContenderCount);

        return true;
    }

    /// <summary>
    /// Passes the preprocessor's mission GUIDs to the action before terminating it, so termination
    /// can already see them.
    /// </summary>
    private IEnumerator TerminateAttackSystemPirateDiplomaticActionProcessor(OrderTerminateAttackSystemPirateDiplomaticAction order)
    {
        order.Log();

        AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = this.GetEntityActionById(order.EntityActionId) as AttackSystemPirateDiplomaticAction;
        if (attackSystemPirateDiplomaticAction == null)
        {
            Diagnostics.LogError(
                OrderTerminateAttackSystemPirateDiplomaticAction.LogFlags,
                "[{0}] {1} processor failed: Could not retrieve entity action #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            yield break;
        }

        attackSystemPirateDiplomaticAction.NewMissionGUIDs = order.MissionGUIDs;
        this.TerminateEntityAction(attackSystemPirateDiplomaticAction);
    }

    /// <summary>
    /// The preprocessor rejects from Resolve onward, while the processor below only checks against
    /// Terminated.
    /// </summary>
    private bool TerminateEntityActionPreprocessor(OrderTerminateEntityAction order)
    {
        Game.AssertNotNull(order);

        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);

        if (entityAction == null)
        {
            Diagnostics.LogWarning(
                OrderCancelEntityAction.LogFlags,
                "[{0}] {1} preprocessor failed: Could not retrieve entity action #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            return false;
        }

        if (entityAction.State >= EntityActionState.Resolve)
        {
            Diagnostics.LogWarning(
                OrderCancelEntityAction.LogFlags,
                "[{0}] {1} preprocessor failed: {2} #{3} has already been terminated.",
                this.empire,
                order.GetType(),
                entityAction.GetType(),
                order.EntityActionId);
            return false;
        }

        entityAction.ServerTerminate();
        return true;
    }

    /// <summary>
    /// A missing action, or one already at or past Terminated, is logged as an error and left
    /// unchanged.
    /// </summary>
    private IEnumerator TerminateEntityActionProcessor(OrderTerminateEntityAction order)
    {
        order.Log();

        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);
        if (entityAction == null)
        {
            Diagnostics.LogError(
                OrderTerminateEntityAction.LogFlags,
                "[{0}] {1} processor failed: Could not retrieve entity action #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            yield break;
        }

        if (entityAction.State >= EntityActionState.Terminated)
        {
            Diagnostics.LogError(
                OrderCancelEntityAction.LogFlags,
                "[{0}] {1} processor failed: {2} #{3} has already been terminated.",
                this.empire,
                order.GetType(),
                entityAction.GetType(),
                order.EntityActionId);
            yield break;
        }

        this.TerminateEntityAction(entityAction);
    }

    /// <summary>
    /// Accepts only a SleepFleetAction that exists and is not yet Terminated, then calls
    /// ServerTerminate on it. Using a different action type is logged as an error rather than a
    /// warning.
    /// </summary>
    private bool TerminateSleepFleetActionPreprocessor(OrderTerminateSleepFleetAction order)
    {
        Game.AssertNotNull(order);

        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);

        if (entityAction == null)
        {
            Diagnostics.LogWarning(
                OrderTerminateSleepFleetAction.LogFlags,
                "[{0}] {1} preprocessor failed: Could not retrieve entity action #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            return false;
        }

        if (!(entityAction is SleepFleetAction))
        {
            Diagnostics.LogError(
                OrderTerminateSleepFleetAction.LogFlags,
                "[{0}] {1} preprocessor failed: Entity is not of type SleepFleetAction.",
                this.empire,
                order.GetType());
            return false;
        }

        if (entityAction.State >= EntityActionState.Terminated)
        {
            Diagnostics.LogWarning(
                OrderTerminateSleepFleetAction.LogFlags,
                "[{0}] {1} preprocessor failed: {2} #{3} has already been terminated.",
                this.empire,
                order.GetType(),
                entityAction.GetType(),
                order.EntityActionId);
            return false;
        }

        entityAction.ServerTerminate();
        return true;
    }

    /// <summary>
    /// Checks the type again, then records the order's interruption cause on the action before
    /// terminating it.
    /// </summary>
    private IEnumerator TerminateSleepFleetActionProcessor(OrderTerminateSleepFleetAction order)
    {
        order.Log();

        EntityAction entityAction = this.GetEntityActionById(order.EntityActionId);
        if (entityAction == null)
        {
            Diagnostics.LogError(
                OrderTerminateSleepFleetAction.LogFlags,
                "[{0}] {1} processor failed: Could not retrieve entity action #{2}",
                this.empire,
                order.GetType(),
                order.EntityActionId);
            yield break;
        }

        SleepFleetAction sleepFleetAction = entityAction as SleepFleetAction;
        if (sleepFleetAction == null)
        {
            Diagnostics.LogError(
                OrderTerminateSleepFleetAction.LogFlags,
                "[{0}] {1} processor failed: Entity is not of type SleepFleetAction.",
                this.empire,
                order.GetType());
            yield break;
        }

        sleepFleetAction.SetInterruptionCause(order.InterruptionCause);
        this.TerminateEntityAction(entityAction);
    }

    #endregion

    #region Notification Handlers

    /// <summary>
    /// Does nothing when no handler is attached. The sender is always this department.
    /// </summary>
    private void OnEntityActionsChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.EntityActionsChanged != null)
        {
            this.EntityActionsChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    /// <summary>
    /// When the repository removes an entity, every non-Finalized action that entity started is
    /// cancelled without refund. Cancelling may remove the current item while the lazy iterator
    /// walks backward. That is fine because a removal only shifts items the iterator has already
    /// passed.
    /// </summary>
    private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs args)
    {
        if (args.Action == GameEntityRepositoryChangeAction.Remove)
        {
            foreach (EntityAction action in this.GetEntityActionsByEntityGUID((GameEntityGUID)args.GameEntityGuid))
            {
                CancelEntityAction(action);
            }
        }
    }

    #endregion
}
