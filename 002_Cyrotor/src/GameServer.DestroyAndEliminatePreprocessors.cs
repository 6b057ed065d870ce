/*
 * Server-side order preprocessors for GameServer. Each one takes a specific order and checks it
 * against game services such as the entity repository, databases, and the alliance, diplomacy,
 * encounter and pirate services. Some also fill in server-generated values, such as GUIDs, an
 * alliance name or a curiosity seed. Each returns true to let the order go on, or false, usually
 * after logging why it was rejected. Several act directly while preprocessing: ground battle
 * creation builds and registers the battle, encounter destruction unregisters and disposes it, and
 * empire elimination flags the empire and notifies the others. Encounter finalization applies
 * retreats and posts follow-up injure, scrap and state orders through server player controllers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Extensions;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using System.Runtime.CompilerServices;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
    /// <summary>
    /// Checks a fleet mission order. A mission GUID is created only if the order lacks a valid one.
    /// The fleet GUID must resolve to a Fleet. Both target arrays must be non-null, and every entry
    /// in them must exist in the repository. The mission name must also be in the mission
    /// definition database. Empty target arrays are accepted.
    /// </summary>
    private bool CreateFleetMissionPreprocessor(OrderCreateFleetMission order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The game entity repository cannot be found", new object[0]);
            return false;
        }
        if (!order.MissionGUID.IsValid)
        {
            // A valid mission GUID supplied with the order is kept unchanged; only an invalid one
            // is replaced by a generated one.
            order.MissionGUID = gameEntityRepositoryService.GenerateGUID();
            if (!order.MissionGUID.IsValid)
            {
                Diagnostics.LogWarning(PreprocessorLogFlags, "The guid generation failed", new object[0]);
                return false;
            }
        }
        if (!order.FleetGUID.IsValid)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The fleet guid is invalid", new object[0]);
            return false;
        }

        // The same out variable is reused by the target lookups below, so after those loops it no
        // longer holds the fleet.
        IGameEntity entity;
        if (!gameEntityRepositoryService.TryGetValue(order.FleetGUID, out entity))
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The fleet game entity #{0} is not in the repository", new object[] { order.FleetGUID });
            return false;
        }
        if (!(entity is Fleet))
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The game entity #{0} is not a fleet", new object[] { order.FleetGUID });
            return false;
        }

        if (order.TargetEmpiresGUIDs == null)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "Missing target empires array", new object[0]);
            return false;
        }
        if (order.TargetGUIDs == null)
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "Missing targets array", new object[0]);
            return false;
        }
        if (order.TargetEmpiresGUIDs.Length > 0)
        {
            for (int i = 0; i < order.TargetEmpiresGUIDs.Length; i++)
            {
                // Only existence is checked here, not the entity's type, so any entity GUID in the
                // empires array passes.
                if (!gameEntityRepositoryService.TryGetValue(order.TargetEmpiresGUIDs[i], out entity))
                {
                    Diagnostics.LogWarning(PreprocessorLogFlags, "The target empire game entity #{0} is not in the repository", new object[] { order.TargetEmpiresGUIDs[i] });
                    return false;
                }
            }
        }
        if (order.TargetGUIDs.Length > 0)
        {
            for (int j = 0; j < order.TargetGUIDs.Length; j++)
            {
                if (!gameEntityRepositoryService.TryGetValue(order.TargetGUIDs[j], out entity))
                {
                    Diagnostics.LogWarning(PreprocessorLogFlags, "The target game entity #{0} is not in the repository", new object[] { order.TargetGUIDs[j] });
                    return false;
                }
            }
        }

        IDatabase<FleetMissionDefinition> database = Databases.GetDatabase<FleetMissionDefinition>(false);
        Game.AssertNotNull(database);
        FleetMissionDefinition definition = null;
        if (!database.TryGetValue(order.FleetMissionName, out definition))
        {
            Diagnostics.LogWarning(PreprocessorLogFlags, "The fleet mission definition is not in the database", new object[] { order.FleetMissionName });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Unlike most preprocessors here, this one has a side effect. Once both the attacker fleet and
    /// the defending colonized system resolve, it constructs, loads and registers the
    /// ServerGroundBattle before the order runs.
    /// </summary>
    private bool CreateGroundBattlePreprocessor(OrderCreateGroundBattle order)
    {
        Game.AssertNotNull(order);
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        
        Fleet attackerFleet;
        if (!gameEntityRepositoryService.TryGetValue<Fleet>(order.AttackerFleetGUID, out attackerFleet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve game entity #{2}", new object[] { base.GetType(), order.GetType(), order.AttackerFleetGUID });
            return false;
        }
        ColonizedStarSystem defenderColonizedStarSystem;
        // The defender GUID must resolve as a ColonizedStarSystem; any failed lookup rejects the
        // order before the battle repository is consulted.
        if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.DefenderColonizedStarSystemGUID, out defenderColonizedStarSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve game entity #{2}", new object[] { base.GetType(), order.GetType(), order.DefenderColonizedStarSystemGUID });
            return false;
        }

        IServerGroundBattleRepositoryService serverGroundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
        Game.AssertNotNull(serverGroundBattleRepositoryService);
        // Only one ground battle may be registered per star system; a second attack order on the
        // same system is rejected while the first exists.
        if (serverGroundBattleRepositoryService.GetServerGroundBattleBySystemGUID(order.DefenderColonizedStarSystemGUID) != null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: A ground battle is already in progress at #{2}", new object[] { base.GetType(), order.GetType(), defenderColonizedStarSystem.LocalizedName });
            return false;
        }

        // The battle uses the GUID carried by the order; none is generated here.
        ServerGroundBattle serverGroundBattle = new ServerGroundBattle(order.GroundBattleGUID, attackerFleet, defenderColonizedStarSystem, order.CanBeReplayed);
        serverGroundBattle.Load();
        serverGroundBattleRepositoryService.Register(serverGroundBattle);
        return true;
    }

    /// <summary>
    /// Checks that the alliance service allows a new alliance and that the empire count fits the
    /// maximum (for example 3 indices with a maximum of 3 passes, 4 fails). It then writes a new
    /// GUID and an alliance GUI element name into the order.
    /// </summary>
    private bool CreateTeamPreprocessor(OrderCreateTeam order)
    {
        Game.AssertNotNull(order);

        IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (!allianceRepositoryService.CanCreateAlliance)
        {
            Game.LogError("Order preprocessor failed because the alliance could not be created.");
            return false;
        }
        if (order.EmpireIndices.Length > allianceRepositoryService.MaxEmpiresPerAlliance)
        {
            Game.LogError("Order preprocessor failed because the number of empires overcomes the alliance max size.");
            return false;
        }
        GameEntityGUID gameEntityGUID = gameEntityRepositoryService.GenerateGUID();
        if (!gameEntityGUID.IsValid)
        {
            Game.LogError("Order preprocessor failed because it could not generate a valid GUID.");
            return false;
        }
        // The GUID is stored before the name check, so an order rejected for a missing name still
        // carries the generated GUID.
        order.GUID = gameEntityGUID;
        StaticString allianceGuiElement = allianceRepositoryService.GetAllianceGuiElement();
        if (StaticString.IsNullOrEmpty(allianceGuiElement))
        {
            GameServer.LogError("Could not generate a name for alliance.");
            return false;
        }
        order.AllianceGuiElementName = allianceGuiElement;
        return true;
    }

    /// <summary>
    /// Requires at least one attacker and one defender descriptor, then stamps the order with a new
    /// GUID.
    /// </summary>
    private bool CreateWarInstancePreprocessor(OrderCreateWarInstance order)
    {
        Game.AssertNotNull(order);
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (order.AttackerEmpireDescriptors.Count == 0)
        {
            Game.LogError("Order preprocessor failed because there is no attacker.");
            return false;
        }
        if (order.DefenderEmpireDescriptors.Count == 0)
        {
            Game.LogError("Order preprocessor failed because there is no defender.");
            return false;
        }

        // Unlike the fleet mission case, any GUID already on the order is always overwritten here.
        order.GUID = gameEntityRepositoryService.GenerateGUID();
        if (!order.GUID.IsValid)
        {
            Game.LogError("Order preprocessor failed because it could not generate a valid GUID.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Looks the encounter up in this server's own encounter repository, which GameServer itself
    /// implements, then removes and disposes it during preprocessing.
    /// </summary>
    private bool DestroyEncounterPreprocessor(OrderDestroyEncounter order)
    {
        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter GUID is not valid");
            return false;
        }

        ServerEncounter serverEncounter = null;
        if (!this.TryGetValue(order.EncounterGUID, out serverEncounter))
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The server encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }

        // Unregistering first means the repository never holds an encounter that has already been
        // disposed.
        this.Unregister(serverEncounter);
        serverEncounter.Dispose();
        return true;
    }

    /// <summary>
    /// Only checks that the GUID is valid and that the war repository knows the instance; nothing
    /// is removed or changed here.
    /// </summary>
    private bool DestroyWarInstancePreprocessor(OrderDestroyWarInstance order)
    {
        Game.AssertNotNull(order);
        if (!order.WarInstanceGUID.IsValid)
        {
            Game.LogError("Order preprocessor failed because the provided war instance GUID #{0} is not valid.", new object[] { order.WarInstanceGUID });
            return false;
        }

        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
        WarInstance warInstance = null;
        if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
        {
            Game.LogError("Order preprocessor failed because the war instance #{0} could not be found in the repository.", new object[] { order.WarInstanceGUID });
            return false;
        }
        return true;
    }

    /// <summary>
    /// An AI contract evaluation is allowed only for a known contract that is still in Negotiation
    /// state.
    /// </summary>
    private bool DiplomaticContractAIEvaluationPreprocessor(OrderDiplomaticContractAIEvaluation order)
    {
        Game.Assert(order != null);
        if (!order.ContractGUID.IsValid)
        {
            Game.LogError("ContractGUID is invalid.");
            return false;
        }

        IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
        Game.Assert(diplomaticContractRepositoryService != null);
        DiplomaticContract diplomaticContract;
        if (!diplomaticContractRepositoryService.TryGetValue(order.ContractGUID, out diplomaticContract))
        {
            // A contract GUID that is valid but unknown is rejected without any log message.
            return false;
        }
        if (diplomaticContract.State != DiplomaticContractState.Negotiation)
        {
            Game.LogWarning("The contract cannot be evaluated if it is not in negotiation state (state: {0}).", new object[] { diplomaticContract.State });
            return false;
        }
        return true;
    }

    private bool DiscoverCuriosityPreprocessor(OrderDiscoverCuriosity order)
    {
        // The seed is the galaxy seed cast to int plus the current turn. For example, seed 1000 on
        // turn 7 gives 8007, so all discoveries within one turn get the same seed.
        order.CuriositySeed = (int)this.Game.Galaxy.Seed + this.Game.Turn;
        return true;
    }

    /// <summary>
    /// Asserts the index range and rejects an empire that is already eliminated. Otherwise it marks
    /// the empire eliminated, clears its pending-elimination flag, and notifies every empire during
    /// preprocessing.
    /// </summary>
    private bool EliminateEmpirePreprocessor(OrderEliminateEmpire order)
    {
        Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
        Empire empire = this.Game.Empires[order.EmpireIndex];
        if (empire.HasBeenEliminated)
        {
            GameServer.LogWarning("[GameClient] {0} preprocessor failed: {1} is already eliminated.", new object[] { order.GetType(), empire });
            return false;
        }
        empire.HasBeenEliminated = true;
        empire.MarkedForElimination = false;
        // The loop covers all empires, including the one just eliminated, so it also receives its
        // own elimination callback.
        foreach (Empire otherEmpire in this.Game.Empires)
        {
            otherEmpire.OnEmpireEliminated(empire, true);
        }
        return true;
    }

    /// <summary>
    /// Validation only. The service must be available, the indexed empire must be the very pirate
    /// empire instance, and it must not already be eliminated. Unlike the regular elimination, no
    /// flags are set here.
    /// </summary>
    private bool EliminatePirateEmpirePreprocessor(OrderEliminatePirateEmpire order)
    {
        Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
        Empire empire = this.Game.Empires[order.EmpireIndex];
        IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
        if (piratesManagementService == null)
        {
            Game.LogWarning("Preprocessor failed because the IPiratesManagementService is not available.");
            return false;
        }
        if (piratesManagementService.PirateEmpire != empire)
        {
            Game.LogWarning("Preprocessor failed because the provided empire is not the pirate empire.");
            return false;
        }
        if (piratesManagementService.PirateEmpire.HasBeenEliminated)
        {
            Game.LogWarning("Preprocessor failed because the pirate empire is already eliminated.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Resolves the encounter and settles retreats. In a full encounter, each involved fleet of a
    /// retreated group tries to reach its estimated escape node. In a simple encounter, a group
    /// whose leader chose Retreat moves its fleet. When a retreat fails, hero ships are injured and
    /// the other ships are scrapped through posted orders. A parent encounter is then marked
    /// Finished. The method returns true once the lookup succeeds, whatever the retreat outcome.
    /// </summary>
    private bool FinalizeEncounterPreprocessor(OrderFinalizeEncounter order)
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
        Encounter encounter = null;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(PreprocessorLogFlags, "The encounter with GUID {0} is not registered", new object[] { order.EncounterGUID });
            return false;
        }

        // If the repository returned a null encounter, nothing is processed and the order still
        // passes.
        if (encounter != null)
        {
            if (!encounter.IsSimpleEncounter)
            {
                // Without a pathfinding service, the whole retreat step for full encounters is
                // skipped, yet the method still returns true.
                IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
                if (pathfindingService != null)
                {
                    foreach (EncounterGroup group in encounter.Groups)
                    {
                        if (!group.HasRetreated())
                        {
                            continue;
                        }
                        for (int j = 0; j < group.Contenders.Count; j++)
                        {
                            EncounterContender contender = group.Contenders[j];
                            // One list per contender, so each contender gets at most one scrap
                            // order covering all its garrisons.
                            List<GameEntityGUID> shipGUIDsToScrap = new List<GameEntityGUID>();
                            for (int k = 0; k < contender.Garrisons.Length; k++)
                            {
                                EncounterGarrison garrison = contender.Garrisons[k];
                                if (!garrison.InvolvedInEncounter)
                                {
                                    continue;
                                }
                                Fleet fleet = garrison.Garrison as Fleet;
                                // Short-circuiting calls ApplyEncounterRetreat only for fleets
                                // that are not destroyed; a false result means the retreat failed.
                                // Garrisons that are not fleets are left untouched.
                                if ((fleet != null) && !fleet.Destroyed && !fleet.ApplyEncounterRetreat(encounter, garrison.EstimatedEscapeNode))
                                {
                                    foreach (IEncounterShipRequestedData data in garrison.ShipsData)
                                    {
                                        // Hero ships are injured rather than scrapped, through an
                                        // order posted on the contender empire's server
                                        // controller.
                                        HeroShip ship = data.Ship as HeroShip;
                                        if (ship != null)
                                        {
                                            OrderInjureHero injureHeroOrder = new OrderInjureHero(contender.Empire.Index, ship.Hero, true);
                                            contender.Empire.PlayerControllers.Server.PostOrder(injureHeroOrder);
                                        }
                                        else if ((data.Ship != null) && data.ActiveInEncounter)
                                        {
                                            // Only ships that exist and were active in the
                                            // encounter are scrapped; inactive ones stay with the
                                            // fleet.
                                            shipGUIDsToScrap.Add(data.ShipGUID);
                                        }
                                    }
                                }
                            }
                            if (shipGUIDsToScrap.Count > 0)
                            {
                                OrderScrapShips scrapShipsOrder = new OrderScrapShips(contender.Empire.Index, shipGUIDsToScrap.ToArray(), false, true);
                                contender.Empire.PlayerControllers.Server.PostOrder(scrapShipsOrder);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < encounter.Groups.Length; i++)
                {
                    EncounterGroup group = encounter.Groups[i];
                    // Simple encounters decide retreat from the group leader's mode instead of the
                    // group retreat check used above.
                    if (group.Leader.EncounterMode == EncounterMode.Retreat)
                    {
                        List<Ship> initialSetupShips = group.GetInitialSetupShips();
                        // The group must have at least one initial setup ship; the first ship's
                        // garrison stands for the whole group's fleet.
                        Fleet fleet = initialSetupShips[0].Garrison as Fleet;
                        // No escape node is given here, unlike the full encounter path.
                        if ((fleet != null) && !fleet.ApplyEncounterRetreat(encounter, null))
                        {
                            Diagnostics.LogWarning("Failed retreat during simple encounter, this should not be possible");
                            List<GameEntityGUID> shipGUIDsToScrap = new List<GameEntityGUID>(initialSetupShips.Count);
                            for (int m = 0; m < initialSetupShips.Count; m++)
                            {
                                HeroShip heroShip = initialSetupShips[m] as HeroShip;
                                if (heroShip != null)
                                {
                                    OrderInjureHero injureHeroOrder = new OrderInjureHero(group.Leader.Empire.Index, heroShip.Hero, true);
                                    group.Leader.Empire.PlayerControllers.Server.PostOrder(injureHeroOrder);
                                }
                                else
                                {
                                    shipGUIDsToScrap.Add(initialSetupShips[m].GUID);
                                }
                            }
                            // Unlike the full path, this scrap order is posted even when the list
                            // is empty, for example when every ship was a hero.
                            OrderScrapShips scrapShipsOrder = new OrderScrapShips(group.Leader.Empire.Index, shipGUIDsToScrap.ToArray(), false, true);
                            group.Leader.Empire.PlayerControllers.Server.PostOrder(scrapShipsOrder);
                        }
                    }
                }
            }

            // A nested encounter reports completion to its parent by posting a Finished state
            // order through the controller registered under the id "server".
            if (encounter.ParentEncounterGUID.IsValid)
            {
                IPlayerControllerRepositoryControl playerControllerRepository = (IPlayerControllerRepositoryControl)Services.GetService<IPlayerControllerRepositoryService>();
                PlayerController controllerById = playerControllerRepository.GetPlayerControllerById("server");
                AssertNotNull(controllerById);

                OrderSetEncounterState setEncounterStateOrder = new OrderSetEncounterState(encounter.ParentEncounterGUID, EncounterState.Finished);
                controllerById.PostOrder(setEncounterStateOrder);
            }
        }
        return true;
    }
}
