/*
 * Accepts or rejects incoming orders on the game server, one preprocessor per order type, each
 * returning true to accept. Each fetches the repositories it needs from Services, checks the
 * order's GUIDs, indexes and payload against the current encounters, entities and empire count,
 * and logs a message before returning false at the first failed check. Most only inspect state.
 * ScaleEncounterSpeedPreprocessor and SetGroundBattleReplayStatusPreprocessor also write the
 * requested value into the encounter or ground battle, and only after every check has passed. The
 * planning-encounter and fleet-team preprocessors assert that the repository exists rather than
 * testing for it, and log under Order.LogFlags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Base.Simulation.Game.Orders.GameClient;
using Base.Simulation.Game.Orders.GameServer;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
    /// <summary>
    /// Log flag shared by most messages in these preprocessors; the planning-encounter and
    /// fleet-team checks log under Order.LogFlags instead.
    /// </summary>
    private const Diagnostics.Flags PreprocessorLogFlags = (Diagnostics.Flags)0x80;

    /// <summary>
    /// Accepts the order only if every empire index lies in [0, EmpiresCount) and every target GUID
    /// is valid, registered and an IExplorableEntity. With 3 empires, indexes {0, 2} pass but {0,
    /// 3} fails on 3. Empty index and target arrays skip both loops and return true. Nothing is
    /// modified.
    /// </summary>
    private bool RevealEntitiesPreprocessor(OrderRevealEntities order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        IGameService gameService = Services.GetService<IGameService>();
        // The empire count comes from the running game, so the accepted index range follows how
        // many empires it holds.
        Game game = gameService.Game as Game;
        // All indexes are checked before any target, so a bad index is reported even when a target
        // is also bad.
        for (int i = 0; i < order.EmpireIndexes.Length; i++)
        {
            int index = order.EmpireIndexes[i];
            if ((index < 0) || (index >= game.EmpiresCount))
            {
                Diagnostics.LogError(PreprocessorLogFlags, "empire index {0} is invalid", new object[] { index });
                return false;
            }
        }
        for (int j = 0; j < order.Targets.Length; j++)
        {
            GameEntityGUID entityGuid = order.Targets[j];
            if (!entityGuid.IsValid)
            {
                Diagnostics.LogError(PreprocessorLogFlags, "One of the targets has an invalid GUID #{0}.", new object[] { entityGuid });
                return false;
            }
            // The untyped lookup yields an IGameEntity, so the capability test below is a separate
            // step after the entity is found.
            IGameEntity entity = null;
            if (!gameEntityRepositoryService.TryGetValue(entityGuid, out entity))
            {
                Diagnostics.LogError(PreprocessorLogFlags, "The entity #{0} could not be found in the repository", new object[] { entityGuid });
                return false;
            }
            // A target that exists but does not implement IExplorableEntity still rejects the
            // whole order.
            if (!(entity is IExplorableEntity))
            {
                Diagnostics.LogError(PreprocessorLogFlags, "The entity #{0} is not an explorable entity", new object[] { entityGuid });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Resolves the GUID to a registered ServerEncounter, then requires the factor to lie in [0,
    /// GalaxyEncounter.MaximumSpeedScale] and stores it on the encounter. Both bounds are
    /// inclusive, so 0 and the maximum itself are accepted, while -0.1 fails the first test.
    /// </summary>
    private bool ScaleEncounterSpeedPreprocessor(OrderScaleEncounterSpeed order)
    {
        // The repository is resolved through Services rather than through this instance, even
        // though the class implements the same interface.
        IServerEncounterRepositoryService serverEncounterRepositoryService = Services.GetService<IServerEncounterRepositoryService>();
        if (serverEncounterRepositoryService == null)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The server encounter repository cannot be found", new object[0]);
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The encounter GUID is not valid", new object[0]);
            return false;
        }
        ServerEncounter encounter;
        if (!serverEncounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The server encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        if (order.SpeedScaleFactor < 0f)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The speed scale factor can't be negative (requested value={0})", new object[] { order.SpeedScaleFactor });
            return false;
        }
        if (order.SpeedScaleFactor > GalaxyEncounter.MaximumSpeedScale)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The speed scale factor can't exceed 4 (requested value={0})", new object[] { order.SpeedScaleFactor });
            return false;
        }
        // The write comes last, so any rejected order leaves the encounter's current speed
        // unchanged.
        encounter.SpeedScaleFactor = order.SpeedScaleFactor;
        return true;
    }

    /// <summary>
    /// Checks only that the encounter exists and that a report is present. The report's content is
    /// not inspected and the encounter is not modified.
    /// </summary>
    private bool SendEncounterPhaseReportPreprocessor(OrderSendEncounterPhaseReport order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter GUID is not valid");
            return false;
        }
        Encounter encounter;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        // The null test runs after the lookup, so an unknown encounter is reported first even when
        // the report is also missing.
        if (order.PhaseReport == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter phase report is null.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Requires NodeGUID to resolve to a GameNode and EmpireIndex to lie in [-1, EmpiresCount). -1
    /// is the only negative value let through: with 4 empires, -1 to 3 pass and -2 or 4 fail. The
    /// count is read from this.Game, not from IGameService.
    /// </summary>
    private bool SetEmpirePlanningEncounterPreprocessor(OrderSetEmpirePlanningEncounter order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        // A missing repository is asserted on here rather than turned into a false result.
        global::Game.AssertNotNull(gameEntityRepositoryService);
        GameNode node;
        if (!gameEntityRepositoryService.TryGetValue<GameNode>(order.NodeGUID, out node))
        {
            // The message names the server type and the order type, so the failing preprocessor
            // can be told apart in the shared order log.
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { base.GetType(), order.GetType(), order.NodeGUID });
            return false;
        }
        if ((order.EmpireIndex < -1) || (order.EmpireIndex >= this.Game.EmpiresCount))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex {2}", new object[] { base.GetType(), order.GetType(), order.EmpireIndex });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each contender entry must name a group inside encounter.Groups and an empire that has a
    /// contender in that group. The first bad entry rejects the whole order. The mode values
    /// themselves are not checked, and an empty ContendersData list passes.
    /// </summary>
    private bool SetEncounterContendersModePreprocessor(OrderSetEncounterContendersMode order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter GUID is not valid");
            return false;
        }
        Encounter encounter;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        for (int i = 0; i < order.ContendersData.Count; i++)
        {
            OrderSetEncounterContendersMode.EncounterContenderData encounterContenderData = order.ContendersData[i];
            // The valid range is [0, Groups.Length). With 2 groups, index 2 fails here, which also
            // keeps the array access below in bounds.
            if ((0 > encounterContenderData.GroupIndex) || (encounterContenderData.GroupIndex >= encounter.Groups.Length))
            {
                Diagnostics.LogError(PreprocessorLogFlags, "The group index {0} is not valid", new object[] { encounterContenderData.GroupIndex });
                return false;
            }
            EncounterGroup encounterGroup = encounter.Groups[encounterContenderData.GroupIndex];
            // The lookup is per group: an entry fails when this group returns null for the empire,
            // whatever the encounter's other groups hold.
            EncounterContender contenderByEmpireIndex = encounterGroup.GetContenderByEmpireIndex(encounterContenderData.EmpireIndex);
            if (contenderByEmpireIndex == null)
            {
                Diagnostics.LogError(PreprocessorLogFlags, "The contender with index {0} can not be found in the group {1}", new object[] { encounterContenderData.EmpireIndex, encounterContenderData.GroupIndex });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the same encounter, group-range and per-group contender checks as the contenders-mode
    /// preprocessor, on OrderSetEncounterContendersState entries. The requested states are not
    /// checked, and an empty list passes.
    /// </summary>
    private bool SetEncounterContendersStatePreprocessor(OrderSetEncounterContendersState order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter GUID is not valid");
            return false;
        }
        Encounter encounter;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        for (int i = 0; i < order.ContendersData.Count; i++)
        {
            OrderSetEncounterContendersState.EncounterContenderData encounterContenderData = order.ContendersData[i];
            // Same bound as in the mode preprocessor. A negative index or one equal to
            // Groups.Length is rejected before encounter.Groups is indexed.
            if ((0 > encounterContenderData.GroupIndex) || (encounterContenderData.GroupIndex >= encounter.Groups.Length))
            {
                Diagnostics.LogError(PreprocessorLogFlags, "The group index {0} is not valid", new object[] { encounterContenderData.GroupIndex });
                return false;
            }
            EncounterGroup encounterGroup = encounter.Groups[encounterContenderData.GroupIndex];
            // A contender missing from the named group rejects the order even if that empire is
            // found in another group.
            EncounterContender contenderByEmpireIndex = encounterGroup.GetContenderByEmpireIndex(encounterContenderData.EmpireIndex);
            if (contenderByEmpireIndex == null)
            {
                Diagnostics.LogError(PreprocessorLogFlags, "The contender with index {0} can not be found in the group {1}", new object[] { encounterContenderData.EmpireIndex, encounterContenderData.GroupIndex });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// After the encounter lookup, only the presence of the duration array is checked. Its length
    /// and values are not compared with the encounter's phases.
    /// </summary>
    private bool SetEncounterPhasesDurationPreprocessor(OrderSetEncounterPhasesDuration order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter GUID is not valid");
            return false;
        }
        Encounter encounter;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        // An empty array is not null, so it passes this test.
        if (order.PhasesDuration == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The phases duration array is null");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks only that the encounter GUID is valid and registered. The requested state itself is
    /// never examined.
    /// </summary>
    private bool SetEncounterStatePreprocessor(OrderSetEncounterState order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter GUID is not valid");
            return false;
        }
        Encounter encounter;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both GUIDs must resolve to entities of the expected types, and the minigame must have a team
    /// with the given name. The fleet is looked up only to prove that it exists, and no team is
    /// assigned here.
    /// </summary>
    private bool SetFleetMinigameTeamPreprocessor(OrderSetFleetMinigameTeam order)
    {
        // The order and the repository are asserted rather than tested, so a null in either is not
        // turned into a false result.
        global::Game.AssertNotNull(order);
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);
        Fleet fleet;
        if (!gameEntityRepositoryService.TryGetValue<Fleet>(order.FleetGUID, out fleet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { base.GetType(), order.GetType(), order.FleetGUID });
            return false;
        }
        Minigame minigame;
        // The minigame is looked up only after the fleet is found, so a missing fleet is the one
        // reported when both are missing.
        if (!gameEntityRepositoryService.TryGetValue<Minigame>(order.MinigameGUID, out minigame))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { base.GetType(), order.GetType(), order.MinigameGUID });
            return false;
        }
        // A null result from GetTeam rejects the order. The message names the minigame and the
        // requested team name.
        MinigameTeam team = minigame.GetTeam(order.TeamName);
        if (team == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no team '{3}'", new object[] { base.GetType(), order.GetType(), minigame, order.TeamName });
            return false;
        }
        return true;
    }

    private bool SetGroundBattleReplayStatusPreprocessor(OrderSetGroundBattleReplayStatus order)
    {
        // Only Unset is rejected; any other value cast from order.ReplayStatus is passed through
        // unchecked. The status is tested before the service lookup, so an Unset order fails without
        // touching the repository.
        GroundBattleReplayStatusType replayStatus = (GroundBattleReplayStatusType)order.ReplayStatus;
        if (replayStatus == GroundBattleReplayStatusType.Unset)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "Order preprocessor failed because the status is invalid", new object[0]);
            return false;
        }
        // The repository is fetched only once the status has passed, matching the order described
        // above.
        IServerGroundBattleRepositoryService serverGroundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
        if (serverGroundBattleRepositoryService == null)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "Order preprocessor failed because the ServerGroundBattleRepositoryService cannot be found", new object[0]);
            return false;
        }
        ServerGroundBattle battle;
        // The GUID is passed straight to the lookup with no separate IsValid test, so any bad GUID
        // surfaces as a failed lookup.
        if (!serverGroundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out battle))
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "Order preprocessor failed because the ServerGroundBattle {0} cannot be found", new object[] { order.GroundBattleGUID });
            return false;
        }
        // Records the status against order.EmpireIndex as part of acceptance. Every rejection path
        // returns before this call, so a rejected order leaves the battle untouched.
        battle.SetReplayStatus(order.EmpireIndex, replayStatus);
        return true;
    }

    /// <summary>
    /// Runs the same repository, empire-index and target checks as RevealEntitiesPreprocessor,
    /// except that each target must implement IVisibleEntity. With 2 empires, an index of 2 fails
    /// before any target is examined, and empty arrays pass.
    /// </summary>
    private bool SetInvisibilityPreprocessor(OrderSetInvisibility order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The game entity repository cannot be found");
            return false;
        }
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        // Indexes are checked in order, and the first one outside [0, EmpiresCount) ends the
        // method.
        for (int i = 0; i < order.EmpireIndexes.Length; i++)
        {
            int index = order.EmpireIndexes[i];
            if ((index < 0) || (index >= game.EmpiresCount))
            {
                Diagnostics.LogError(PreprocessorLogFlags, "empire index {0} is invalid", new object[] { index });
                return false;
            }
        }
        for (int j = 0; j < order.Targets.Length; j++)
        {
            GameEntityGUID entityGuid = order.Targets[j];
            if (!entityGuid.IsValid)
            {
                Diagnostics.LogError(PreprocessorLogFlags, "One of the targets has an invalid GUID #{0}.", new object[] { entityGuid });
                return false;
            }
            IGameEntity entity = null;
            // A GUID that is valid but unregistered fails here, before its type is considered.
            if (!gameEntityRepositoryService.TryGetValue(entityGuid, out entity))
            {
                Diagnostics.LogError(PreprocessorLogFlags, "The entity #{0} could not be found in the repository", new object[] { entityGuid });
                return false;
            }
            // A registered entity that does not implement IVisibleEntity rejects the whole order,
            // even if every other target passes.
            if (!(entity is IVisibleEntity))
            {
                Diagnostics.LogError(PreprocessorLogFlags, "The entity #{0} is not a visible entity", new object[] { entityGuid });
                return false;
            }
        }
        return true;
    }
}
