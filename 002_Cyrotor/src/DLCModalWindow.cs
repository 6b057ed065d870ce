/*
 * Lets the player switch downloadable content on or off, one content type per tab, and keeps every
 * choice pending until Apply is pressed. On each show, the live activation state of every known
 * DLC is copied into a dictionary keyed by name, the list is filtered to the current tab's type,
 * and Refresh builds one table row per filtered entry. Toggling a row or switching tab only edits
 * that dictionary or the filter and marks the window dirty, so Refresh runs again. OnApplyCb then
 * writes the dictionary back to each content's Accessibility flags and to the registry, and
 * HasChanged drives both the exit confirmation and the Apply button.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DLCModalWindow : GuiModalWindow
{
    public GuiRadioGroup TabsToggleGroup;
    public AgeControlToggle ExpansionTabToggle;
    public AgeControlToggle AddonTabToggle;
    public AgeControlToggle UpdateTabToggle;
    public Transform DLCItemPrefab;

    public AgeControlScrollView DLCItemsScrollView;
    public AgeTransform DLCItemsTable;
    public AgeTransform NoItemsLabel;

    public AgeControlButton ApplyButton;

    /// <summary>
    /// Entries of the current tab only, rebuilt by FilterGuiDLCs; Refresh and the table rows read
    /// this list.
    /// </summary>
    private List<GuiDLC> filteredGuiDLCs = new List<GuiDLC>();
    /// <summary>
    /// Pending activation per DLC name, seeded in OnBeginShow and edited by OnToggleDLCItem.
    /// Entries outlive tab switches, so edits made on one tab are kept while another tab is shown,
    /// and none of them reach the content until OnApplyCb.
    /// </summary>
    private Dictionary<StaticString, bool> downloadableContentActivationStates = new Dictionary<StaticString, bool>();


    public DLCModalWindow()
    {
    }

    /// <summary>
    /// Cast to and from the radio group's selection index, so the tab order in TabsToggleGroup has
    /// to match the enum values.
    /// </summary>
    private DownloadableContentType CurrentTabType { get; set; }

    /// <summary>
    /// Set by any toggle and cleared only in OnEndHide, so it stays true even if a toggle is set
    /// back to its starting value.
    /// </summary>
    private bool HasChanged { get; set; }

    public override bool HandleInput(StaticString inputAction)
    {
        // Right click and exit both close the window; with pending edits the user confirms first,
        // and OnConfirmCancel hides only on Ok. The input is consumed in either case.
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            if (HasChanged)
            {
                Gui.GuiService.ShowMessage(Gui.Localize("%DLCModalWindowExitConfirmation"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancel), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
            }
            else
            {
                Gui.GuiService.HideWindow(this, false);
            }
            return true;
        }
        return false;
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();
        this.TabsToggleGroup.Load();
        // The tab starts at Exclusive once per load; OnBeginShow does not reset it, so later
        // showings reopen on the last tab used.
        this.CurrentTabType = DownloadableContentType.Exclusive;
    }

    protected override void Unload()
    {
        this.TabsToggleGroup.Unload();
        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // The tab selection is set before filtering so the highlighted tab and the listed items
        // agree.
        this.TabsToggleGroup.CurrentSelection = (int)this.CurrentTabType;
        this.FilterGuiDLCs();
        // Every DLC is seeded, not only the current tab's, so the lookups in RefreshDLCItem and
        // OnApplyCb find an entry; unapplied edits from an earlier showing are overwritten with
        // the live state. A DLC is counted as on only when its Activated bit is set.
        foreach (GuiDLC guiDLC in Gui.GuiWrapperProviderService.GuiDLCs)
        {
            this.downloadableContentActivationStates[guiDLC.Name] = ((guiDLC.DownloadableContent.Accessibility & DownloadableContentAccessibility.Activated) == DownloadableContentAccessibility.Activated);
        }
        this.Refresh();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        // Runs as hiding starts, after OnApplyCb has already written any changes, so the main
        // menu's version info is refreshed from the applied state.
        Gui.GuiService.GetWindow<MainMenuScreen>(true).GameVersionInfoItem.Refresh();
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        // Clearing the flag once hiding has finished lets the next showing start with Apply
        // disabled and no exit prompt.
        this.HasChanged = false;
    }

    protected override void Refresh()
    {
        // A tab with no matching DLC hides the scroll view and shows the empty label instead.
        if (this.filteredGuiDLCs.Count > 0)
        {
            this.DLCItemsScrollView.AgeTransform.Visible = true;
            this.NoItemsLabel.Visible = false;
            // Rows are reserved for the filtered count, filled through RefreshDLCItem, laid out,
            // and then the scroll view recomputes its extent for the new content.
            this.DLCItemsTable.ReserveChildren(this.filteredGuiDLCs.Count, this.DLCItemPrefab, "DLCItem");
            this.DLCItemsTable.RefreshChildrenIList(this.filteredGuiDLCs, new AgeTransform.RefreshTableItem<GuiDLC>(this.RefreshDLCItem));
            this.DLCItemsTable.ArrangeChildren(false);
            this.DLCItemsScrollView.OnPositionRecomputed();
        }
        else
        {
            this.DLCItemsScrollView.AgeTransform.Visible = false;
            this.NoItemsLabel.Visible = true;
        }
        this.RefreshButtons();
    }

    private void RefreshDLCItem(AgeTransform tableItem, GuiDLC guiDLC, int index)
    {
        DLCItem component = tableItem.GetComponent<DLCItem>();
        if (component != null)
        {
            // The row shows the pending state from the dictionary, not the content's live flag;
            // the indexer needs the name to have been seeded in OnBeginShow.
            component.Refresh(base.gameObject, guiDLC, this.downloadableContentActivationStates[guiDLC.Name]);
        }
    }

    private void RefreshButtons()
    {
        // Apply is clickable only with pending edits; otherwise the tooltip is formatted as a
        // failure with the NoChangesDLC reason.
        this.ApplyButton.Enable = this.HasChanged;
        if (this.HasChanged)
        {
            this.ApplyButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%OptionApplyDescription");
            return;
        }
        this.ApplyButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%OptionApplyDescription", FailureFlags.NoChangesDLC, null, null, null);
    }

    private void FilterGuiDLCs()
    {
        this.filteredGuiDLCs.Clear();
        foreach (GuiDLC guiDLC in Gui.GuiWrapperProviderService.GuiDLCs)
        {
            if (guiDLC.Type == this.CurrentTabType)
            {
                this.filteredGuiDLCs.Add(guiDLC);
            }
        }
    }

    private void OnToggleDLCItem(DLCItem item)
    {
        // Records the toggle's new state under its DLC name and marks the window dirty so the rows
        // and buttons refresh.
        this.downloadableContentActivationStates[item.GuiDLC.Name] = item.ActivateToggle.State;
        this.HasChanged = true;
        this.Dirty = true;
    }

    private void OnSwitchTypeCb(int selection)
    {
        // The tab type is read from the group's current selection rather than from the callback
        // argument.
        this.CurrentTabType = (DownloadableContentType)this.TabsToggleGroup.CurrentSelection;
        this.FilterGuiDLCs();
        this.Dirty = true;
    }

    private void OnApplyCb(GameObject obj)
    {
        IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
        if (service != null)
        {
            foreach (DownloadableContent downloadableContent in service)
            {
                bool isActivated;
                // Only content with an entry in the dictionary is touched, and only the Activated
                // bit is set or cleared, so other accessibility bits are kept. The registry key
                // uses the content's Number; for Number 3 it is
                // Preferences/DownloadableContents/DownloadableContent3/Activated.
                if (this.downloadableContentActivationStates.TryGetValue(downloadableContent.Name, out isActivated))
                {
                    if (isActivated)
                    {
                        downloadableContent.Accessibility |= DownloadableContentAccessibility.Activated;
                    }
                    else
                    {
                        downloadableContent.Accessibility &= ~DownloadableContentAccessibility.Activated;
                    }
                    string path = string.Format("Preferences/DownloadableContents/DownloadableContent{0}/Activated", downloadableContent.Number);
                    Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(path, isActivated);
                }
            }
        }
        // The window hides after applying, and also when the service cannot be found.
        Gui.GuiService.HideWindow(this, false);
    }

    private void OnConfirmCancel(object sender, MessageBoxResultEventArgs e)
    {
        // Any result other than Ok leaves the window open with its edits intact.
        if (e.Result == MessageBoxResult.Ok)
        {
            Gui.GuiService.HideWindow(this, false);
        }
    }
}
