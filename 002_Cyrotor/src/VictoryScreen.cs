/*
 * The end-of-game screen. Bind must be given an end-game summary before the screen is shown; it
 * sets the background, binds every panel, and chooses which navigation buttons appear depending on
 * whether the screen was opened from the journal. On show, the player's win is checked and, for a
 * fresh win, outro videos play: a metaplot video when it applies, and then the faction video. A
 * radio group switches between panels. Hiding unbinds everything, and Back returns to the journal
 * or the main menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class VictoryScreen : GuiScreen, IInputHandler
{
    public VictoryScreenGuiElement GuiElement
    {
        // Looked up by name on first access and cached, so later reads skip the lookup.
        get
        {
            if (this.victoryScreenGuiElement == null)
            {
                this.victoryScreenGuiElement = Gui.GetGuiElement("VictoryScreen") as VictoryScreenGuiElement;
                Gui.Assert(this.victoryScreenGuiElement != null);
            }
            return this.victoryScreenGuiElement;
        }
    }

    private bool ShouldPlayOutroVideo
    {
        get
        {
            bool result = true;
            if (EndlessSpace2Application.CommandLineArguments.NoVideo)
            {
                result = false;
            }
            return result;
        }
    }

    public void Bind(EndGameSummary endGameSummary, bool fromJournal)
    {
        this.endGameSummary = endGameSummary;
        string victoryName = this.endGameSummary.AchievedVictory.Name;
        // The background path joins the victory name and a Victory or Defeat suffix. A won victory
        // named X gives "Bitmaps/Dynamic/Backgrounds/VictoryScreenXVictory". A missing entry
        // gives the Defeat suffix.
        OfflineEmpire.VictoryStatus victoryStatus;
        string formatArg = (this.endGameSummary.PlayerEmpire.VictoryStatusTable.TryGetValue(victoryName, out victoryStatus) && victoryStatus.HasWon) ? VictoryScreen.BackgroundFormatArgVictory : VictoryScreen.BackgroundFormatArgDefeat;
        this.BackgroundImage.Image = AgeManager.Instance.FindDynamicTexture(string.Format(VictoryScreen.BackgroundPathFormat, victoryName, formatArg), false, false);
        // Null entries in Panels are skipped here and in every other loop over the panels.
        for (int i = 0; i < this.Panels.Length; i++)
        {
            VictoryScreenPanel victoryScreenPanel = this.Panels[i];
            if (null != victoryScreenPanel)
            {
                victoryScreenPanel.Bind(this.endGameSummary, this.GuiElement);
            }
        }
        this.fromJournal = fromJournal;
        // From the journal only Back To Journal shows. Otherwise Back To Menu shows, and Go To
        // Journal shows too unless modding tools are enabled.
        this.BackToMenuButton.Visible = !this.fromJournal;
        this.GoToJournalButton.Visible = (!this.fromJournal && !Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools);
        this.BackToJournalButton.Visible = this.fromJournal;
    }

    public void Unbind()
    {
        for (int i = 0; i < this.Panels.Length; i++)
        {
            VictoryScreenPanel victoryScreenPanel = this.Panels[i];
            if (null != victoryScreenPanel)
            {
                victoryScreenPanel.Unbind();
            }
        }
        // After this the screen cannot be shown again until Bind is called, because OnBeginShow
        // leaves at once when there is no summary.
        this.endGameSummary = null;
    }

    public override bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            this.BackToPreviousMenu();
            return true;
        }
        return false;
    }

    public void OnScreenSelectedCb(int index)
    {
        // currentPanel starts at -1, so the first call hides nothing, because SetPanelVisible
        // ignores out-of-range indices.
        this.SetPanelVisible(this.currentPanel, false);
        this.currentPanel = index;
        this.SetPanelVisible(this.currentPanel, true);
    }

    protected override IEnumerator Load()
    {
        this.cutsceneWindow = Gui.GuiService.GetWindow<CutsceneModalWindow>(true);
        for (int i = 0; i < this.Panels.Length; i++)
        {
            VictoryScreenPanel victoryScreenPanel = this.Panels[i];
            if (null != victoryScreenPanel)
            {
                // Every panel is loaded and hidden first. Then selection 1 makes the panel at
                // index 1 the one that shows.
                victoryScreenPanel.OnLoad();
                victoryScreenPanel.AgeTransform.Visible = false;
            }
        }
        this.ScreenSelection.Load();
        this.ScreenSelection.CurrentSelection = 1;
        this.OnScreenSelectedCb(this.ScreenSelection.CurrentSelection);
        yield return base.Load();
        yield break;
    }

    protected override void Unload()
    {
        for (int i = 0; i < this.Panels.Length; i++)
        {
            VictoryScreenPanel victoryScreenPanel = this.Panels[i];
            if (null != victoryScreenPanel)
            {
                victoryScreenPanel.OnUnload();
            }
        }
        this.cutsceneWindow = null;
        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Without a summary from Bind, the screen goes straight back to the previous menu.
        if (this.endGameSummary == null)
        {
            this.BackToPreviousMenu();
            return;
        }
        IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
        if (audioModulesService != null)
        {
            audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.VictoryScreenShow);
        }
        Gui.GuiService.HideWindow<BlackCurtainWindow>(false);
        OfflineEmpire playerEmpire = this.endGameSummary.PlayerEmpire;
        OfflineEmpire.VictoryStatus victoryStatus = null;
        this.victory = false;
        // An eliminated player never counts as having won, even when the status table marks the
        // victory as won.
        if (!playerEmpire.IsEliminated && playerEmpire.VictoryStatusTable.TryGetValue(this.endGameSummary.AchievedVictory.Name, out victoryStatus))
        {
            this.victory = victoryStatus.HasWon;
        }
        // Videos play automatically only for a win that was not opened from the journal. The
        // metaplot video comes first, and the faction video is tried directly only when the
        // metaplot video does not start.
        if (this.victory && !this.fromJournal && !this.ShowMetaplotVideo())
        {
            this.ShowFactionVideo();
        }
        // Replaying the videos is offered only after a win.
        this.WatchVideoButton.Visible = this.victory;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        this.victory = false;
        IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
        if (audioModulesService != null)
        {
            audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.VictoryScreenHide);
        }
    }

    protected override void OnEndHide()
    {
        // Unbinds the panels and drops the summary before the base hide finishes.
        this.Unbind();
        base.OnEndHide();
    }

    private void BackToPreviousMenu()
    {
        // The screen hides itself first, then opens the journal if it came from there, or the main
        // menu otherwise.
        Gui.GuiService.HideWindow(this, false);
        if (this.fromJournal)
        {
            Gui.GuiService.ShowWindow<JournalModalWindow>(false);
        }
        else
        {
            Gui.GuiService.ShowWindow<MainMenuScreen>(false);
        }
    }

    private void SetPanelVisible(int index, bool visible)
    {
        // Indices outside Panels and null entries are ignored.
        if (0 <= index && index < this.Panels.Length)
        {
            VictoryScreenPanel victoryScreenPanel = this.Panels[index];
            if (null != victoryScreenPanel)
            {
                if (visible)
                {
                    victoryScreenPanel.Show();
                }
                else
                {
                    victoryScreenPanel.Hide();
                }
            }
        }
    }

    private void OnBackToMenuCb(GameObject sender = null)
    {
        this.BackToPreviousMenu();
    }

    private void OnBackToJournalCb(GameObject sender = null)
    {
        this.BackToPreviousMenu();
    }

    private void OnGoToJournalCb(GameObject sender = null)
    {
        Gui.GuiService.HideWindow(this, false);
        Gui.GuiService.ShowWindow<JournalModalWindow>(false);
    }

    private void OnWatchVideoCb(GameObject sender = null)
    {
        // Uses the same chain as the automatic playback: metaplot video first, faction video as
        // the fallback.
        if (!this.ShowMetaplotVideo())
        {
            this.ShowFactionVideo();
        }
    }

    private bool ShowMetaplotVideo()
    {
        if (this.cutsceneWindow == null || EndlessSpace2Application.CommandLineArguments.NoVideo)
        {
            return false;
        }
        // Only a LostBack metaplot state that ended in success has a metaplot video. The file must
        // exist under the streaming assets path. Once it finishes, OnMetaplotVideoFinished starts
        // the faction video.
        if (this.endGameSummary.MetaplotState == Quest.MetaplotState.LostBack && this.endGameSummary.MetaplotSuccess)
        {
            string metaplotLostBackSuccessVideo = this.GuiElement.Movies[Gui.MovieType.MetaplotLostBackSuccess];
            if (!string.IsNullOrEmpty(metaplotLostBackSuccessVideo))
            {
                string path = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, metaplotLostBackSuccessVideo);
                if (System.IO.File.Exists(path))
                {
                    CutsceneModalWindow.AddCursorKeyVideo();
                    this.cutsceneWindow.ShowWindow(path, new System.Action(this.OnMetaplotVideoFinished), true, null, false, null);
                    return true;
                }
            }

            // Reached when the movie entry is empty or its file is missing; the warning is logged
            // and false is returned.
            Gui.LogWarning("[OutroVideo] Video Metaplot LostBackVictory '{0}' could not be found", new object[]
            {
                metaplotLostBackSuccessVideo
            });
        }
        return false;
    }

    private void OnMetaplotVideoFinished()
    {
        // Releases the cursor hold taken before the metaplot video; ShowFactionVideo takes its own
        // hold.
        CutsceneModalWindow.RemoveCursorKeyVideo();
        this.ShowFactionVideo();
    }

    private bool ShowFactionVideo()
    {
        if (this.cutsceneWindow == null || EndlessSpace2Application.CommandLineArguments.NoVideo)
        {
            return false;
        }
        GuiFaction faction = this.endGameSummary.PlayerEmpire.Faction;
        // With no faction the movie is an empty string, so the warning path below is taken.
        string outroMovie = faction != null ? faction.GetMovie(Gui.MovieType.Outro) : string.Empty;
        if (!string.IsNullOrEmpty(outroMovie))
        {
            string path = System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, outroMovie);
            if (System.IO.File.Exists(path))
            {
                CutsceneModalWindow.AddCursorKeyVideo();
                // An Unfinished metaplot state is passed on as LostNotBack.
                Quest.MetaplotState metaplotState = (this.endGameSummary.MetaplotState != Quest.MetaplotState.Unfinished) ? this.endGameSummary.MetaplotState : Quest.MetaplotState.LostNotBack;
                this.cutsceneWindow.ShowWindow(path, new System.Action(this.OnFactionVideoFinished), true, null, true, metaplotState.ToString());
                // Sets an audio switch to one of two values, depending on whether the metaplot
                // state is LostBack.
                Gui.SetSwitch(310991863u, (uint)((metaplotState != Quest.MetaplotState.LostBack) ? 63837571 : -1590064874));
                Gui.PlaySound(faction.AffinityVisualGuiElement.Name, Gui.SoundEvent.Outro);
                return true;
            }
        }
        Gui.LogWarning("[OutroVideo] No video Outro defined for AffinityGuiElement {0}", new object[]
        {
            (faction != null) ? (object)faction.AffinityVisualGuiElement.Name : null
        });
        // When no outro plays, the cutscene window is hidden and false is returned.
        Gui.GuiService.HideWindow(this.cutsceneWindow, false);
        return false;
    }

    private void OnFactionVideoFinished()
    {
        // Releases the cursor hold taken in ShowFactionVideo, then posts an audio event.
        CutsceneModalWindow.RemoveCursorKeyVideo();
        AgeAudio.AgeAudioInterface.PostEvent(1088871841u);
    }

    private static readonly string BackgroundPathFormat = "Bitmaps/Dynamic/Backgrounds/VictoryScreen{0}{1}";
    private static readonly string BackgroundFormatArgVictory = "Victory";
    private static readonly string BackgroundFormatArgDefeat = "Defeat";
    public GameObject OutroOverlayPrefab;
    public AgePrimitiveImage BackgroundImage;
    public GuiRadioGroup ScreenSelection;
    public AgeTransform BackToMenuButton;
    public AgeTransform BackToJournalButton;
    public AgeTransform GoToJournalButton;
    public AgeTransform WatchVideoButton;
    public VictoryScreenPanel[] Panels;
    private bool victory;
    private CutsceneModalWindow cutsceneWindow;
    private VictoryScreenGuiElement victoryScreenGuiElement;
    private EndGameSummary endGameSummary;
    private bool fromJournal;
    /// <summary>
    /// -1 means no panel is selected yet; Load replaces it through OnScreenSelectedCb.
    /// </summary>
    private int currentPanel = -1;
}
