/*
 * Lets automated tests drive the running game. On startup the manager registers itself as the test
 * automation service and builds a test configuration, taken from a command-line argument and
 * replaced by a TestConfiguration.json file when that file exists. It then advances the selected
 * test once per frame until the test finishes and the application quits. The public coroutines are
 * steps a test yields on: each acts on the GUI, the registry, the session, the save system or the
 * AI service, then polls once per frame until the game reports the expected state. Update does
 * nothing until BindServices has set testConfiguration.
 */
using Cyrotor.Test;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using Cyrotor.Game;

public class TestAutomationManager : Cyrotor.Unity.Framework.Manager, ITestAutomationService
{
    /// <summary>
    /// Limit in seconds, compared against TotalSeconds in LaunchAutoTurn. One start time covers
    /// both the EndTurn retries and the wait for the main turn state, so 300 seconds bounds the
    /// whole turn computation.
    /// </summary>
    private const float MaxTurnDuration = 300;

    /// <summary>
    /// Waits for an IGuiService to be registered before reading Gui.GuiService.Loaded, then polls
    /// Loaded each frame with no time limit.
    /// </summary>
    public IEnumerator WaitUntilReady()
    {
        yield return WaitForService<Cyrotor.Unity.Gui.IGuiService>();
        
        while (!Gui.GuiService.Loaded)
            yield return null;
    }

    /// <summary>
    /// Polls the service container once per frame with no timeout, so a service that is never
    /// registered stalls the caller forever.
    /// </summary>
    public IEnumerator WaitForService<T>() where T : class, Cyrotor.Unity.Framework.IService
    {
        while (Services.GetService<T>() == null)
            yield return null;
    }

    /// <summary>
    /// The window is looked up once before the loop, and the wait has no time limit, unlike
    /// OpenWindow.
    /// </summary>
    public IEnumerator WaitForWindow(string windowName)
    {
        var window = Gui.GuiService.GetWindow(windowName) as GuiWindow;

        while (!window.IsReady)
            yield return null;
    }
        
    /// <summary>
    /// Polls Visible each frame with no time limit, on the window instance fetched once at the
    /// start.
    /// </summary>
    public IEnumerator WaitForWindowHide(string windowName)
    {
        var window = Gui.GuiService.GetWindow(windowName) as GuiWindow;

        while (window.Visible)
            yield return null;
    }

    /// <summary>
    /// Shows the window, then polls IsReady each frame for up to 10 wall-clock seconds. On timeout
    /// it logs each condition it can detect (a visible modal, a visible GroundBattleScreen, a
    /// hidden or disabled transform, running modifiers), saves a "CannotOpenScreen" screenshot and
    /// fails the assertion.
    /// </summary>
    public IEnumerator OpenWindow(string windowName)
    {
        var window = Gui.GuiService.GetWindow(windowName) as GuiWindow;
        Gui.GuiService.ShowWindow(window);
        
        var timeBefore = DateTime.Now;
        // Elapsed time is measured with DateTime.Now rather than frame counts, so the 10-second
        // limit does not depend on frame rate.
        var time = (float)(DateTime.Now - timeBefore).TotalSeconds;

        while (!window.IsReady)
        {
            time = (float)(DateTime.Now - timeBefore).TotalSeconds;
            if (time > 10.0f)
            {
                if (Gui.GuiGameWindowService.IsAnyModalVisible)
                {
                    Cyrotor.Jenkins.Log("{0} is preventing the opening of {1}", Gui.GuiGameWindowService.GetFirstVisibleModalWindow().name, windowName);
                }

                var otherWindow = Gui.GuiService.GetWindow<GroundBattleScreen>(true);
                if (otherWindow != null && otherWindow.Visible)
                {
                    Cyrotor.Jenkins.Log("{0} is preventing the opening of {1} ", typeof(GroundBattleScreen).Name, windowName);
                }

                if (window.AgeTransform.Visible == false)
                {
                    Cyrotor.Jenkins.Log("{0} is not visible", windowName);
                }

                if (window.AgeTransform.Enable == false) {
                    Cyrotor.Jenkins.Log("{0} is not enabled", windowName);
                }

                if (window.AgeTransform.ModifiersRunning != false)
                {
                    Cyrotor.Jenkins.Log("{0} has modifiers running", windowName);
                }

                // The screenshot is taken before Assert.Fail so the image records the screen while
                // the window is still not ready.
                yield return CaptureScreenshot("CannotOpenScreen");
                Cyrotor.Test.Assert.Fail("Could not open window {0} after 10 seconds", windowName);
                // Stops polling once the failure has been reported.
                break;
            }
            
            yield return null;
        }
    }

