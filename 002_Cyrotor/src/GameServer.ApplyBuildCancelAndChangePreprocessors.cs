/*
 * Validates incoming orders on the server before they are applied, with one method per order type
 * that returns true to accept the order or logs a warning or error and returns false to reject it.
 * Most checks fetch a service from Services, resolve the GUID or index named in the order and
 * confirm that the target exists and is in a usable state. Two methods also fill in order fields
 * for later processing: the star system method reserves entity GUIDs, and the pirate mark method
 * stores the cancellation cost. The methods share only the partial class's Services, Game and
 * logging members, not each other's results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

partial class GameServer 
{
    #region Order Preprocessors
    /// <summary>
    /// Accepts only when every node GUID resolves and the definition exists, then reserves GUIDs
    /// for the entities that applying the definition creates.
    /// </summary>
    private bool ApplyStarSystemDefinitionPreprocessor(OrderApplyStarSystemDefinition order)
    {
        #region Check args
        if (order.NodeGUIDs == null)
        {
            Game.LogWarning("Preprocessor failed because the GUID is not valid.");
            return false;
        }

        if (StaticString.IsNullOrEmpty(order.DefinitionName))
        {
            Game.LogWarning("Preprocessor failed because the definition name is null or empty.");
            return false;
        }

        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Game.LogWarning("Preprocessor failed because the game entity repository could not be found.");
            return false;
        }

        var starSystemNodeDefinitionDatabase = Databases.GetDatabase<StarSystemNodeDefinition>(false);
        if (starSystemNodeDefinitionDatabase == null)
        {
            Game.LogWarning("Preprocessor failed because the StarSystemNodeDefinition database could not be found.");
            return false;
        }

        StarSystemNodeDefinition starSystemNodeDefinition;
        if (starSystemNodeDefinitionDatabase.TryGetValue(order.DefinitionName, out starSystemNodeDefinition) == false)
        {
            Game.LogWarning("Preprocessor failed because the StarSystemNodeDefinition '{0}' could not be found.", order.DefinitionName);
            return false;
        }

        // A single unresolved node rejects the whole order, and because this happens before any
        // GUID is generated, no GUIDs are reserved for a rejected order.
        for (int i = 0; i < order.NodeGUIDs.Length; i++)
        {
            StarSystemNode starSystemNode;
            if (gameEntityRepositoryService.TryGetValue(order.NodeGUIDs[i], out starSystemNode) == false)
            {
                Game.LogWarning("Preprocessor failed because the star system node #{0} could not be found.", order.NodeGUIDs[i]);
                return false;
            }
        }
        #endregion

        #region Compute total number of entities
        // A jagged array that runs parallel to NodeGUIDs, so GUIDs[i] holds the block generated
        // for node i.
        order.GUIDs = new GameEntityGUID[order.NodeGUIDs.Length][];

        // Counts one entity per planet plus one per curiosity on that planet. For example, three
        // planets with 2, 0 and 1 curiosities give 3 + 3 = 6.
        var totalEntityCount = 0;
        var planetDefinitions = starSystemNodeDefinition.PlanetDefinitions;
        // With a null or empty planet list the count stays at zero.
        if (planetDefinitions != null && planetDefinitions.Length > 0)
        {
            for (int i = 0; i < planetDefinitions.Length; i++)
            {
                totalEntityCount++;

                var planetDefinition = planetDefinitions[i];

                // The planet can have curiosities, game entities must be created for them too.
                if (planetDefinition.CuriosityDefinitions != null)
                {
                    for (int j = 0; j < planetDefinition.CuriosityDefinitions.Length; j++)
                    {
                        totalEntityCount++;
                    }
                }
            }
        }
        #endregion

        #region Generate GUIDs
        // Every node uses the same definition, so each GenerateGUID call asks for the same count.
        // With two nodes and a count of 6, this makes two calls of GenerateGUID(6).
        for (int i = 0; i < order.GUIDs.Length; i++)
        {
            order.GUIDs[i] = gameEntityRepositoryService.GenerateGUID(totalEntityCount);
        }
        #endregion

        return true;
    }

    /// <summary>
    /// Checks empire indexes, the minigame and the team name, in that order, and changes nothing on
    /// the order.
    /// </summary>
    private bool BuildMinigameTeamPreprocessor(OrderBuildMinigameTeam order)
    {
        Game.AssertNotNull(order);

        if (order.Empires == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid Empire indexes", GetType(), order.GetType());
            return false;
        }

        // Each index must lie in [0, Game.EmpiresCount). An empty array passes this loop.
        for (int i = 0; i < order.Empires.Length; i++)
        {
            if (order.Empires[i] < 0 || order.Empires[i] >= Game.EmpiresCount)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex", GetType(), order.GetType());
                return false;
            }
        } // for

        // Checking validity first means an invalid GUID is never passed to the minigame lookup.
        if (!order.MinigameGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid MinigameGUID", GetType(), order.GetType());
            return false;
        }

        IMinigamesManagementService minigamesManagementService = Services.GetService<IMinigamesManagementService>();
        // If the service is missing, this is asserted rather than turned into a false return.
        Game.AssertNotNull(minigamesManagementService);

        Minigame minigame = minigamesManagementService.GetMinigameByGUID(order.MinigameGUID);
        if (minigame == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", GetType(), order.GetType(), order.MinigameGUID);
            return false;
        }

        MinigameTeam team = minigame.GetTeam(order.TeamName);
        if (team == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is an invalid team name", GetType(), order.GetType(), order.TeamName);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Accepts only when the order targets the mark that is active right now for ActionEmpireIndex
    /// and that mark has not been interrupted, then asks the mark whether the issuing empire may
    /// cancel it.
    /// </summary>
    private bool CancelAttackSystemPirateDiplomaticActionPreprocessor(OrderCancelAttackSystemPirateDiplomaticAction order)
    {
        IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManagementService);

        AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = piratesManagementService.GetActivePirateMark(order.ActionEmpireIndex);
        if (attackSystemPirateDiplomaticAction == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve Pirate mark for Empire#{2}.", GetType(), order.GetType(), order.ActionEmpireIndex);
            return false;
        }

        // Comparing ids rejects an order that was issued against an earlier mark for the same
        // empire after a different mark has become active.
        if (attackSystemPirateDiplomaticAction.Id != order.ActionId)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The action is no longer valid.", GetType(), order.GetType());
            return false;
        }

        if (attackSystemPirateDiplomaticAction.HasBeenInterrupted)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The action has already been interrupted.", GetType(), order.GetType());
            return false;
        }

        // EmpireIndex is the empire that issued the order. It is checked by assertion, not by a
        // false return, unlike the action fields above.
        Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < Game.Empires.Length, "Invalid EmpireIndex");
        Empire empire = Game.Empires[order.EmpireIndex];
        Game.AssertNotNull(empire);

        float cost;
        List<FailureInfo> failureInfos = new List<FailureInfo>();
        // CanEmpireCancelMark fills in both the cost and the failure reasons. Here the reasons are
        // only formatted into the log.
        if (attackSystemPirateDiplomaticAction.CanEmpireCancelMark(empire, out cost, failureInfos) == false)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot cancel the mark: {3}", GetType(), order.GetType(), empire, Gui.FormatFailureInfos(failureInfos));
            return false;
        }
        // The cost is written only after the check succeeds, so an accepted order carries the
        // value the server computed.
        order.Cost = cost;

        return true;
    }

    /// <summary>
    /// Only requires a valid mission GUID that resolves to some IGameEntity in the repository. The
    /// entity's type and owner are not inspected.
    /// </summary>
    private bool CancelFleetMissionPreprocessor(OrderCancelFleetMission order)
    {
        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The game entity repository cannot be found");
            return false;
        }

        if (order.MissionGUID.IsValid == false)
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The mission guid is invalid");
            return false;
        }

        IGameEntity fleetMission;
        if (gameEntityRepositoryService.TryGetValue(order.MissionGUID, out fleetMission) == false)
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The fleet mission game entity #{0} is not in the repository", order.MissionGUID);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires a valid alliance GUID, an alliance found in the repository and a non-empty
    /// localized name.
    /// </summary>
    private bool ChangeAllianceNamePreprocessor(OrderChangeAllianceName order)
    {
        Game.AssertNotNull(order);

        #region Check args
        IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();

        if (!order.AllianceGUID.IsValid)
        {
            Game.LogError("Order preprocessor failed because the GUID is not valid.");
            return false;
        }
        Alliance alliance = null;
        if (!allianceRepositoryService.TryGetAlliance(order.AllianceGUID, out alliance))
        {
            Game.LogError("Order preprocessor failed because the alliance #{0} is not in the repository.", order.AllianceGUID);
            return false;
        }

        // The name is checked last, after the lookups. A null or empty name is rejected, but
        // whitespace is not.
        if (string.IsNullOrEmpty(order.LocalizedName))
        {
            Game.LogError("Order preprocessor failed because the localized name is null or empty.");
            return false;
        }
        #endregion

        return true;
    }

    /// <summary>
    /// Accepts a change in the number of options on a contract only while it is being negotiated
    /// and only if no option that holds terms would be dropped.
    /// </summary>
    private bool ChangeDiplomaticContractOptionCountPreprocessor(OrderChangeDiplomaticContractOptionCount order)
    {
        Assert(order != null);

        #region Check arguments
        if (!order.ContractGUID.IsValid)
        {
            LogError("Preprocessor failed because the contract GUID is not valid.");
            return false;
        }

        IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
        Assert(diplomaticContractRepositoryService != null);

        DiplomaticContract diplomaticContract;
        if (!diplomaticContractRepositoryService.TryGetValue(order.ContractGUID, out diplomaticContract))
        {
            LogError("Preprocessor failed because the contract #{0} could not be retrieved from repository.", order.ContractGUID);
            return false;
        }

        // Once the contract has left Negotiation, its options can no longer be resized.
        if (diplomaticContract.State != DiplomaticContractState.Negotiation)
        {
            LogError("Preprocessor failed because the contract is no longer editable when not in Negotiation state.");
            return false;
        }

        // Zero or a negative count is rejected, so at least one option always remains.
        if (order.OptionCount <= 0)
        {
            LogError("Preprocessor failed because the new option could is set to 0. Minimal value is 1.");
            return false;
        }

        // A request that changes nothing is rejected, but only at warning level.
        if (order.OptionCount == diplomaticContract.Options.Count)
        {
            LogWarning("Preprocessor failed because the new option count is equal to the current option count.");
            return false;
        }

        // When shrinking, the options at indices OptionCount through Count - 1 would be removed.
        // For example, with 4 options and OptionCount 2, options 2 and 3 must both have zero
        // terms. Growing passes with no further checks.
        if (order.OptionCount < diplomaticContract.Options.Count)
        {
            for (int i = order.OptionCount; i < diplomaticContract.Options.Count; i++)
            {
                if (diplomaticContract.Options[i].Terms.Count > 0)
                {
                    LogError("Preprocessor failed because the option to remove is not empty.");
                    return false;
                }
            }
        }
        #endregion

        return true;
    }
    #endregion
}
