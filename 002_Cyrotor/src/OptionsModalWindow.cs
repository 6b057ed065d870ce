/*
 * Builds a modal options window with one tab toggle and one tab panel per settings category, each
 * panel bound to an options service type. Load waits for the six services, then creates toggles
 * and panels in the categories dictionary's enumeration order, which categoryNames also follows,
 * so a radio-group selection index maps to a category name. Showing the window backs up every
 * panel's settings, and OnOptionChanged recomputes the change flags that enable Apply and decide
 * whether leaving asks first. Apply commits all panels and may ask for a timed confirmation,
 * restoring the backup on Cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Options;
using Cyrotor.Unity.Video;
using UnityEngine;
using UnityObject = UnityEngine.Object;


public class OptionsModalWindow : GuiModalWindow
{

    #region Protected Members

    public Transform OptionsTabTogglePrefab;
    public Transform OptionsTabPanelPrefab;

    public GuiRadioGroup RadioGroup;
    public AgeTransform TabPanelsContainer;

    public AgeControlButton CancelButton;
    public AgeControlButton ApplyButton;
    public AgeControlButton ResetButton;
    public AgeControlButton ResetInGameButton;

    public AgeTransform[] OutGameParts;
    public AgeTransform[] InGameParts;

    /// <summary>
    /// Category names in toggle creation order, indexed by the radio-group selection in
    /// OnCategorySwitchCb.
    /// </summary>
    private string[] categoryNames;
    /// <summary>
    /// Keyed by category name; built in Load and set to null in Unload.
    /// </summary>
    private Dictionary<string, OptionsTabToggle> tabToggles;
    private Dictionary<string, OptionsTabPanel> tabPanels;

    #endregion

    #region Constructor

    public OptionsModalWindow() : base()
    {
    }

    #endregion

    #region Public Properties

    public Option[] Options { get; private set; }

    public bool OutGameSkin { get; set; }

    /// <summary>
    /// Set in OnApplyCb when any panel's CommitSettings returns true, and cleared again before the
    /// timed prompt is shown.
    /// </summary>
    private bool ConfirmationRequired { get; set; }

    private string CurrentApplicationSettingsCategory { get; set; }

    private bool SomeLatentOptionHasChanged { get; set; }

    private bool SomeOptionHasChanged { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Snapshots each panel's current settings so RestoreSettings can return to them; OnBeginShow
    /// calls it, so every opening of the window starts from a fresh baseline.
    /// </summary>
    public void BackupApplicationSettings()
    {
        foreach (KeyValuePair<string, OptionsTabPanel> keyValue in this.tabPanels) {
            keyValue.Value.BackupSettings();
        }
    }

    /// <summary>
    /// Right-click and Exit are always consumed by returning true. With pending changes the user is
    /// asked first, and the Controls tab gets its own binding message; OnCancelConfirmation then
    /// decides whether to close. With no changes the window hides at once. Every other action goes
    /// to the base class.
    /// </summary>
    public override bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit) {
            if (SomeOptionHasChanged) {
                if ("Controls" == this.CurrentApplicationSettingsCategory) {
                    Gui.GuiService.ShowMessage("%BindingExitWithoutApplyMessage", MessageBoxType.INFORMATIVE, OnCancelConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
                } else {
                    Gui.GuiService.ShowMessage("%OptionExitWithoutApplyMessage", MessageBoxType.INFORMATIVE, OnCancelConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
                }
            } else {
                Gui.GuiService.HideWindow(this, false);
            }
            return true;
        }
        return base.HandleInput(inputAction);
    }

    /// <summary>
    /// Rebuilds both flags from scratch by OR-ing each panel's report, and stops early once both
    /// are true because later panels cannot change the result. For example, if Video reports (true,
    /// false) and Audio reports (false, true), the loop breaks after Audio.
    /// </summary>
    public void OnOptionChanged(Option option)
    {
        this.SomeOptionHasChanged = false;
        this.SomeLatentOptionHasChanged = false;
        foreach (KeyValuePair<string, OptionsTabPanel> keyValue in this.tabPanels) {
            bool someOptionHasChanged;
            bool someLatentOptionHasChanged;
            keyValue.Value.CheckWhetherSomeApplicationSettingHasChanged(out someOptionHasChanged, out someLatentOptionHasChanged);
            this.SomeOptionHasChanged |= someOptionHasChanged;
            this.SomeLatentOptionHasChanged |= someLatentOptionHasChanged;
            if (this.SomeOptionHasChanged && this.SomeLatentOptionHasChanged) {
                break;
            }
        }
        OptionsTabPanel catagoryOptionsTabPanel;
        // CurrentApplicationSettingsCategory is empty until Load sets it, and TryGetValue avoids
        // an exception when the name has no panel.
        if (!string.IsNullOrEmpty(this.CurrentApplicationSettingsCategory) && this.tabPanels.TryGetValue(this.CurrentApplicationSettingsCategory, out catagoryOptionsTabPanel)) {
            catagoryOptionsTabPanel.RefreshNow();
        }
        // Apply is enabled only while some option differs, and its tooltip switches from the
        // no-change text set in OnBeginShow.
        this.ApplyButton.AgeTransform.Enable = this.SomeOptionHasChanged;
        if (this.ApplyButton.AgeTransform.AgeTooltip != null) {
            this.ApplyButton.AgeTransform.AgeTooltip.Content = "%OptionApplyDescription";
        }
    }

    /// <summary>
    /// Does nothing when the category is already open. Otherwise it hides the previous panel and
    /// shows the new one. categoryName must be a key of tabPanels, or the dictionary indexer
    /// throws. The reset buttons are visible only for Controls.
    /// </summary>
    public void OpenCategory(string categoryName)
    {
        if(categoryName != this.CurrentApplicationSettingsCategory)
        {
            if (!string.IsNullOrEmpty(this.CurrentApplicationSettingsCategory))
            {
                this.tabPanels[this.CurrentApplicationSettingsCategory].Hide(true);
            }
            this.CurrentApplicationSettingsCategory = categoryName;
            this.tabPanels[this.CurrentApplicationSettingsCategory].Show();
            this.ResetButton.AgeTransform.Visible = this.CurrentApplicationSettingsCategory == "Controls";
            this.ResetInGameButton.AgeTransform.Visible = this.ResetButton.AgeTransform.Visible;
        }
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Waits for all six options services before any panel is created, so each panel's service type
    /// is available when that panel loads.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        
        yield return Gui.WaitForService<IVideoOptionsService>();
        yield return Gui.WaitForService<IAudioOptionsService>();
        yield return Gui.WaitForService<IGameplayOptionsService>();
        yield return Gui.WaitForService<IGuiOptionsService>();
        yield return Gui.WaitForService<IInputOptionsService>();
        yield return Gui.WaitForService<IGuiNotificationOptionsService>();

        this.tabPanels = new Dictionary<string, OptionsTabPanel>();
        this.tabToggles = new Dictionary<string, OptionsTabToggle>();

        var categories = new Dictionary<string, Type>()
        {
            { "Video", typeof(IVideoOptionsService) },
            { "Audio", typeof(IAudioOptionsService) },
            { "Gameplay", typeof(IGameplayOptionsService) },
            { "Gui", typeof(IGuiOptionsService) },
            { "Controls", typeof(IInputOptionsService) },
            { "Notifications", typeof(IGuiNotificationOptionsService)}
        };
        // Captured from the same dictionary the loop enumerates, so index i here is the toggle
        // created at index i.
        this.categoryNames = categories.Keys.ToArray();

        int index = 0;
        foreach (KeyValuePair<string, Type> kvp in categories) {
            string categoryName = kvp.Key;
            Type typeOfServiceProvider = kvp.Value;

            // Only the first iteration can set this, and only when it is empty. Unload does not
            // clear it, so a value from an earlier load is kept.
            if (string.IsNullOrEmpty(this.CurrentApplicationSettingsCategory)) {
                this.CurrentApplicationSettingsCategory = categoryName;
            }

            this.AddCategoryToggleAndPanel(index, categoryName, typeOfServiceProvider, categories.Count);
            
            index++;
            // Yields after each category, so the six toggle and panel pairs are built across six
            // frames.
            yield return null;
        }

        this.RadioGroup.Load();
        // Selection 0 is the first category in categoryNames.
        this.RadioGroup.CurrentSelection = 0;

        this.tabPanels[this.CurrentApplicationSettingsCategory].Show();
    }

    /// <summary>
    /// The null checks let Unload skip the toggles and panels when Load never built them. Each
    /// panel is unloaded before its game object is destroyed.
    /// </summary>
    protected override void Unload()
    {
        base.Unload();

        if (this.tabToggles != null) {
            RadioGroup.TogglesTable.DestroyAllChildren();
            this.tabToggles.Clear();
            this.tabToggles = null;
        }

        if (this.tabPanels != null) {
            foreach (KeyValuePair<string, OptionsTabPanel> keyValue in this.tabPanels) {
                keyValue.Value.Unload();
                // Destroy removes the game object that holds the OptionsTabPanel component. Its own
                // Unload runs first so it can release what it loaded.
                UnityObject.Destroy(keyValue.Value.gameObject);
            }
            this.tabPanels.Clear();
            this.tabPanels = null;
        }

        this.categoryNames = null;
    }

    /// <summary>
    /// OutGameSkin chooses which set of parts is visible. The baseline is then backed up and both
    /// flags are reset, so Apply starts disabled until OnOptionChanged sees a difference.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        for (int i = 0; i < this.OutGameParts.Length; i++) {
            this.OutGameParts[i].Visible = this.OutGameSkin;
        }

        for (int i = 0; i < this.InGameParts.Length; i++) {
            this.InGameParts[i].Visible = !this.OutGameSkin;
        }

        BackupApplicationSettings();
        this.SomeOptionHasChanged = false;
        this.SomeLatentOptionHasChanged = false;
        this.CancelButton.AgeTransform.Enable = true;
        this.ApplyButton.AgeTransform.Enable = false;
        if (this.ApplyButton.AgeTransform.AgeTooltip != null) {
            this.ApplyButton.AgeTransform.AgeTooltip.Content = "%OptionApplyNoChangeDescription";
        }
        this.ResetButton.AgeTransform.Visible = this.CurrentApplicationSettingsCategory == "Controls";
        this.ResetInGameButton.AgeTransform.Visible = this.ResetButton.AgeTransform.Visible;
        this.Dirty = true;
    }

    /// <summary>
    /// Refreshes only the current category's panel and hides any other panel that is still visible.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        foreach (KeyValuePair<string, OptionsTabPanel> keyValue in this.tabPanels) {
            if (keyValue.Key == this.CurrentApplicationSettingsCategory) {
                keyValue.Value.RefreshNow();
            } else if (keyValue.Value.Visible) {
                keyValue.Value.Hide();
            }
        }
    }

    #endregion

    #region Private Methods

    private void AddCategoryToggleAndPanel(int index, string categoryName, Type typeOfServiceProvider, int numberOfCategories)
    {
        // Splits the table width, minus the gaps between toggles, evenly and rounds down. For
        // example, width 600, spacing 10 and six categories give (600 - 50) / 6 = 91.67, floored
        // to 91.
        float tabToggleWidth = Mathf.Floor((this.RadioGroup.TogglesTable.Width - (this.RadioGroup.TogglesTable.HorizontalSpacing * (numberOfCategories - 1))) / numberOfCategories);

        // Create toggle tab
        string tabToggleName = index + "TabToggle";
        // Toggle and panel object names are prefixed with the category index.
        var tabToggle = this.RadioGroup.TogglesTable.InstantiateChild(this.OptionsTabTogglePrefab, tabToggleName);
        var optionsTabToggle = tabToggle.GetComponent<OptionsTabToggle>();
        optionsTabToggle.Initialize(categoryName);
        this.tabToggles.Add(categoryName, optionsTabToggle);
        tabToggle.Width = tabToggleWidth;

        // Create panel
        var tabPanelName = index + "TabPanel";
        var tabPanel = this.TabPanelsContainer.InstantiateChild(this.OptionsTabPanelPrefab, tabPanelName);
        var optionsTabPanel = tabPanel.GetComponent<OptionsTabPanel>();
        // TypeOfServiceProvider and Parent are assigned before Load so they are in place when the
        // panel loads.
        optionsTabPanel.TypeOfServiceProvider = typeOfServiceProvider;
        optionsTabPanel.Parent = this;
        optionsTabPanel.Load();
        this.tabPanels.Add(categoryName, optionsTabPanel);
    }

    /// <summary>
    /// Reverts every panel to the values saved by BackupApplicationSettings.
    /// </summary>
    private void RestoreSettings()
    {
        foreach (KeyValuePair<string, OptionsTabPanel> keyValue in this.tabPanels) {
            keyValue.Value.RestoreSettings();
        }
    }

    /// <summary>
    /// selection is an index into categoryNames, and a value outside 0 to 5 throws.
    /// </summary>
    private void OnCategorySwitchCb(int selection)
    {
        this.OpenCategory(this.categoryNames[selection]);
    }

    /// <summary>
    /// Routes the Cancel button through the same path as the Exit key, so unsaved changes still
    /// prompt.
    /// </summary>
    private void OnCancelCb()
    {
        this.HandleInput(InputAction.Exit);
    }

    /// <summary>
    /// Only the Controls tab has a reset, which goes through a confirmation dialog.
    /// </summary>
    private void OnResetCb()
    {
        if ("Controls" == this.CurrentApplicationSettingsCategory) {
            Gui.GuiService.ShowMessage("%OptionBindingResetConfirmation", MessageBoxType.IMPORTANT, this.OnResetConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
        }
    }

    /// <summary>
    /// Commits every panel; any panel that reports a commit makes confirmation required. A Video
    /// commit also applies display settings at once, so the user sees them during the timed prompt.
    /// Without confirmation, tutorial mode is applied and the window closes.
    /// </summary>
    private void OnApplyCb()
    {
        this.ConfirmationRequired = false;
        foreach (KeyValuePair<string, OptionsTabPanel> keyValue in this.tabPanels)
        {
            bool result = keyValue.Value.CommitSettings();
            if (result)
            {
                this.ConfirmationRequired = true;

                if (keyValue.Key == "Video")
                {
                    IVideoOptionsService videoService = Services.GetService<IVideoOptionsService>();
                    videoService.ChangeDisplaySettings();
                }
            }
        }
        Gui.ChromaService.UpdateDefaultChromaColor(Gui.ChromaService.DefaultChromaColor, !Gui.IsInGame);

        if (this.ConfirmationRequired)
        {
            this.ConfirmationRequired = false;
            // Gives the user 15 seconds, and OnApplyConfirmation handles the answer.
            Gui.GuiService.ShowMessageWithTimeout("%OptionYouHaveNSecondsToValidateDescription", MessageBoxType.IMPORTANT, 15, this.OnApplyConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
        }
        else
        {
            TutorialManager.ApplyTutorialMode();
            Gui.GuiService.HideWindow(this, false);
        }
    }

    /// <summary>
    /// On Cancel it restores the backup, recomputes the flags, and commits again so the restored
    /// values take effect, including display settings for Video. The window then stays open. Any
    /// other result keeps the new settings and closes the window.
    /// </summary>
    private void OnApplyConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Cancel) {
            this.RestoreSettings();
            this.OnOptionChanged(null);
            foreach (KeyValuePair<string, OptionsTabPanel> keyValue in this.tabPanels) {
                bool result = keyValue.Value.CommitSettings();
                if (result && keyValue.Key == "Video") {
                    IVideoOptionsService videoService = Services.GetService<IVideoOptionsService>();
                    videoService.ChangeDisplaySettings();
                }
            }
            Gui.ChromaService.UpdateDefaultChromaColor(Gui.ChromaService.DefaultChromaColor, !Gui.IsInGame);

            this.Dirty = true;
        } else {
            TutorialManager.ApplyTutorialMode();
            Gui.GuiService.HideWindow(this, false);
        }
    }

    /// <summary>
    /// Only Ok closes the window, restoring the backup first if anything changed. Any other answer
    /// leaves the window open with the edits intact.
    /// </summary>
    private void OnCancelConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok) {
            if (this.SomeOptionHasChanged) {
                this.RestoreSettings();
                this.OnOptionChanged(null);
            }
            Gui.GuiService.HideWindow(this, false);
        }
    }

    /// <summary>
    /// Checks the category again at answer time before resetting the input bindings to their
    /// defaults.
    /// </summary>
    private void OnResetConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok && "Controls" == this.CurrentApplicationSettingsCategory) {
            IInputOptionsService inputOptionsService = Services.GetService<IInputOptionsService>();
            inputOptionsService.ResetToDefaultBindings();
            this.Dirty = true;
        }
    }

    #endregion

}