    public IEnumerator HideWindow(string windowName)
    {
        Gui.GuiService.HideWindow(windowName);
        yield return WaitForWindowHide(windowName);
    }
    
    /// <summary>
    /// Hands off to the main menu and yields a single frame; it does not wait for the session to
    /// open.
    /// </summary>
    public IEnumerator OpenLobbyAndWatchSessionOpening(SessionMode sessionMode, bool autoStart)
    {
        MainMenuScreen mainMenu = Gui.GuiService.GetWindow<MainMenuScreen>(true);
        mainMenu.OpenLobbyAndWatchSessionOpening(sessionMode, autoStart);
        yield return null;
    }

    /// <summary>
    /// Logs a warning and fails the assertion when no save is found. LoadGame is called only if a
    /// serialization service is registered, and the coroutine returns after one frame without
    /// waiting for the load.
    /// </summary>
    public IEnumerator LoadLastSave()
    {
        GameSaveDescriptor lastSave = MainMenuScreen.GetLastSave();
        if (lastSave == null)
        {
            Gui.LogWarning("No save found");
            Cyrotor.Test.Assert.Fail("Trying to load the last save");
        }

        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
        if (gameSerializationService != null)
        {
            gameSerializationService.LoadGame(lastSave);
        }

        yield return null;
    }

