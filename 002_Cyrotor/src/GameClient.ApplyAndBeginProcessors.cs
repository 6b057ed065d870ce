/*
 * Applies server orders to game state as coroutine processors on the partial GameClient:
 * simplified encounter results, star system node definitions and quest starts. The encounter
 * processor totals the RelativeMilitaryPower of attacker and defender ships and calls ApplyDamage
 * for each side. ApplyDamage destroys ships, injures heroes or scales section and module health.
 * The processor then splits experience among survivors and compares each group's share of power
 * before and after the fight to pick an end-battle status descriptor. The quest processor
 * registers or reuses quests and starts them in journals in one pass, then raises events in a
 * second pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Event;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
    /// <summary>
    /// Ends without effect when the repository service is missing, the encounter GUID is invalid or
    /// the encounter is unknown. It never yields a value, so the whole result is applied in a
    /// single MoveNext.
    /// </summary>
    private IEnumerator ApplySimplifiedEncounterProcessor(OrderApplySimplifiedEncounter order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        if (encounterRepositoryService == null)
        {
            yield break;
        }

        if (!order.EncounterGUID.IsValid)
        {
            yield break;
        }

        Encounter encounter = null;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
        {
            yield break;
        }

        // First() throws if no group has that role. The leader empire of the first group of each
        // role is the one credited with destroying the opposing side's ships.
        EncounterGroup attackerGroup = encounter.GetGroupsByRole(EncounterGroupRole.Attacker).First<EncounterGroup>();
        EncounterGroup defenderGroup = encounter.GetGroupsByRole(EncounterGroupRole.Defender).First<EncounterGroup>();
        Empire attackerEmpire = attackerGroup.Leader.Empire;
        Empire defenderEmpire = defenderGroup.Leader.Empire;
        float totalInitialPower = 0f;
        float totalFinalPower = 0f;
        // Both arrays are indexed by position in encounter.Groups, so entries for groups with any
        // other role stay zero.
        float[] initialPowerRatios = new float[encounter.Groups.Length];
        float[] finalPowerRatios = new float[encounter.Groups.Length];
        float attackerExperience = 0f;
        float defenderExperience = 0f;
        List<Ship> attackerSurvivingShips = null;
        List<Ship> defenderSurvivingShips = null;
        List<Ship> attackerDamagedShips = null;
        List<Ship> defenderDamagedShips = null;
        List<Ship> attackerDestroyedShips = null;
        List<Ship> defenderDestroyedShips = null;
        // The first pass only totals power, so that the second pass can turn each group's sum into
        // a share. For example, an attacker with 30 and a defender with 10 give a total of 40 and
        // shares of 0.75 and 0.25.
        for (int i = 0; i < encounter.Groups.Length; i++)
        {
            EncounterGroup group = encounter.Groups[i];
            if (group.Role != EncounterGroupRole.Attacker && group.Role != EncounterGroupRole.Defender)
            {
                continue;
            }

            List<Ship> initialSetupShips = group.GetInitialSetupShips();
            for (int j = 0; j < initialSetupShips.Count; j++)
            {
                totalInitialPower += initialSetupShips[j].GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
            }
        }

        for (int k = 0; k < encounter.Groups.Length; k++)
        {
            EncounterGroup group = encounter.Groups[k];
            if (group.Role != EncounterGroupRole.Attacker && group.Role != EncounterGroupRole.Defender)
            {
                continue;
            }

            // With a zero total the shares stay zero, which later gives a delta of zero.
            if (totalInitialPower > 0f)
            {
                List<Ship> initialSetupShips = group.GetInitialSetupShips();
                for (int l = 0; l < initialSetupShips.Count; l++)
                {
                    initialPowerRatios[k] += initialSetupShips[l].GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
                }

                initialPowerRatios[k] /= totalInitialPower;
            }

            // AttackerDamagePerShip holds damage taken by attacker ships, so it fills the attacker
            // survivor, damaged and destroyed lists. Experience from attacker ships brought to
            // zero health goes to the defender side, and the defender empire is credited with
            // their destruction.
            if (group.Role == EncounterGroupRole.Attacker)
            {
                ApplyDamage(encounter, order.AttackerDamagePerShip, defenderEmpire, out defenderExperience, out attackerSurvivingShips, out attackerDamagedShips, out attackerDestroyedShips);
            }
            else
            {
                ApplyDamage(encounter, order.DefenderDamagePerShip, attackerEmpire, out attackerExperience, out defenderSurvivingShips, out defenderDamagedShips, out defenderDestroyedShips);
            }
        }

        // The pirates service is told which ships were damaged or destroyed before any experience
        // is given to survivors.
        IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
        global::Game.AssertNotNull(piratesManagementService);
        piratesManagementService.NotifySimplifiedEncounterApplied(encounter, attackerDamagedShips, attackerDestroyedShips, defenderDamagedShips, defenderDestroyedShips);
        // The third pass gives each side the experience earned from enemy losses, split over its
        // survivors. It then sums the survivors' power, read after damage and level-ups, into the
        // final totals.
        for (int m = 0; m < encounter.Groups.Length; m++)
        {
            EncounterGroup group = encounter.Groups[m];
            if (group.Role != EncounterGroupRole.Attacker && group.Role != EncounterGroupRole.Defender)
            {
                continue;
            }

            float experience;
            List<Ship> ships;
            if (group.Role == EncounterGroupRole.Attacker)
            {
                experience = attackerExperience;
                ships = attackerSurvivingShips;
            }
            else
            {
                experience = defenderExperience;
                ships = defenderSurvivingShips;
            }

            ApplyExperience(ships, experience);
            for (int n = 0; n < ships.Count; n++)
            {
                float relativeMilitaryPower = ships[n].GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
                finalPowerRatios[m] += relativeMilitaryPower;
                totalFinalPower += relativeMilitaryPower;
                // A retreating ship with no movement left gets its spent movement set one below
                // its maximum; for example, a maximum of 4 gives a spent value of 3.
                if (group.Leader.EncounterMode == EncounterMode.Retreat && ships[n].GetPropertyValue(SimulationProperties.Ship.Movement) <= float.Epsilon)
                {
                    ships[n].SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, ships[n].GetPropertyValue(SimulationProperties.Ship.MaximumMovement) - 1f);
                }
            }
        }

        // The fourth pass classifies each group by delta, which is its final share minus its
        // initial share.
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
        for (int groupIndex = 0; groupIndex < encounter.Groups.Length; groupIndex++)
        {
            EncounterGroup group = encounter.Groups[groupIndex];
            if (group.Role != EncounterGroupRole.Attacker && group.Role != EncounterGroupRole.Defender)
            {
                continue;
            }

            if (totalFinalPower > 0f)
            {
                finalPowerRatios[groupIndex] /= totalFinalPower;
            }

            float powerRatioDelta = finalPowerRatios[groupIndex] - initialPowerRatios[groupIndex];
            SimulationDescriptor simulationDescriptor = null;
            // Retreat is checked first and overrides every other outcome. A group left with a zero
            // final share gets Carnage only when its delta is about zero, meaning its initial
            // share was also zero. Otherwise it gets Decisive Defeat; for example, when every ship
            // dies, the total stays zero and a group that started with 0.75 has a delta of -0.75.
            if (group.Leader.EncounterMode == EncounterMode.Retreat)
            {
                database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusRetreatDescriptorName, out simulationDescriptor);
            }
            else if (finalPowerRatios[groupIndex] <= 0f)
            {
                if (Mathf.Approximately(powerRatioDelta, 0f))
                {
                    database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusCarnageDescriptorName, out simulationDescriptor);
                }
                else
                {
                    database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusDecisiveDefeatDescriptorName, out simulationDescriptor);
                }
            }
            else if (Mathf.Abs(powerRatioDelta) < 0.05)
            {
                database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusDrawDescriptorName, out simulationDescriptor);
            }
            else if (powerRatioDelta > 0f)
            {
                if (0.05 <= powerRatioDelta && powerRatioDelta < 0.2)
                {
                    database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMinorVictoryDescriptorName, out simulationDescriptor);
                }
                else
                {
                    database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMajorVictoryDescriptorName, out simulationDescriptor);
                }

                // Only the victory branch adds the EmpireBattleWon resource reward of 1 to the
                // group.
                group.AddReward(new EncounterEmpireReward_Resource(group.EncounterEntityGUID, "EmpireBattleWon", 1f));
            }
            else
            {
                if (-0.2 <= powerRatioDelta && powerRatioDelta < -0.05)
                {
                    database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMinorDefeatDescriptorName, out simulationDescriptor);
                }
                else
                {
                    database.TryGetValue(OrderApplySimplifiedEncounter.EndBattleStatusMajorDefeatDescriptorName, out simulationDescriptor);
                }
            }

            // A descriptor name missing from the database leaves this null, so nothing is added,
            // but the group is still refreshed.
            if (simulationDescriptor != null)
            {
                group.AddDescriptor(simulationDescriptor, false);
            }

            group.Refresh(false);
        }
    }

    /// <summary>
    /// Walks the whole damage dictionary and resolves each GUID to a ship. Unknown GUIDs are logged
    /// and skipped. The three out lists are always new, even when the dictionary is empty.
    /// </summary>
    private void ApplyDamage(Encounter encounter, Dictionary<GameEntityGUID, float> damagePerShip, Empire otherEmpire, out float experienceReward, out List<Ship> survivingShips, out List<Ship> damagedShips, out List<Ship> destroyedShips)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        DepartmentOfDefense departmentOfDefense = null;
        experienceReward = 0f;
        survivingShips = new List<Ship>();
        damagedShips = new List<Ship>();
        destroyedShips = new List<Ship>();
        // Counts the destroyed ships of each garrison so that the last destruction in a garrison
        // can be flagged.
        Dictionary<GameEntityGUID, int> destroyedShipCountPerGarrison = new Dictionary<GameEntityGUID, int>();
        List<HeroShip> injuredHeroShips = new List<HeroShip>();
        foreach (KeyValuePair<GameEntityGUID, float> item in damagePerShip)
        {
            Ship ship = null;
            if (!gameEntityRepositoryService.TryGetValue<Ship>(item.Key, out ship))
            {
                Diagnostics.LogError("Cannot find Ship #{0}", item.Key);
                continue;
            }

            // Fractional damage is rounded up, so 12.2 becomes 13, and a ship at 13 health then
            // counts as destroyed.
            float damage = Mathf.CeilToInt(item.Value);
            float health = ship.Health;
            // Every ship brought to zero health, hero ships included, adds its ExperienceReward to
            // the other side's total.
            if (damage >= health || Mathf.Approximately(damage, health))
            {
                HeroShip heroShip = ship as HeroShip;
                experienceReward += ship.GetPropertyValue(SimulationProperties.Ship.ExperienceReward);
                if (heroShip == null)
                {
                    destroyedShips.Add(ship);
                    if (!destroyedShipCountPerGarrison.ContainsKey(ship.Garrison.GUID))
                    {
                        destroyedShipCountPerGarrison.Add(ship.Garrison.GUID, 0);
                    }

                    destroyedShipCountPerGarrison[ship.Garrison.GUID]++;
                    continue;
                }

                // A hero ship is not destroyed but left at 1 health; for example, health 40
                // becomes damage 39. It is not added to the survivor list, so it gets no
                // experience and adds nothing to the final power.
                injuredHeroShips.Add(heroShip);
                damage = health - 1f;
                ApplyDamage(heroShip, damage, health);
            }
            else
            {
                ApplyDamage(ship, damage, health);
                survivingShips.Add(ship);
                // A ship with zero damage counts as surviving but not as damaged.
                if (damage > 0f)
                {
                    damagedShips.Add(ship);
                }
            }
        }

        // Heroes lose their role and are injured only after every entry has been processed.
        for (int index = 0; index < injuredHeroShips.Count; index++)
        {
            HeroShip heroShip = injuredHeroShips[index];
            heroShip.Hero.SetRole(null, false);
            heroShip.Hero.Injure();
        }

        // The counter is decremented before it is tested, so only the final destroyed ship of each
        // garrison sees zero. For example, three losses in one garrison count down 2, 1, 0, and
        // only the third passes false as the last argument. The DepartmentOfDefense comes from the
        // first destroyed ship's empire and is reused for all of them.
        for (int index = 0; index < destroyedShips.Count; index++)
        {
            Ship ship = destroyedShips[index];
            destroyedShipCountPerGarrison[ship.Garrison.GUID]--;
            if (departmentOfDefense == null)
            {
                departmentOfDefense = ship.Empire.GetAgency<DepartmentOfDefense>();
            }

            bool isLastShipOfGarrison = destroyedShipCountPerGarrison[ship.Garrison.GUID] == 0;
            departmentOfDefense.DestroyShip(ship, true, true, true, otherEmpire.Index, !isLastShipOfGarrison);
        }
    }

    /// <summary>
    /// Splits the experience evenly, so 90 over 3 ships gives 30 each, and updates each ship's
    /// level after raising its base value. It does nothing when the experience is zero or there are
    /// no ships.
    /// </summary>
    private void ApplyExperience(List<Ship> ships, float experience)
    {
        if (experience > 0f && ships.Count > 0)
        {
            experience /= ships.Count;
            for (int index = 0; index < ships.Count; index++)
            {
                Ship ship = ships[index];
                float shipExperience = ship.GetPropertyValue(SimulationProperties.Ship.Experience);
                ship.SetPropertyBaseValue(SimulationProperties.Ship.Experience, shipExperience + experience);
                ship.UpdateLevel();
            }
        }
    }

    /// <summary>
    /// Sets every section and module to the same fraction of its own maximum health, then refreshes
    /// the ship. For example, health 50, damage 20 and a maximum of 100 give a ratio of 0.3.
    /// Section health is written through the ShipModule.Health key, while the section maximum is
    /// read through ShipSection.MaximumHealth.
    /// </summary>
    private void ApplyDamage(Ship ship, float damage, float health)
    {
        float healthRatio = (health - damage) / ship.MaximumHealth;
        for (int i = 0; i < ship.Sections.Length; i++)
        {
            ShipSection shipSection = ship.Sections[i];
            float maximumHealth = shipSection.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth);
            shipSection.SetPropertyBaseValue(SimulationProperties.ShipModule.Health, healthRatio * maximumHealth);
            for (int j = 0; j < shipSection.Modules.Count; j++)
            {
                Module module = shipSection.Modules[j];
                module.SetPropertyBaseValue(SimulationProperties.ShipModule.Health, healthRatio * module.GetPropertyValue(SimulationProperties.ShipModule.MaximumHealth));
            }
        }

        ship.Refresh(false);
    }

    /// <summary>
    /// Each check logs an error and ends the coroutine before any node is touched. The node and
    /// GUID arrays must both exist and have equal lengths, the definition name must be non-empty,
    /// and the repository, the database and the named definition must all be found.
    /// </summary>
    private IEnumerator ApplyStarSystemDefinitionProcessor(OrderApplyStarSystemDefinition order)
    {
        global::Game.AssertNotNull(order);
        order.Log();
        if (order.NodeGUIDs == null || order.GUIDs == null || order.NodeGUIDs.Length != order.GUIDs.Length)
        {
            global::Game.LogError("Preprocessor failed because the GUIDs are not valid.");
            yield break;
        }

        if (StaticString.IsNullOrEmpty(order.DefinitionName))
        {
            global::Game.LogError("Preprocessor failed because the definition name is null or empty.");
            yield break;
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            global::Game.LogError("Preprocessor failed because the game entity repository could not be found.");
            yield break;
        }

        IDatabase<StarSystemNodeDefinition> database = Databases.GetDatabase<StarSystemNodeDefinition>();
        if (database == null)
        {
            global::Game.LogError("Preprocessor failed because the StarSystemNodeDefinition database could not be found.");
            yield break;
        }

        if (!database.TryGetValue(order.DefinitionName, out var definition))
        {
            global::Game.LogError("Preprocessor failed because the StarSystemNodeDefinition '{0}' could not be found.", order.DefinitionName);
            yield break;
        }

        // NodeGUIDs[i] is paired with GUIDs[i]. A missing node stops the loop, but nodes already
        // processed keep the definition that was applied to them.
        for (int i = 0; i < order.NodeGUIDs.Length; i++)
        {
            if (!gameEntityRepositoryService.TryGetValue<StarSystemNode>(order.NodeGUIDs[i], out var node))
            {
                global::Game.LogError("Preprocessor failed because the star system node #{0} could not be found.", order.NodeGUIDs[i]);
                yield break;
            }

            node.ApplyDefinition(definition, order.GUIDs[i]);
        }
    }

    /// <summary>
    /// EmpireIndexes and QuestGUIDs are read by the same index. An invalid GUID is logged and
    /// skipped, while a missing definition or quest repository skips that empire silently.
    /// </summary>
    private IEnumerator BeginQuestProcessor(OrderBeginQuest order)
    {
        order.Log();
        List<Pair<Empire, Quest>> beganQuests = new List<Pair<Empire, Quest>>();
        for (int index = 0; index < order.EmpireIndexes.Length; index++)
        {
            if (!order.QuestGUIDs[index].IsValid)
            {
                Diagnostics.LogError("The quest entity guid should be valid.");
            }
            else
            {
                IDatabase<QuestDefinition> database = Databases.GetDatabase<QuestDefinition>(true);
                if (!database.TryGetValue(order.QuestDefinition, out var questDefinition))
                {
                    continue;
                }

                if (!(Services.GetService<IQuestRepositoryService>() is IQuestRepositoryService questRepositoryService))
                {
                    continue;
                }

                // An already registered quest is reused; otherwise a new one is built with the
                // empire index and start turn and then registered.
                if (!questRepositoryService.TryGetValue(order.QuestGUIDs[index], out var quest))
                {
                    quest = new Quest(order.QuestGUIDs[index], questDefinition, order.GuiElementName, order.QuestInstanceID, order.ContextGUID)
                    {
                        EmpireIndex = order.EmpireIndexes[index],
                        TurnWhenStarted = order.Turn
                    };
                    questRepositoryService.Register(quest);
                }

                quest.State = QuestState.InProgress;
                quest.NotifyQuestUpdated();
                // An instruction runs only when its EmpireIndexes include this quest's empire.
                for (int instructionIndex = 0; instructionIndex < order.QuestInstructions.Length; instructionIndex++)
                {
                    QuestInstruction instruction = order.QuestInstructions[instructionIndex];
                    if (Array.Exists(instruction.EmpireIndexes, (int empireIndex) => empireIndex == quest.EmpireIndex))
                    {
                        instruction.Execute(quest);
                    }
                }

                // If starting the quest in the journal throws, the error is logged with the empire
                // index, message, call stack and definition. The quest stays registered and
                // InProgress but is left out of beganQuests, so no event is raised for it.
                try
                {
                    Empire empire = Game.Empires[order.EmpireIndexes[index]];
                    if (empire.GetAgency<DepartmentOfInternalAffairs>() is DepartmentOfInternalAffairs departmentOfInternalAffairs)
                    {
                        departmentOfInternalAffairs.QuestJournal.Start(quest);
                        beganQuests.Add(new Pair<Empire, Quest>(empire, quest));
                    }
                }
                catch (Exception ex)
                {
                    Diagnostics.LogError("Beginning quest {3} failed. (empire: #{0}). Exception: {1}, Callstack: {2}", order.EmpireIndexes[index], ex.Message, ex.StackTrace, order.QuestDefinition);
                }
            }
        }

        // Events are raised only after every empire has been processed. A quest with no current
        // step is logged but still notified. Narrative-event quests get a separate event type, and
        // nothing is sent without an event service or an active participant.
        for (int index = 0; index < beganQuests.Count; index++)
        {
            Empire empire = beganQuests[index].First;
            Quest quest = beganQuests[index].Second;
            if (quest.GetCurrentStep() == null)
            {
                global::Game.LogError("[Quests] quest {0} has just begun and has no current step !", quest.QuestDefinition);
            }

            if (Services.GetService<IEventService>() is IEventService eventService && quest.IsParticipantActive)
            {
                if (quest.QuestDefinition.Category == QuestDefinition.CategoryNarrativeEvent)
                {
                    eventService.Notify(new EventNarrativeEventBegun(empire, quest));
                }
                else
                {
                    eventService.Notify(new EventQuestBegun(empire, quest));
                }
            }
        }

        yield break;
    }
}
