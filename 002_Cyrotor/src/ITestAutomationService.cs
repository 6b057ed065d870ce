/*
 * Declares test automation steps. Every step except IsGameEnded and the DisableAIHttpServer
 * property returns an IEnumerator to be iterated as a coroutine. The steps cover waiting for
 * readiness, services and windows; driving sessions, settings and saves; screenshots; AI control
 * and automatic turns; and quitting.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
public interface ITestAutomationService : IService
{
    bool DisableAIHttpServer
    {
        get;
    }

    IEnumerator WaitUntilReady();

    /// <summary>
    /// The type argument must be a class that implements IService.
    /// </summary>
    IEnumerator WaitForService<T>() where T : class, IService;

    IEnumerator WaitForWindow(string screenName);

    IEnumerator WaitForWindowHide(string screenName);

    IEnumerator OpenWindow(string screenName);

    IEnumerator HideWindow(string screenName);

    IEnumerator LoadLastSave();

    IEnumerator OpenLobbyAndWatchSessionOpening(SessionMode sessionMode, bool autoStart);

    IEnumerator SetDefaultGameSettings();

    /// <summary>
    /// Settings and options are both addressed by a registry path and a string value.
    /// </summary>
    IEnumerator SetGameSetting(string settingRegistryPath, string settingValue);

    IEnumerator SetGameOption(string optionRegistryPath, string optionValue);

    IEnumerator SetSlotFaction(int slotNumber, string factionName);

    IEnumerator StartSession();

    IEnumerator CloseSession();

    IEnumerator QuickSave();

    IEnumerator QuickLoad();

    IEnumerator CaptureScreenshot(string filePath);

    IEnumerator WaitForMainTurnAndSkipCutscene();

    IEnumerator WaitForMainTurn();

    IEnumerator ActivateAllAIs(bool state);

    IEnumerator ActivateAIOnSlot(int slotNumber, bool state);

    IEnumerator SwitchToEmpire(int empireIndex);

    /// <summary>
    /// Takes a number of turns and a float duration for each turn.
    /// </summary>
    IEnumerator LaunchAutoTurn(int turnsNumber, float turnDuration);

    IEnumerator ApplicationQuit();

    /// <summary>
    /// A plain bool query, unlike the coroutine steps above.
    /// </summary>
    bool IsGameEnded();
}