    /// <summary>
    /// Writes the default name of every registry-saved setting back into the registry. Settings
    /// without a default, and the one named "TutorialMode", are skipped, so their stored values
    /// stay as they are.
    /// </summary>
    public IEnumerator SetDefaultGameSettings()
    {
        IDatabase<GameSettingDefinition> settingDefinitionsDatabase = Databases.GetDatabase<GameSettingDefinition>();
        foreach (GameSettingDefinition item in settingDefinitionsDatabase)
        {
            if (item.SaveInRegistry && !string.IsNullOrEmpty(item.DefaultName) && item.Name != "TutorialMode")
            {
                Cyrotor.Unity.Framework.Application.Registry.SetValue(item.RegistryPath, item.DefaultName);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Writes the raw string at the given registry path; the game sees the value only where it
    /// reads the registry later.
    /// </summary>
    public IEnumerator SetGameSetting(string settingRegistryPath, string settingValue)
    {
        Cyrotor.Unity.Framework.Application.Registry.SetValue(settingRegistryPath, settingValue);

        yield return null;
    }

    public IEnumerator SetGameOption(string optionRegistryPath, string optionValue)
    {
        Cyrotor.Unity.Framework.Application.Registry.SetValue (optionRegistryPath, optionValue);

        yield return null;
    }

	/// <summary>
	/// The key is the competitor-slot prefix, then the slot number, then "/Faction"; for slot 2
	/// this is the prefix followed by "2/Faction".
	/// </summary>
	public IEnumerator SetSlotFaction(int slotNumber, string factionName)
	{
		Cyrotor.Unity.Framework.Application.Registry.SetValue (GameSettingManager.CompetitorSlotRegistryPathPrefix + slotNumber + "/Faction", factionName);

		yield return null;
	}

    /// <summary>
    /// Flips LocalPlayerReady instead of setting it to true, so a player who is already ready
    /// becomes unready. It then waits, with no time limit, until the game window service reports
    /// GameReady.
    /// </summary>
    public IEnumerator StartSession()
    {
        NewGameScreen newGameScreen = Gui.GuiService.GetWindow<NewGameScreen>(true);
        newGameScreen.Session.LocalPlayerReady = !newGameScreen.Session.LocalPlayerReady;

        while (Gui.GuiGameWindowService.GameReady == false)
            yield return null;
    }
    
    /// <summary>
    /// Shows the black curtain first, then disconnects the game client with the ClientLeft reason.
    /// It yields one frame and does not wait for the disconnection to finish.
    /// </summary>
    public IEnumerator CloseSession()
    {
        Gui.GuiService.ShowWindow<BlackCurtainWindow>();

        var sessionService = Services.GetService<ISessionService>();
        GameClient gameClient = (sessionService.Session as Session).GameClient as GameClient;
        gameClient.Disconnect(GameDisconnectionReason.ClientLeft, 0);

        yield return null;
    }

    /// <summary>
    /// The flag is checked before the first yield, so the coroutine returns at once if IsSaving is
    /// false when first read.
    /// </summary>
    public IEnumerator QuickSave()
    {
        Gui.GuiService.DoQuickSave();

        while(Gui.GuiGameWindowService.IsSaving)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Polls IsInLoadingWindow the same way; it returns immediately if the flag is already false
    /// when first checked.
    /// </summary>
    public IEnumerator QuickLoad()
    {
        Gui.GuiService.DoQuickLoad();

        while (Gui.GuiGameWindowService.IsInLoadingWindow)
        {
            yield return null;
        }
    }
    
    /// <summary>
    /// Throws ArgumentNullException for a null or empty name. The file is written to the
    /// application temp directory as Screenshot-name-DDMMhhmmss.png, each field padded to two
    /// digits, so day 5 becomes 05.
    /// </summary>
    public IEnumerator CaptureScreenshot(string name)
    {
        if (String.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException("name");
        }

        DateTime now = DateTime.Now;
        string fileName = string.Format("Screenshot-{0}-{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}.png", name, now.Day, now.Month, now.Hour, now.Minute, now.Second);
        string filePath = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, fileName);

        // Waits for the end of the frame so that the captured image is the fully rendered frame.
        yield return new WaitForEndOfFrame();
        UnityEngine.Application.CaptureScreenshot(filePath);
    }

    /// <summary>
    /// Polls until the client state is the main turn state, and hides the cutscene window whenever
    /// it is visible. The window is fetched once before the loop.
    /// </summary>
    public IEnumerator WaitForMainTurnAndSkipCutscene()
    {
        var endturnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
        var cutsceneWindow = Gui.GuiService.GetWindow<CutsceneModalWindow>(true);

        while (!(endturnControl.LastGameClientState is GameClientState_Turn_Main))
        {
            if (cutsceneWindow.Visible)
            {
                Gui.GuiService.HideWindow(cutsceneWindow);
            }
            yield return null;
        }
    }
    
    /// <summary>
    /// Same wait as WaitForMainTurnAndSkipCutscene, without hiding any windows; it has no time
    /// limit.
    /// </summary>
    public IEnumerator WaitForMainTurn()
    {
        var endturnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;

        while (!(endturnControl.LastGameClientState is GameClientState_Turn_Main))
        {
            yield return null;
        }
    }
    
    /// <summary>
    /// Posts one ChangePlayerStateMessage to the AI for each non-eliminated major empire. The
    /// message takes the negated state, so activating AI sends false. It then polls until every
    /// message reports Done and calls Done() on each one. The do-while yields before its first
    /// check, so even with no empires the coroutine lasts one frame.
    /// </summary>
    public IEnumerator ActivateAllAIs(bool state)
    {
        Cyrotor.Jenkins.Log(state ? "Activate AI on all empires." : "Deactivate AI on all empires");

        var messagesToWait = new List<Cyrotor.AI.Common.IO.Message>();
        var aiService = Services.GetService<IAIService>();
        var gameService = Services.GetService<IGameService>();
        var game = gameService.Game as Game;

        foreach (var empire in game.EnumerableNonEliminatedMajorEmpires)
        {
            // The empire's Index identifies the player the message applies to.
            var message = new Cyrotor.AI.Common.IO.Messages.ChangePlayerStateMessage(empire.Index, !state);
            aiService.TestOnly_PostToAI(message);
            messagesToWait.Add(message);
        }

        bool allMessageDone;
        do
        {
            yield return null;
            allMessageDone = true;
            for (int i = 0; i < messagesToWait.Count; ++i)
            {
                // The &= accumulates the check over the whole list, so one pending message keeps
                // the loop going.
                allMessageDone &= messagesToWait[i].State == Cyrotor.AI.Common.IO.MessageState.Done;
            }
        } while(!allMessageDone);

        for (int i = 0; i < messagesToWait.Count; ++i)
        {
            messagesToWait[i].Done();
        }
    }

    /// <summary>
    /// Single-empire version of ActivateAllAIs. The slot number is passed as the empire index, and
    /// the wait has no time limit.
    /// </summary>
    public IEnumerator ActivateAIOnSlot(int slotNumber, bool state)
    {
        Cyrotor.Jenkins.Log(state ? "Activate AI on empire {0}." : "Deactivate AI on empire {0}", slotNumber);

        var aiService = Services.GetService<IAIService>();
        var message = new Cyrotor.AI.Common.IO.Messages.ChangePlayerStateMessage(slotNumber, !state);
        aiService.TestOnly_PostToAI(message);

        while (message.State != Cyrotor.AI.Common.IO.MessageState.Done)
        {
            yield return null;
        }

        message.Done();
    }

    /// <summary>
    /// Looks up the empire whose Index matches. It switches only when that empire is a MajorEmpire
    /// with a client controller: the current player's empire becomes Headless, the new one becomes
    /// Graphical, and its client controller becomes the active one. Otherwise nothing changes, and
    /// in both cases it yields one frame.
    /// </summary>
    public IEnumerator SwitchToEmpire(int empireIndex)
    {
        var gameService = Services.GetService<IGameService>();
        Gui.Assert(gameService != null);

        var game = gameService.Game as Game;
        if (game != null && game.Empires != null)
        {
            MajorEmpire newEmpire = Array.Find(game.Empires, match => match.Index == empireIndex) as MajorEmpire;
            if (newEmpire != null && newEmpire.PlayerControllers.Client != null) 
            {
                MajorEmpire oldEmpire = Gui.PlayerEmpire as MajorEmpire;
                oldEmpire.Player.Type = PlayerType.Headless;
                newEmpire.Player.Type = PlayerType.Graphical;

                var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                Gui.Assert(playerControllerRepositoryService != null);
                playerControllerRepositoryService.SetActivePlayerController(newEmpire.PlayerControllers.Client);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Each turn waits turnDuration, calls EndTurn every frame until it returns true, then waits
    /// for the main turn state. After the turn it logs the duration, closes blocking windows,
    /// decrements the count and stops early if the game has ended.
    /// </summary>
    public IEnumerator LaunchAutoTurn(int turnsNumber, float turnDuration)
    {
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        var endturnControl = endTurnService as IEndTurnControl;
        int remainingTurns = turnsNumber;

        var abort = false;
        while (remainingTurns > 0 && !abort)
        {
            Cyrotor.Jenkins.Log("Current turn: {0}    {1} turn(s) remaining", endTurnService.Turn, remainingTurns);
			yield return Cyrotor.Coroutine.WaitForSeconds(turnDuration);

            var timeBefore = DateTime.Now;
            var timeAfter = DateTime.Now;

            var duration = timeAfter - timeBefore;
            // EndTurn is retried until it accepts the request. While under the limit, each retry
            // waits two frames: one yield at the top and one in the else branch.
            while (!endturnControl.EndTurn())
            {
                yield return null;

                timeAfter = DateTime.Now;
                duration = timeAfter - timeBefore;

                if (duration.TotalSeconds > MaxTurnDuration)
                {
                    yield return CaptureScreenshot("InfiniteTurn");
                    // Includes the server state from GetGameServerState so the failure message
                    // shows where the turn stalled.
                    Cyrotor.Test.Assert.Fail("The turn duration has lasted more than {0} seconds, detected during the repeated call to IEndTurnControl.EndTurn() (Server state: {1})", MaxTurnDuration, GetGameServerState());
                }
                else
                {
                    yield return null;
                }
            }

            // One extra frame passes before checking the client state, after EndTurn has been
            // accepted.
            yield return null;
            while (!(endturnControl.LastGameClientState is GameClientState_Turn_Main))
            {
                timeAfter = DateTime.Now;
                duration = timeAfter - timeBefore;

                if (duration.TotalSeconds > MaxTurnDuration)
                {
                    yield return CaptureScreenshot("InfiniteTurn");
                    Cyrotor.Test.Assert.Fail("The turn duration has lasted more than {0} seconds, detected during the check to reach GameClientState_Turn_Main (Server state: {1})", MaxTurnDuration, GetGameServerState());
                }
                else
                {
                    yield return null;
                }
            }

            // The duration is floored into three figures; for example 125.4 seconds logs as 2
            // mins, 5 seconds, total 125 seconds.
            Cyrotor.Jenkins.Log("Turn computation has lasted {0} mins and {1} seconds, total {2} seconds", Mathf.FloorToInt((float)duration.TotalMinutes), Mathf.FloorToInt(duration.Seconds), Mathf.FloorToInt((float)duration.TotalSeconds));
			CloseWindowsAsNeeded();

            --remainingTurns;
            // Once the game has ended, the loop stops even if turns remain, and any elimination or
            // victory window left open is hidden.
            abort = IsGameEnded();
            if (abort)
            {
                var window = Gui.GuiService.GetWindow<EmpireEliminatedNotificationWindow>(true);
                if (window.Visible)
                {
                    Gui.GuiService.HideWindow(window);
                }

                var victoryWindow = Gui.GuiService.GetWindow<VictoryAchievedModalWindow>(true);
                if (victoryWindow.Visible)
                {
                    Gui.GuiService.HideWindow(victoryWindow);
                }
            }
        }
    }

    public IEnumerator ApplicationQuit()
    {
        Cyrotor.Unity.Framework.Application.Quit();
        yield return null;
    }

    /// <summary>
    /// Returns true if the player's empire has been eliminated. Otherwise it returns true for the
    /// first major empire that has achieved any victory. The logged number is the position in the
    /// Empires array, not the empire's Index.
    /// </summary>
    public bool IsGameEnded()
    {
        var result = false;
        var mainEmpire = Gui.PlayerEmpire;
        
        if (mainEmpire.HasBeenEliminated)
        {
            Cyrotor.Jenkins.Log("Tha main empire has been defeated ");
            result = true;
        }
        else
        {
            var empires = Gui.Game.Empires;
            for (var i = 0; i < empires.Length; i++)
            {
                if (empires[i] is MajorEmpire)
                {
                    var empire = empires[i] as MajorEmpire;
                    
                    if (empire.HasAchievedAnyVictory())
                    {
                        result = true;
                        Cyrotor.Jenkins.Log("Empire {0} has achieved victory", i.ToString());
                        break;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Casts through the session service, session and game server to read the server's current
    /// state; the result is used only in LaunchAutoTurn failure messages.
    /// </summary>
    private GameServerState GetGameServerState()
    {
        var sessionService = Services.GetService<ISessionService>();
        var session = sessionService.Session as Session;
        var gameServer = session.GameServer as GameServer;

        return gameServer.CurrentState as GameServerState;
    }

    /// <summary>
    /// Hides each of the three cutscene and battle windows when it exists and is visible, so that
    /// the next turn is not blocked by them.
    /// </summary>
    private void CloseWindowsAsNeeded()
    {
        var cutsceneWindow = Gui.GuiService.GetWindow<CutsceneModalWindow>(true);
        if (cutsceneWindow != null && cutsceneWindow.Visible)
        {
            Gui.GuiService.HideWindow(cutsceneWindow);
        }

        var colonizationCutsceneModalWindow = Gui.GuiService.GetWindow<ColonizationCutsceneModalWindow>(true);
        if (colonizationCutsceneModalWindow != null && colonizationCutsceneModalWindow.Visible)
        {
            Gui.GuiService.HideWindow(colonizationCutsceneModalWindow);
        }

		var groundBattleScreen = Gui.GuiService.GetWindow<GroundBattleScreen>(true);
		if (groundBattleScreen != null && groundBattleScreen.Visible)
		{
			Gui.GuiService.HideWindow(groundBattleScreen);
		}
    }
    #region TestConfiguration

	/// <summary>
	/// False when the game is not in test mode.
	/// </summary>
	public bool DisableAIHttpServer
	{
		get
		{
			if (testConfiguration == null)
				return false;

			return testConfiguration.DisableAIHttpServer;
		}
	}

    /// <summary>
    /// Configuration read from TestConfiguration.json with Json.NET or built from the command line.
    /// The private setters are marked JsonProperty so Json.NET can fill them. TestResult is
    /// excluded from JSON and set in BindServices.
    /// </summary>
    public class TestConfiguration
    {
        public TestConfiguration()
        {
            this.LogFormat = Cyrotor.Diagnostics.LogFormat.Text;
			this.DisableAIHttpServer = false;
        }

        /// <summary>
        /// Sets only the method name, so LogFormat keeps its enum default and is not set to Text as
        /// the parameterless constructor does.
        /// </summary>
        public TestConfiguration(string methodNameToExecute)
        {
            this.MethodNameToExecute = methodNameToExecute;
        }
                
		[Newtonsoft.Json.JsonProperty]
		public bool DisableAIHttpServer { get; private set; }

        [Newtonsoft.Json.JsonProperty]
        public string MethodNameToExecute { get; private set; }

        [Newtonsoft.Json.JsonProperty]
        public Cyrotor.Diagnostics.LogFormat LogFormat { get; private set; }

        [Newtonsoft.Json.JsonIgnore]
        public TestResult TestResult { get; set; }
    }
    #endregion

    /// <summary>
    /// Full path of TestConfiguration.json, resolved in BindServices.
    /// </summary>
    private string testFilePath;
    /// <summary>
    /// Null when not in test mode, and set back to null once the test finishes so that Update stops
    /// acting.
    /// </summary>
    private TestConfiguration testConfiguration;
	/// <summary>
	/// Registers this manager after the base bindings. A test name on the command line creates a
	/// configuration, which a TestConfiguration.json file, if present, replaces entirely. If the
	/// file cannot be read or deserialized, it logs, sets the TestResult variable to Failed and
	/// quits. With a configuration, it applies the log format and takes the first test in this
	/// assembly matching the method name. If one is found, the test starts and writes to
	/// TestResult.json; if not, it reports failure and quits.
	/// </summary>
	public override IEnumerator BindServices()
    {
		yield return base.BindServices();

        Services.AddService<ITestAutomationService>(this);
        
        var testMethodNameToExecute = EndlessSpace2Application.CommandLineArguments.ExecuteTest;
        if (!String.IsNullOrEmpty(testMethodNameToExecute))
        {
            Cyrotor.Jenkins.Log("The game has been launch in test mode with test: {0}", testMethodNameToExecute);
            testConfiguration = new TestConfiguration(testMethodNameToExecute);
        }

        testFilePath = Cyrotor.Unity.Framework.Path.GetFullPath("TestConfiguration.json");
        if (System.IO.File.Exists(testFilePath))
        {
            Cyrotor.Jenkins.Log("A test configuration file has been found, switch game to test mode.");
            try
            {
                using (StreamReader file = System.IO.File.OpenText(testFilePath))
                {
                    String jsonText = file.ReadToEnd();
                    testConfiguration = Newtonsoft.Json.JsonConvert.DeserializeObject<TestConfiguration>(jsonText);
                }
            }
            catch (Exception ex)
            {
                Cyrotor.Jenkins.Log("Can't deserialize test configuration. Quit the application.");
                Cyrotor.Jenkins.SetVariable("TestResult", TestResult.TestState.Failed.ToString());
                Cyrotor.Diagnostics.LogException(ex);
                Cyrotor.Unity.Framework.Application.Quit();
            }
        }

        if (testConfiguration != null)
        {
            Cyrotor.Unity.Framework.Application.Preferences.DiagnosticsLogFormat = testConfiguration.LogFormat;
            testConfiguration.TestResult = TestResult.GetTestsFromAssembly(typeof(TestAutomationManager).Assembly.GetName().Name, testConfiguration.MethodNameToExecute).FirstOrDefault();
            if (testConfiguration.TestResult != null)
            {
                Cyrotor.Jenkins.Log("Start test: {0}", testConfiguration.MethodNameToExecute);
                testConfiguration.TestResult.Start(Cyrotor.Unity.Framework.Path.GetFullPath("TestResult.json"));
            }
            else
            {
                Cyrotor.Jenkins.Log("Can't retrieve test method: {0}. Quit the application.", testConfiguration.MethodNameToExecute);
                Cyrotor.Jenkins.SetVariable("TestResult", TestResult.TestState.Failed.ToString());

                Cyrotor.Unity.Framework.Application.Quit();
            }
        }
    }

    /// <summary>
    /// While the test is unfinished, advances it by one Run call per frame. Finished is checked
    /// again after Run, so the application quits in the same frame the test ends, and clearing the
    /// configuration keeps later calls from running it again.
    /// </summary>
    private void Update()
    {
        if (testConfiguration == null)
        {
            return;
        }

        if (!testConfiguration.TestResult.IsFinished)
        {
            testConfiguration.TestResult.Run();
        }
        
        if (testConfiguration.TestResult.IsFinished)
        {
            testConfiguration = null;
            Cyrotor.Jenkins.Log("Test ended. Quit application.");
            Cyrotor.Unity.Framework.Application.Quit();
        }
    }
}
