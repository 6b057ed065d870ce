using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Game.Presentation;
using System.Collections;
using UnityEngine;

/// <summary>
/// This class is a systematic way of testing the battle viewer
/// Use R for running viewer
/// Use Space for pausing/resuming the viewer
/// Use Keypad + for toggling fast playback
/// </summary>
public class GroundBattleViewerTester : MonoBehaviour
{
    #region Variables
    [SerializeField]
    private GameObject viewerPrefab;
    private GroundBattleViewer viewer;
    [SerializeField]
    private GroundBattleBattleReport battleReport;
    [SerializeField]
    private GroundBattleOpponent viewingOpponent;
    private bool isReady;
    [SerializeField]
    private bool useAudioManager = true;

    [SerializeField]
    private Color attackerUnitColor;
    [SerializeField]
    private Color defenderUnitColor;
    [SerializeField]
    private Color attackerSocleColor;
    [SerializeField]
    private Color defenderSocleColor;
    #endregion

    #region Start
    /// <summary>
    /// Waits frame by frame for each service and database the viewer reads, so the first
    /// PrepareBattle finds them present. The audio wait is skipped when useAudioManager is off.
    /// </summary>
    private IEnumerator Start()
    {
        // wait for runtime service
        while (Services.GetService<IRuntimeService>() == null)
        {
            yield return null;
        }

        // wait for game pool
        while (Services.GetService<IGameObjectPoolService>() == null)
        {
            yield return null;
        }

        // wait for viewer config
        while (Databases.GetDatabase<GroundBattleViewerConfig>(false) == null)
        {
            yield return null;
        }

        // wait for troop type config
        while (Databases.GetDatabase<GroundBattleTroopTypeConfig>(false) == null)
        {
            yield return null;
        }

        // wait for unit config
        while (Databases.GetDatabase<GroundBattleUnitConfig>(false) == null)
        {
            yield return null;
        }

        // wait for audio manager
        if (this.useAudioManager)
        {
            while (Services.GetService<IAudioService>() == null)
            {
                yield return null;
            }
        }

        // init viewer manager
        this.isReady = true;

        // launch first battle
        this.LaunchViewer();
    }
    #endregion
    
    // Exit current viewer
    private void ExitViewer()
    {
        if(this.viewer!=null)
        {
            this.viewer.Exit();

            Object.Destroy(this.viewer.gameObject);
        }
    }

    // Launch battle from scratch
    private void LaunchViewer()
    {
        // stop if viewer is not ready
        if (!this.isReady)
        {
            return;
        }

        // Clean up the current battle
        if (this.viewer != null)
        {
            this.ExitViewer();
        }

        // Start a new battle
        var viewerInstance = Object.Instantiate(this.viewerPrefab, Vector3.zero, Quaternion.identity);
        // The tester has no GroundBattle, so PrepareBattle gets null. RunBattle(false) then shows
        // the units without a transition.
        this.viewer = viewerInstance.GetComponent<GroundBattleViewer>();

        // Register to viewer events
        this.viewer.OnExited += GroundBattleViewer_OnExited;

        // Prepare battle - preload and setup
        this.viewer.PrepareBattle(this.battleReport, viewingOpponent, null);
        
        // Run battle immediately
        this.viewer.RunBattle(false);
    }

    #region Battle cycle
    /// <summary>
    /// Relaunching on every exit makes the report replay in a loop. Unsubscribing first stops a
    /// later Exit on this viewer from launching again.
    /// </summary>
    private void GroundBattleViewer_OnExited(object sender, GroundBattleViewerExitedEventArgs args)
    {
        // Unregister viewer event
        this.viewer.OnExited -= GroundBattleViewer_OnExited;
        
        // "Restart" battle
        this.LaunchViewer();
    }
    #endregion

    #region Debug
    private void Update()
    {
        // Start new battle
        if (Input.GetKeyDown(KeyCode.R))
        {
            this.LaunchViewer();
        }
        // Pause/Resume battles (time scale)
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // WaitForSeconds uses scaled time, so a zero time scale freezes the battle coroutine.
            Time.timeScale = Time.timeScale > 0.0f ? 0.0f : 1.0f;
        }
        // Toggle fast playback (time scale)
        if(Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // From a pause, KeypadPlus resumes at 10x speed; from 10x it returns to normal speed.
            Time.timeScale = Time.timeScale > 1.0f ? 1.0f : 10.0f;
        }
    }
    #endregion
}
