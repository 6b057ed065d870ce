/*
 * Drives scripted end-to-end runs of the game through ITestAutomationService. Each public
 * coroutine marked FunctionalTestMethod waits for the main menu, applies game settings and slot
 * factions, then opens a lobby and plays a session. Most scenarios funnel into RunAutotestSession,
 * which lets AI play slot 0 for a set number of turns, then optionally opens the in-game screens,
 * samples framerate and garbage collections, quicksaves, closes and reloads. RunBattleTest instead
 * spawns fleets and forces pairwise wars through CreateBattleAndLaunch and SpawnShips, and
 * RunGalaxyGenerationTest repeats LaunchGenerationScenario over size, shape and density
 * combinations. Every step is yielded, so the members must run as coroutines, and the order of the
 * yields is the order of the actions in the game.
 */
using Cyrotor;
using Cyrotor.Test;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Each member fetches the test service from Services on every call instead of keeping it in a
/// field; counter is the only static state.
/// </summary>
public static class TestAutomationCatalog
{
    /// <summary>
    /// Stopped at the end of RunPerformanceTest; no other member here touches it.
    /// </summary>
    private static Cyrotor.Debug.HighPerformanceCounter counter;

    /// <summary>
    /// Smallest smoke run: four random factions, one auto-played turn with the intro cutscene
    /// skipped, the performance check on and 3 seconds per turn.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunQuickTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        // Settings are applied only after the service is ready and MainMenuScreen is shown; every
        // scenario that changes settings keeps this order.
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");
        Jenkins.Log("Configuring game settings for Quick test", new object[0]);
        // SetDefaultGameSettings runs before the individual SetGameSetting calls, so values left
        // by an earlier scenario do not carry over, and the specific settings then override the
        // defaults.
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "4");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Random");
        // The slot count matches CompetitorCount, so all four competitors get FactionRandom.
        yield return ConfigureRandomFactions(4);
        // The lobby is opened with slot 0 here, and RunAutotestSession makes the same
        // OpenLobbyAndWatchSessionOpening call again before it starts the session.
        yield return testService.OpenLobbyAndWatchSessionOpening(0, false);
        yield return RunAutotestSession(1, true, true, 3f);
    }

    /// <summary>
    /// Twelve random empires in a Huge galaxy for 200 turns. The intro is kept, so the
    /// WaitForMainTurn path is taken, and performance is checked afterwards.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunComplexTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");
        Jenkins.Log("Configuring game settings for Complex test", new object[0]);
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "12");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Huge");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Random");
        yield return ConfigureRandomFactions(12);
        yield return RunAutotestSession(200, false, true, 3f);
    }

    /// <summary>
    /// Fast game speed and a 4x animation multiplier, but each auto turn gets 10 seconds and the
    /// performance check is skipped.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunSlowAITest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");
        Jenkins.Log("Configuring game settings for Slow AI test", new object[0]);
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/GameSpeed", "Fast");
        yield return testService.SetGameSetting("GameSettings/Game/AnimationSpeedMultiplier", "4");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "12");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Huge");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Random");
        yield return ConfigureRandomFactions(8);
        yield return RunAutotestSession(100, true, false, 10f);
    }

    /// <summary>
    /// Each of the nine RunFastTest methods differs only in the faction key it hands to
    /// RunFactionFastTest.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestSophons()
    {
        yield return RunFactionFastTest("FactionSophons");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestCravers()
    {
        yield return RunFactionFastTest("FactionCravers");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestTerrans()
    {
        yield return RunFactionFastTest("FactionTerrans");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestHoratio()
    {
        yield return RunFactionFastTest("FactionHoratio");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestVampirilis()
    {
        yield return RunFactionFastTest("FactionVampirilis");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestVenetians()
    {
        yield return RunFactionFastTest("FactionVenetians");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestTimeLords()
    {
        yield return RunFactionFastTest("FactionTimeLords");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestUnfallen()
    {
        yield return RunFactionFastTest("FactionUnfallen");
    }

    [FunctionalTestMethod("_default")]
    public static IEnumerator RunFastTestVaulters()
    {
        yield return RunFactionFastTest("FactionVaulters");
    }

    /// <summary>
    /// Packs 12 competitors into a Tiny ovoid galaxy with clustered spawns, high connectivity and
    /// many minor factions, then auto-plays 49 turns with the intro kept and performance checked.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunCrowdedTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");
        Jenkins.Log("Configuring game settings for Crowded test", new object[0]);
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "12");
        yield return testService.SetGameSetting("GameSettings/Game/GameSpeed", "Fast");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Tiny");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Ovoid");
        yield return testService.SetGameSetting("GameSettings/Galaxy/EmpireSpawnMethod", "Clustered");
        yield return testService.SetGameSetting("GameSettings/Galaxy/ConnectivityDensity", "High");
        yield return testService.SetGameSetting("GameSettings/Galaxy/MinorFactionsQuantity", "High");
        yield return ConfigureRandomFactions(12);
        yield return RunAutotestSession(49, false, true, 3f);
    }

    /// <summary>
    /// Sets up ten fixed factions, hands the empires to AI, then stages five forced battles between
    /// consecutive slot pairs, each in its own arena where one is left.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunBattleTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");
        Jenkins.Log("Configuring game settings for Battle test", new object[0]);
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "10");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Huge");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Ovoid");
        // Sets the option stored under the path that BattleSetupNotificationWindow exposes as
        // WatchSpaceBattleToggleRegistryPath to True before the session starts.
        yield return testService.SetGameOption((string)BattleSetupNotificationWindow.WatchSpaceBattleToggleRegistryPath, "True");

        // maxEmpire serves as the next slot index and, after the ten SetSlotFaction calls, as the
        // empire count, ending at 10.
        int maxEmpire = 0;
        yield return testService.SetSlotFaction(maxEmpire++, "FactionVaulters");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionTimeLords");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionTimeLords");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionUnfallen");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionVenetians");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionVampirilis");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionSophons");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionCravers");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionTerrans");
        yield return testService.SetSlotFaction(maxEmpire++, "FactionHoratio");
        yield return testService.OpenLobbyAndWatchSessionOpening(0, false);
        yield return testService.StartSession();
        yield return testService.WaitForMainTurnAndSkipCutscene();
        yield return testService.ActivateAllAIs(false);
        // Shared by all battles, so that CreateBattleAndLaunch can skip arenas already used.
        List<GameNode> usedBattleArenas = new List<GameNode>();

        // The static flag is turned on only around the battle loop and turned back off before the
        // session closes.
        GalaxyEncounter.DoNotWaitForPlayerInput = true;
        // With maxEmpire = 10, i takes the values 0, 2, 4, 6 and 8, giving the pairs (0,1), (2,3),
        // (4,5), (6,7) and (8,9). The modulo matters only for an odd count: with 9, i = 8 would
        // pair slot 8 with slot 0.
        for (int i = 0; i < maxEmpire; i += 2)
        {
            yield return CreateBattleAndLaunch(i % maxEmpire, (i + 1) % maxEmpire, usedBattleArenas);
        }
        GalaxyEncounter.DoNotWaitForPlayerInput = false;
        yield return testService.CloseSession();

    }

    /// <summary>
    /// Seventeen generation scenarios. First, competitor count and size grow together with random
    /// shape and density. Then each named shape is tried with 12 competitors at High density. Last
    /// come three density levels with random size and shape.
    /// </summary>
    [FunctionalTestMethod("_default")]
    public static IEnumerator RunGalaxyGenerationTest()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return LaunchGenerationScenario("2", "Tiny", "Random", "Random");
        yield return LaunchGenerationScenario("4", "Small", "Random", "Random");
        yield return LaunchGenerationScenario("6", "Normal", "Random", "Random");
        yield return LaunchGenerationScenario("8", "Large", "Random", "Random");
        yield return LaunchGenerationScenario("10", "Huge", "Random", "Random");
        yield return LaunchGenerationScenario("12", "Colossal", "Random", "Random");
        yield return LaunchGenerationScenario("12", "Gigantic", "Random", "Random");
        yield return LaunchGenerationScenario("12", "Random", "Ovoid", "High");
        yield return LaunchGenerationScenario("12", "Random", "Ring", "High");
        yield return LaunchGenerationScenario("12", "Random", "Disk4", "High");
        yield return LaunchGenerationScenario("12", "Random", "Spiral2", "High");
        yield return LaunchGenerationScenario("12", "Random", "Spiral4", "High");
        yield return LaunchGenerationScenario("12", "Random", "Spiral8", "High");
        yield return LaunchGenerationScenario("12", "Random", "TwinElliptical", "High");
        yield return LaunchGenerationScenario("2", "Random", "Random", "Low");
        yield return LaunchGenerationScenario("6", "Random", "Random", "Medium");
        yield return LaunchGenerationScenario("12", "Random", "Random", "High");
    }

    /// <summary>
    /// Sets slots 0 to slotsNumber-1 to FactionRandom, one yielded call per slot; a count of 0 or
    /// less sets nothing. Callers that want a fixed faction in a slot set it afterwards, as
    /// RunFactionFastTest does for slot 0.
    /// </summary>
    private static IEnumerator ConfigureRandomFactions(int slotsNumber)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        for (int index = 0; index < slotsNumber; index++)
        {
            yield return testService.SetSlotFaction(index, "FactionRandom");
        }
    }

    /// <summary>
    /// Shared play-and-verify sequence. numTurns and turnDuration go straight to LaunchAutoTurn,
    /// and skipIntro chooses between WaitForMainTurnAndSkipCutscene and WaitForMainTurn.
    /// checkPerformance gates only RunPerformanceTest; the screen checks, quicksave and reload run
    /// whenever the game has not ended.
    /// </summary>
    private static IEnumerator RunAutotestSession(int numTurns, bool skipIntro, bool checkPerformance, float turnDuration = 3f)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.OpenLobbyAndWatchSessionOpening(0, false);
        yield return testService.StartSession();
        // Read after StartSession, once Gui.Game holds the started game's empires.
        Jenkins.Log("Starting test session with faction " + Gui.Game.Empires[0].Faction, new object[0]);
        if (skipIntro)
        {
            yield return testService.WaitForMainTurnAndSkipCutscene();
        }
        else
        {
            yield return testService.WaitForMainTurn();
        }
        Jenkins.Log("Starting autotest for " + numTurns + " turns", new object[0]);
        // Activate AI on player 0
        yield return testService.ActivateAIOnSlot(0, true);
        // Launch auto-play
        yield return testService.LaunchAutoTurn(numTurns, turnDuration);
        // AI control of slot 0 is switched off once the auto turns finish. The 3-second wait and
        // HideAllModalWindows then clear any modal windows left open before the game state is
        // inspected.
        yield return testService.ActivateAIOnSlot(0, false);
        yield return Cyrotor.Coroutine.WaitForSeconds(3f);
        Gui.GuiService.HideAllModalWindows(false);
        yield return Cyrotor.Coroutine.WaitForSeconds(1f);
        // When the game has already ended, the screen checks, performance sampling and save/reload
        // are all skipped, and only the final CloseSession runs.
        bool gameEnded = testService.IsGameEnded();
        if (!gameEnded)
        {
            Jenkins.Log("Checking in game screens", new object[0]);
            yield return CheckInGameScreens();

            // Thresholds for RunPerformanceTest: 30 seconds of sampling, at least 20 FPS and at
            // most 2 generation-0 collections. They are logged even when checkPerformance is
            // false.
            float duration = 30f;
            float minimumFramerate = 20f;
            int maxGarbageCollections = 2;
            Jenkins.Log("Checking performance for {0} seconds, required framerate {1}FPS, max allowed garbage collections : {2}", new object[]{
                duration.ToString("F0"),
                minimumFramerate.ToString("F0"),
                maxGarbageCollections
            });
            if (checkPerformance)
            {
                yield return RunPerformanceTest(duration, minimumFramerate, maxGarbageCollections);
            }

            // Quicksave, close, then reload from the main menu, so the save is loaded back into a
            // running game. The final CloseSession below then closes that reloaded game, so a run
            // that has not ended closes two sessions.
            Jenkins.Log("Quicksaving", new object[0]);
            yield return testService.QuickSave();
            Jenkins.Log("Closing session", new object[0]);
            yield return testService.CloseSession();
            Jenkins.Log("Loading last save", new object[0]);
            yield return testService.WaitForWindow("MainMenuScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.LoadLastSave();
            yield return testService.WaitForMainTurn();
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
        }
        Jenkins.Log("Closing session", new object[0]);
        yield return testService.CloseSession();
    }

    /// <summary>
    /// A six-competitor Normal galaxy at Fast speed with 4x animation. All six slots are
    /// randomised, then slot 0 is overwritten with factionName, so the faction under test is the
    /// one RunAutotestSession hands to AI. It plays 49 turns with the intro kept and performance
    /// checked.
    /// </summary>
    private static IEnumerator RunFactionFastTest(string factionName)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitUntilReady();
        yield return testService.WaitForWindow("MainMenuScreen");
        Jenkins.Log("Configuring game settings for Faction({0}) test", new object[]
        {
            factionName
        });
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", "6");
        yield return testService.SetGameSetting("GameSettings/Game/GameSpeed", "Fast");
        yield return testService.SetGameSetting("GameSettings/Game/AnimationSpeedMultiplier", "4");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", "Normal");
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", "Random");
        // Order matters: ConfigureRandomFactions(6) would overwrite slot 0 if it ran after
        // SetSlotFaction.
        yield return ConfigureRandomFactions(6);
        yield return testService.SetSlotFaction(0, factionName);
        yield return RunAutotestSession(49, false, true, 3f);
    }

    /// <summary>
    /// Opens eight game screens one after another with a 1-second pause after each, then hides only
    /// DiplomacyScreen. It does this only when no modal is visible and the normal view is active;
    /// otherwise it just logs and returns.
    /// </summary>
    private static IEnumerator CheckInGameScreens()
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        IGuiGameWindowService guiGameWindowService = Gui.GuiGameWindowService;
        if (!guiGameWindowService.IsAnyModalVisible && guiGameWindowService.IsInNormalView)
        {
            yield return testService.OpenWindow("EmpireScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.OpenWindow("SenateScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.OpenWindow("EconomyScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.OpenWindow("TechnologyScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.OpenWindow("MilitaryScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.OpenWindow("NarrativeScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.OpenWindow("AcademyScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.OpenWindow("DiplomacyScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
            yield return testService.HideWindow("DiplomacyScreen");
            yield return Cyrotor.Coroutine.WaitForSeconds(1f);
        }
        else
        {
            Jenkins.Log("We can't check In Game Screens because we are not in normal view or a modal is already opened.", new object[0]);
        }
        yield break;
    }

    /// <summary>
    /// Stages one battle. It switches to the attacker, picks an arena both empires can see and
    /// spawns a fleet for each side there. It then quicksaves, declares war, orders the attacker's
    /// last fleet to attack and sets both contender groups to manual mode. Finally it watches the
    /// battle screen through camera and scan-view changes until the screen closes.
    /// </summary>
    private static IEnumerator CreateBattleAndLaunch(int attackerIndex, int defenderIndex, List<GameNode> battleArenas)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();

        // SwitchToEmpire runs before any order is posted through ActivePlayerController below.
        yield return testService.SwitchToEmpire(attackerIndex);

        Game game = Gui.Game;

        Empire attackerEmpire = game.Empires[attackerIndex];

        Empire defenderEmpire = game.Empires[defenderIndex];

        Jenkins.Log("Preparing battle between empire " + attackerIndex + "(" + (string)attackerEmpire.Faction.Name + ") and empire " + defenderIndex + "(" + (string)defenderEmpire.Faction.Name + ")", new object[0]);

        GameNode[] gameNodes = game.Galaxy.GameNodes;

        // The first pass counts nodes that are not invisible to either empire. That count is
        // compared with the used-arena list to decide whether the list is reset.
        int availableGamesNodesNumber = 0;

        for (int i = 0; i < gameNodes.Length; i++)
        {
            if (!gameNodes[i].Visibility.IsInvisible(attackerEmpire) && !gameNodes[i].Visibility.IsInvisible(defenderEmpire))
            {
                availableGamesNodesNumber++;
            }
        }
        // The used list is cleared only when it has more entries than there are shared visible
        // nodes. Example: 3 shared nodes and 4 used arenas clear the list, so the first shared
        // node can be picked again.
        if (availableGamesNodesNumber < battleArenas.Count)
        {
            battleArenas.Clear();
        }
        GameNode selectedArena = null;
        // The second pass takes the first node, in GameNodes order, that both empires can see and
        // that no earlier battle used.
        for (int i = 0; i < gameNodes.Length; i++)
        {
            if (!gameNodes[i].Visibility.IsInvisible(attackerEmpire) && !gameNodes[i].Visibility.IsInvisible(defenderEmpire) && !battleArenas.Contains(gameNodes[i]))
            {
                selectedArena = gameNodes[i];
                break;
            }
        }
        // Stops the test when no shared, unused node was found.
        Assert.IsNotNull(selectedArena);
        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(selectedArena.GalaxyPosition);
        if (selectedArena is StarSystemNode)
        {

            StarSystemNode arenaSystemNode = selectedArena as StarSystemNode;

            Jenkins.Log("Selected Arena: " + selectedArena.LocalizedName + "(" + arenaSystemNode.Type, new object[0]);
        }
        else
        {
            Jenkins.Log("Selected Arena: " + selectedArena.LocalizedName, new object[0]);
        }

        // Recorded before spawning, so the next call skips this arena.
        battleArenas.Add(selectedArena);
        Jenkins.Log("Selecting ship design to spawn", new object[0]);

        // Both fleets are spawned on the same node, and the attacker's spawn order is posted
        // first.
        yield return SpawnShips(attackerEmpire, selectedArena);
        yield return SpawnShips(defenderEmpire, selectedArena);

        yield return testService.QuickSave();

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();

        // The war declaration goes from attackerIndex to defenderIndex. The returned ticket is not
        // read, and one frame is yielded before continuing.
        Cyrotor.Unity.Game.Orders.Order orderDeclareWar = new OrderChangeDiplomaticRelationState(attackerIndex, defenderIndex, DiplomaticRelationState.Names.Major.War, false);
        Ticket ticket;
        playerControllerRepositoryService.ActivePlayerController.PostOrder(orderDeclareWar, out ticket, null);
        yield return null;

        Jenkins.Log("Starting war", new object[0]);

        DepartmentOfDefense department = attackerEmpire.GetAgency<DepartmentOfDefense>();

        Fleet attackFleet = null;

        // Takes the last fleet in the attacker's DepartmentOfDefense list as the attacking fleet;
        // with no fleets, attackFleet stays null.
        ReadOnlyCollection<Fleet> fleets = department.Fleets;
        if (fleets.Count > 0)
        {
            attackFleet = fleets[fleets.Count - 1];
        }

        // AttackFleetAction is looked up in the EntityActionDefinition database, and its context
        // is computed against attackFleet. failures collects reasons from GetAvailableContext but
        // is not read afterwards.
        EntityActionDefinition attackDefinition = Databases.GetDatabase<EntityActionDefinition>(false).GetValue("AttackFleetAction");
        List<FailureInfo> failures = new List<FailureInfo>();
        Order order = new OrderEntityAction(attackerIndex, attackDefinition, attackFleet, attackDefinition.GetAvailableContext(attackFleet, failures));
        playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
        // The half-second pause lets the attack order be processed before the encounter repository
        // is searched.
        yield return Cyrotor.Coroutine.WaitForSeconds(0.5f);
        Jenkins.Log("The battle has been triggered", new object[0]);

        IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();

        // Only the first encounter found in Setup state is handled, then the loop breaks. If none
        // is in Setup, nothing is posted and the code goes on to wait for BattleScreen.
        foreach (Encounter encounter in encounterRepository.Encounters)
        {
            if (encounter.State == EncounterState.Setup)
            {
                EncounterGroup encounterGroup = encounter.GetGroupByEmpireIndex(attackerEmpire.Index);

                // Each side's group is set to Manual mode for its own empire. The group's Setup is
                // submitted only when that empire is the group leader.
                var validateModeAttacker = new OrderSetEncounterContendersMode(encounter.GUID, encounterGroup.Index, attackerEmpire.Index, EncounterMode.Manual);

                Gui.GetActivePlayerController().PostOrder(validateModeAttacker);

                if (encounterGroup.Leader.Empire.Index == attackerEmpire.Index)
                {
                    var validateAttacker = new OrderSubmitEncounterGroupSetup(encounter.GUID, encounterGroup.Index, encounterGroup.Setup, false);

                    Gui.GetActivePlayerController().PostOrder(validateAttacker);
                }

                EncounterGroup encounterGroupDefender = encounter.GetGroupByEmpireIndex(defenderEmpire.Index);

                var validateModeDefender = new OrderSetEncounterContendersMode(encounter.GUID, encounterGroupDefender.Index, defenderEmpire.Index, EncounterMode.Manual);

                Gui.GetActivePlayerController().PostOrder(validateModeDefender);

                if (encounterGroupDefender.Leader.Empire.Index == defenderEmpire.Index)
                {
                    var validateDefender = new OrderSubmitEncounterGroupSetup(encounter.GUID, encounterGroupDefender.Index, encounterGroupDefender.Setup, false);

                    Gui.GetActivePlayerController().PostOrder(validateDefender);
                }
                break;
            }
        }

        Jenkins.Log("The battle has been validated", new object[0]);

        // Waits for BattleScreen to appear, then lets the battle run for 15 seconds before the
        // camera changes.
        yield return testService.WaitForWindow("BattleScreen");

        Jenkins.Log("Battle has started", new object[0]);

        yield return Cyrotor.Coroutine.WaitForSeconds(15f);

        BattleScreen battleScreen = Gui.GuiService.GetWindow<BattleScreen>(true);

        // Unity's SendMessage invokes OnSwitchCameraModeCb by name on the BattleScreen GameObject,
        // cycling through modes 1 and 2 and back to 0, two seconds apart.
        int selection = 1;
        battleScreen.gameObject.SendMessage("OnSwitchCameraModeCb", selection);

        yield return Cyrotor.Coroutine.WaitForSeconds(2f);

        selection = 2;
        battleScreen.gameObject.SendMessage("OnSwitchCameraModeCb", selection);

        yield return Cyrotor.Coroutine.WaitForSeconds(2f);

        selection = 0;
        battleScreen.gameObject.SendMessage("OnSwitchCameraModeCb", selection);

        yield return Cyrotor.Coroutine.WaitForSeconds(2f);

        // Scan view is toggled, held for 3 seconds, then toggled again to return to the previous
        // view.
        Gui.GuiGameWindowService.ToggleScanView();

        yield return Cyrotor.Coroutine.WaitForSeconds(3f);

        Gui.GuiGameWindowService.ToggleScanView();

        // The coroutine finishes only after BattleScreen hides.
        yield return testService.WaitForWindowHide("BattleScreen");
        Jenkins.Log("Battle has ended", new object[0]);

        yield return Cyrotor.Coroutine.WaitForSeconds(1f);
    }

    /// <summary>
    /// Builds a table of ship design names and counts from the faction name. It then posts one
    /// OrderCreateFleetFromShipDesignName for that empire at the arena's node position.
    /// </summary>
    private static IEnumerator SpawnShips(Empire empire, GameNode arena)
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Dictionary<StaticString, int> factionSpawnsConfiguration = new Dictionary<StaticString, int>();
        string faction = (string)empire.Faction.Name;
        // Drops the first seven characters, the length of "Faction", without checking what they
        // are: FactionSophons becomes Sophons, giving design names such as Sophons_SmallAttack. A
        // name shorter than seven characters makes Remove throw ArgumentOutOfRangeException.
        faction = faction.Remove(0, "Faction".Length);
        // Five designs at 1, 4, 2, 2 and 2 ships give 11 ships, and Vampirilis adds one Mothership
        // for 12. The keys are distinct, so Dictionary.Add does not throw here.
        factionSpawnsConfiguration.Add((StaticString)(faction + "_SmallAttack"), 1);
        factionSpawnsConfiguration.Add((StaticString)(faction + "_SmallSupport"), 4);
        factionSpawnsConfiguration.Add((StaticString)(faction + "_MediumAttack"), 2);
        factionSpawnsConfiguration.Add((StaticString)(faction + "_MediumDefense"), 2);
        factionSpawnsConfiguration.Add((StaticString)(faction + "_LargeCarrier_FBAutotest"), 2);
        if (faction == "Vampirilis")
        {
            factionSpawnsConfiguration.Add((StaticString)(faction + "_Mothership"), 1);
        }
        Jenkins.Log("Spawning ships", new object[0]);
        Order orderSpawnAttackFleet = new OrderCreateFleetFromShipDesignName(empire.Index, arena.NodePosition, factionSpawnsConfiguration);
        Ticket spawnShipTicket;
        playerControllerRepositoryService.ActivePlayerController.PostOrder(orderSpawnAttackFleet, out spawnShipTicket, null);
        // One frame is yielded after posting; the spawn ticket is not inspected.
        yield return null;
    }

    /// <summary>
    /// Runs one generation: settings from the four strings, lobby, start, a log of the effective
    /// values, all empires handed to AI, the first main turn, then close. Reaching the final log
    /// means every step completed.
    /// </summary>
    private static IEnumerator LaunchGenerationScenario(string competitors, string galaxySize, string galaxyShape, string galaxyDensity)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        yield return testService.WaitForWindow("MainMenuScreen");
        Jenkins.Log("Configuring game settings for galaxy generation: Competitors={0}, Galaxy Size={1}, GalaxyShape={2}, GalaxyDensity={3}", new object[]
        {
            competitors,
            galaxySize,
            galaxyShape,
            galaxyDensity
        });
        yield return testService.SetDefaultGameSettings();
        yield return testService.SetGameSetting("GameSettings/Game/TutorialMode", "None");
        yield return testService.SetGameSetting("GameSettings/Game/CompetitorCount", competitors);
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxySize", galaxySize);
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyShape", galaxyShape);
        yield return testService.SetGameSetting("GameSettings/Galaxy/GalaxyDensity", galaxyDensity);
        yield return testService.OpenLobbyAndWatchSessionOpening(0, false);
        yield return Cyrotor.Coroutine.WaitForSeconds(1f);
        // The session is taken from ISessionService before StartSession and cast to Session, and
        // its lobby data is read after the start.
        ISessionService sessionService = Services.GetService<ISessionService>();
        Gui.AssertNotNull(sessionService);
        Session session = sessionService.Session as Session;
        yield return testService.StartSession();
        // Reports the size, shape and density stored in the lobby, so they can be compared with
        // the requested strings such as Random. competitors is echoed as it was passed in.
        Jenkins.Log("Effective settings: Competitors={0}, Galaxy Size={1}, GalaxyShape={2}, GalaxyDensity={3}", new object[]
        {
            competitors,
            session.GetLobbyData(LobbyData.WorldSettings.GalaxySize),
            session.GetLobbyData(LobbyData.WorldSettings.GalaxyShape),
            session.GetLobbyData(LobbyData.WorldSettings.GalaxyDensity)
        });
        yield return testService.ActivateAllAIs(false);
        yield return testService.WaitForMainTurnAndSkipCutscene();
        yield return Cyrotor.Coroutine.WaitForSeconds(2f);
        yield return testService.CloseSession();
        Jenkins.Log("Generation successful", new object[0]);
        yield return null;
    }

    /// <summary>
    /// Samples wall-clock time, rendered frames and generation-0 GC count over samplingDuration
    /// seconds, yielding once per frame. It then fails if the average framerate is below
    /// minExpectedFramerate or the collection count exceeds maxGarbageCollections.
    /// </summary>
    private static IEnumerator RunPerformanceTest(float samplingDuration, float minExpectedFramerate, int maxGarbageCollections)
    {
        ITestAutomationService testService = Services.GetService<ITestAutomationService>();
        int numFrames = Time.frameCount;
        // GC.CollectionCount(0) counts generation-0 collections. A higher-generation collection
        // also collects generation 0, so every collection in the window is counted.
        int numGarbageCollections = GC.CollectionCount(0);
        DateTime beforeTurn = DateTime.Now;
        // time starts near zero and the loop exits only once it reaches samplingDuration, so the
        // measured span is at least the requested duration, overshooting by up to one frame.
        float time = (float)(DateTime.Now - beforeTurn).TotalSeconds;
        while (time < samplingDuration)
        {
            time = (float)(DateTime.Now - beforeTurn).TotalSeconds;
            yield return null;
        }
        counter.Stop();
        numFrames = Time.frameCount - numFrames;
        numGarbageCollections = GC.CollectionCount(0) - numGarbageCollections;
        // Average FPS is frames divided by measured seconds. Example: 540 frames in 30 s gives 18
        // FPS, below the 20 FPS used by RunAutotestSession, so the first check fails.
        float fps = numFrames / time;
        Jenkins.Log("Performance test complete in {0} seconds, framerate {1} FPS, garbage collections : {2}", new object[]
        {
            time.ToString("F0"),
            fps.ToString("F0"),
            numGarbageCollections
        });
        if (fps < minExpectedFramerate)
        {
            Assert.Fail("Framerate is too low: {0}FPS, while {1}FPS was expected", new object[]
            {
                fps.ToString("F0"),
                minExpectedFramerate.ToString("F0")
            });
        }
        // Strictly greater than: with the limit of 2, two collections pass and three fail.
        if (numGarbageCollections > maxGarbageCollections)
        {
            Assert.Fail("Too many garbage collections in {0} seconds: {1} garbage collections detected ", new object[]
            {
                time.ToString("F0"),
                numGarbageCollections
            });
        }
        yield break;
    }
}
