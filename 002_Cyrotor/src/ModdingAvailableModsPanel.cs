/*
 * Builds, filters and displays the list of mods in the modding screen's available-mods panel.
 * RefreshAvailableGuiModSlots rebuilds availableGuiModSlots from the GUI mod wrappers, then
 * appends subscription downloads that are not yet installed. Refresh narrows that list into
 * filteredAvailableGuiModSlots and binds one table item per slot. The filter follows the
 * CustomConfiguration name list when one is set, and otherwise the local and workshop toggles,
 * whose states are read from the registry on show and written back whenever a toggle changes. Item
 * toggle callbacks pass selection and activation changes to the owning ModdingScreen and mark it
 * dirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class ModdingAvailableModsPanel : GuiPanel, IModdingPanel
{
    /// <summary>
    /// Lazily created read-only wrapper around availableGuiModSlots. Because it wraps the same list
    /// rather than a copy, later Clear and Add calls on the list show through it.
    /// </summary>
    private ReadOnlyCollection<GuiModSlot> availableGuiModSlotsReadOnly;

    /// <summary>
    /// Master list holding installed mods first and pending downloads after them.
    /// RefreshAvailableGuiModSlots rebuilds it and Unload clears it.
    /// </summary>
    private List<GuiModSlot> availableGuiModSlots = new List<GuiModSlot>();

    /// <summary>
    /// The subset of availableGuiModSlots that passes FilterGuiModSlot. It is rebuilt on each
    /// Refresh and is the list the table items are bound to.
    /// </summary>
    private List<GuiModSlot> filteredAvailableGuiModSlots = new List<GuiModSlot>();

    public Transform ModItemPrefab;

    public AgeControlScrollView AvailableModItemsScrollView;

    public AgeTransform AvailableModItemsTable;

    public AgeTransform NoDataAvailableGroup;

    public AgeTransform FolderFiltersTable;

    public AgeControlToggle WorkshopFilterToggle;

    public AgeControlToggle LocalFilterToggle;

    public AgeTransform DisableCustomConfigButton;

    /// <summary>
    /// Owning screen, assigned from outside. It must be set before RefreshProgress,
    /// RefreshAvailableGuiModSlots or a Refresh that binds items, because all of them dereference
    /// it without a check.
    /// </summary>
    public ModdingScreen ModdingScreen { get; set; }

    public ReadOnlyCollection<GuiModSlot> AvailableGuiModSlots {
        get
        {
            if (this.availableGuiModSlotsReadOnly == null)
            {
                this.availableGuiModSlotsReadOnly = this.availableGuiModSlots.AsReadOnly();
            }
            return this.availableGuiModSlotsReadOnly;
        }
    }

    /// <summary>
    /// When non-null, this list of module names replaces the local and workshop toggles as the
    /// filter. Workshop entries carry the workshop folder affix. It is cleared by OnEndHide and by
    /// the disable button.
    /// </summary>
    public string[] CustomConfiguration { get; set; }

    private IDatabase<RuntimeModule> RuntimeModuleDatabase { get; set; }

    public override void Load()
    {
        base.Load();
        this.RuntimeModuleDatabase = Databases.GetDatabase<RuntimeModule>(true);
    }

    public override void Unload()
    {
        base.Unload();
        // Clearing here also empties the view returned by AvailableGuiModSlots, since that view
        // wraps this list.
        this.availableGuiModSlots.Clear();
        this.RuntimeModuleDatabase = null;
        this.ModdingScreen = null;
    }

    public void RefreshInteraction()
    {
        // Calls RefreshModItem for each child, which only refreshes the item already bound and
        // does not rebind its slot. Note that the list passed here is the unfiltered
        // availableGuiModSlots.
        this.AvailableModItemsTable.RefreshChildrenIList<GuiModSlot>(this.availableGuiModSlots, new AgeTransform.RefreshTableItem<GuiModSlot>(this.RefreshModItem));
    }

    public void RefreshProgress()
    {
        // Uploading items refresh once for each publication task whose module name equals the slot
        // name, so a slot with no matching task is not refreshed. Downloading items always
        // refresh. Items that are doing neither are left alone.
        foreach (AvailableModItem availableModItem in this.AvailableModItemsTable.GetChildren<AvailableModItem>(true))
        {
            if (availableModItem.GuiModSlot.IsUploading)
            {
                for (int i = 0; i < this.ModdingScreen.PublicationTasks.Count; i++)
                {
                    IRuntimeModulePublicationTask runtimeModulePublicationTask = this.ModdingScreen.PublicationTasks[i];
                    if (runtimeModulePublicationTask.RuntimeModule.Name == availableModItem.GuiModSlot.Name)
                    {
                        availableModItem.RefreshProgress();
                    }
                }
            }
            else if (availableModItem.GuiModSlot.IsDownloading)
            {
                availableModItem.RefreshProgress();
            }
        }
    }

    public void RefreshAvailableGuiModSlots()
    {
        // Clearing first means repeated calls rebuild the list instead of appending duplicates.
        this.availableGuiModSlots.Clear();
        foreach (GuiMod guiMod in Gui.GuiWrapperProviderService.GuiMods)
        {
            if (guiMod != null)
            {
                // The vanilla module is never offered as an available mod.
                if (!(guiMod.Name == this.ModdingScreen.RuntimeService.VanillaModuleName))
                {
                    IRuntimeModulePublicationTask runtimeModulePublicationTask = null;
                    // The loop has no break, so if several tasks share the mod's name, the last
                    // one wins. If none matches, the slot gets a null task.
                    foreach (IRuntimeModulePublicationTask publicationTask in this.ModdingScreen.PublicationTasks)
                    {
                        if (guiMod.Name == publicationTask.RuntimeModule.Name)
                        {
                            runtimeModulePublicationTask = publicationTask;
                        }
                    }
                    GuiModSlot item = new GuiModSlot(guiMod, runtimeModulePublicationTask);
                    this.availableGuiModSlots.Add(item);
                }
            }
        }
        // Second pass: each subscribed download that is not yet installed gets a slot built from
        // the download entry alone. These slots land after all installed mods.
        IRuntimeModuleSubscriptionService runtimeModuleSubscriptionService = Services.GetService<IRuntimeModuleSubscriptionService>();
        int i = 0;
        // The download count is read once before the loop, so the loop walks the count as it stood
        // when it started.
        int count = runtimeModuleSubscriptionService.Downloads.Count;
        while (i < count)
        {
            if (!runtimeModuleSubscriptionService.IsInstalled(runtimeModuleSubscriptionService.Downloads[i]))
            {
                this.availableGuiModSlots.Add(new GuiModSlot(runtimeModuleSubscriptionService.Downloads[i]));
            }
            i++;
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        // Re-aligns the filter buttons on every show, before the filter table is arranged.
        GuiButtonAligner[] guiButtonAligners = this.FolderFiltersTable.GetComponentsInChildren<GuiButtonAligner>();
        for (int i = 0; i < guiButtonAligners.Length; i++)
        {
            guiButtonAligners[i].Align();
        }
        bool showLocalMods;
        // If no value is stored in the registry, the toggle defaults to shown, so the first time
        // the panel opens it lists both local and workshop mods.
        if (!Cyrotor.Unity.Framework.Application.Registry.TryGetValue<bool>(EndlessSpace2Application.Registers.ShowLocalMods, out showLocalMods))
        {
            showLocalMods = true;
        }
        this.LocalFilterToggle.State = showLocalMods;
        bool showWorkshopMods;
        if (!Cyrotor.Unity.Framework.Application.Registry.TryGetValue<bool>(EndlessSpace2Application.Registers.ShowWorkshopMods, out showWorkshopMods))
        {
            showWorkshopMods = true;
        }
        this.WorkshopFilterToggle.State = showWorkshopMods;
        this.FolderFiltersTable.ArrangeChildren(false);
        // With a custom configuration, any workshop items it references that are missing get
        // subscribed, so they then come back from the subscription service as downloads the next
        // time the list is rebuilt.
        if (this.CustomConfiguration != null)
        {
            IRuntimeModuleSubscriptionService runtimeModuleSubscriptionService = Services.GetService<IRuntimeModuleSubscriptionService>();
            if (runtimeModuleSubscriptionService != null)
            {
                string[] missingWorkshopItems;
                string[] missingNonWorkshopItems;
                // Only the missing workshop items are acted on; missingNonWorkshopItems is not
                // read.
                runtimeModuleSubscriptionService.GetRuntimeModuleListState(this.CustomConfiguration, out missingWorkshopItems, out missingNonWorkshopItems);
                int i = 0;
                int missingItemCount = missingWorkshopItems.Length;
                while (i < missingItemCount)
                {
                    // Replace removes every occurrence of the workshop affix, and the remainder is
                    // parsed as the item id; for example, the affix followed by 12345 yields
                    // 12345. ulong.Parse throws if anything other than digits is left.
                    ulong workshopItemId = ulong.Parse(missingWorkshopItems[i].Replace(RuntimeManager.Folders.Workshop.Affix, string.Empty));
                    // Items that are already subscribed are skipped, so reopening the panel does
                    // not subscribe twice.
                    if (!runtimeModuleSubscriptionService.IsSubscribed(workshopItemId))
                    {
                        runtimeModuleSubscriptionService.Subscribe(workshopItemId);
                    }
                    i++;
                }
            }
        }
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        // Dropping the configuration on hide means the next show falls back to toggle filtering
        // unless a caller sets a new one.
        this.CustomConfiguration = null;
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Refresh only filters and rebinds the current master list; it does not rebuild it.
        // RefreshAvailableGuiModSlots has to run first for new mods or downloads to appear.
        this.filteredAvailableGuiModSlots.Clear();
        for (int i = 0; i < this.availableGuiModSlots.Count; i++)
        {
            GuiModSlot guiModSlot = this.availableGuiModSlots[i];
            if (this.FilterGuiModSlot(guiModSlot))
            {
                this.filteredAvailableGuiModSlots.Add(guiModSlot);
            }
        }
        if (this.filteredAvailableGuiModSlots.Count > 0)
        {
            this.AvailableModItemsScrollView.AgeTransform.Visible = true;
            this.NoDataAvailableGroup.Visible = false;
            // Sizes the table's children to the filtered count using ModItemPrefab, then binds
            // each one through BindModItem. After that the table is arranged and the scroll view
            // recomputes its position to match.
            this.AvailableModItemsTable.ReserveChildren(this.filteredAvailableGuiModSlots.Count, this.ModItemPrefab, "Available Mod Item");
            this.AvailableModItemsTable.RefreshChildrenIList<GuiModSlot>(this.filteredAvailableGuiModSlots, new AgeTransform.RefreshTableItem<GuiModSlot>(this.BindModItem));
            this.AvailableModItemsTable.ArrangeChildren(false);
            this.AvailableModItemsScrollView.OnPositionRecomputed();
        }
        else
        {
            // When nothing passes the filter, the scroll view is hidden and the no-data group is
            // shown in its place; the table's existing children are left as they are.
            this.AvailableModItemsScrollView.AgeTransform.Visible = false;
            this.NoDataAvailableGroup.Visible = true;
        }
        // In custom-configuration mode the folder toggles have no effect, so they are hidden and
        // the button that leaves this mode is shown instead.
        this.DisableCustomConfigButton.Visible = this.CustomConfiguration != null;
        this.FolderFiltersTable.Visible = this.CustomConfiguration==null;
    }

    /// <summary>
    /// With a custom configuration, a downloading slot matches on the workshop affix plus its
    /// download id, an installed slot matches on its GuiMod name, and a slot with neither is
    /// rejected. Otherwise both toggles on keep every slot, local only keeps installed local mods
    /// that are not downloading, workshop only keeps downloads and installed non-local mods, and
    /// both off keeps nothing.
    /// </summary>
    private bool FilterGuiModSlot(GuiModSlot guiModSlot)
    {
        Gui.AssertNotNull(guiModSlot);
        if (this.CustomConfiguration != null)
        {
            if (guiModSlot.IsDownloading)
            {
                return this.CustomConfiguration.Contains(RuntimeManager.Folders.Workshop.Affix + guiModSlot.DownloadingModID);
            }
            return !(guiModSlot.GuiMod == null) && this.CustomConfiguration.Contains(guiModSlot.GuiMod.Name.ToString());
        }
        else
        {
            if (this.LocalFilterToggle.State && this.WorkshopFilterToggle.State)
            {
                return true;
            }
            if (this.LocalFilterToggle.State)
            {
                return !(guiModSlot.GuiMod == null) && !guiModSlot.IsDownloading && guiModSlot.GuiMod.IsLocal;
            }
            if (this.WorkshopFilterToggle.State)
            {
                if (guiModSlot.IsDownloading)
                {
                    return true;
                }
                return !(guiModSlot.GuiMod == null) && !guiModSlot.GuiMod.IsLocal;
            }
            return false;
        }
    }

    /// <summary>
    /// Computes activatedIndex, the slot's position in ActivatedGuiMods or -1 when it is not
    /// active, and a failureFlag. The scan stops at the first same-name mod, the first pair of
    /// conversion mods, or the first pair of non-vanilla standalone mods. For example, with
    /// ActivatedGuiMods [A, C] where C is a conversion: for slot A the scan hits index 0 by name,
    /// giving activatedIndex 0 and no flag.
    /// </summary>
    private void BindModItem(AgeTransform tableItem, GuiModSlot guiModSlot, int index)
    {
        AvailableModItem component = tableItem.GetComponent<AvailableModItem>();
        if (component != null)
        {
            int activatedIndex = -1;
            StaticString failureFlag = null;
            if (guiModSlot.GuiMod != null)
            {
                for (int i = 0; i < this.ModdingScreen.ActivatedGuiMods.Count; i++)
                {
                    GuiMod guiMod = this.ModdingScreen.ActivatedGuiMods[i];
                    // The name match is checked before the type checks, so an active mod is never
                    // flagged against itself.
                    if (guiModSlot.GuiMod.Name == guiMod.Name)
                    {
                        activatedIndex = i;
                        break;
                    }
                    // Unlike the standalone check below, this conversion check does not skip the
                    // vanilla module.
                    if (guiModSlot.GuiMod.Type == RuntimeModuleType.Conversion && guiMod.Type == RuntimeModuleType.Conversion)
                    {
                        failureFlag = FailureFlags.ModConversionAlreadyActive;
                        break;
                    }
                    if (!(guiMod.Name == this.ModdingScreen.RuntimeService.VanillaModuleName))
                    {
                        if (guiModSlot.GuiMod.Type == RuntimeModuleType.Standalone && guiMod.Type == RuntimeModuleType.Standalone)
                        {
                            failureFlag = FailureFlags.ModStandaloneAlreadyActive;
                            break;
                        }
                    }
                }
            }
            else if (guiModSlot.IsDownloading)
            {
                failureFlag = FailureFlags.ModIsDownloading;
            }
            
            component.Bind(this, guiModSlot, Gui.ImageSize.Small, activatedIndex, failureFlag);
        }
    }

    /// <summary>
    /// Ignores the slot and the index and just re-renders the component already bound to this table
    /// item.
    /// </summary>
    private void RefreshModItem(AgeTransform tableItem, GuiModSlot guiModSlot, int index)
    {
        AvailableModItem component = tableItem.GetComponent<AvailableModItem>();
        if (component != null)
        {
            component.Refresh();
        }
    }

    /// <summary>
    /// Slots without a GuiMod are ignored. Toggling off clears SelectedGuiMod whatever mod was
    /// selected at the time. Marking the screen dirty lets panels that read SelectedGuiMod, such as
    /// ModdingSelectedModPanel, refresh.
    /// </summary>
    private void OnToggleSelectionModItem(GameObject obj)
    {
        AvailableModItem component = obj.GetComponent<AvailableModItem>();
        if (component != null && component.GuiModSlot != null && component.GuiModSlot.GuiMod != null)
        {
            if (component.SelectionToggle.State)
            {
                this.ModdingScreen.SelectedGuiMod = component.GuiModSlot.GuiMod;
            }
            else
            {
                this.ModdingScreen.SelectedGuiMod = null;
            }
            this.ModdingScreen.Dirty = true;
        }
    }

    /// <summary>
    /// Turns the activation toggle into ActivateGuiMod or DeactivateGuiMod on the screen. As with
    /// selection, slots without a GuiMod, such as pure downloads, are ignored.
    /// </summary>
    private void OnToggleActivationModItem(GameObject obj)
    {
        AvailableModItem component = obj.GetComponent<AvailableModItem>();
        if (component != null && component.GuiModSlot != null && component.GuiModSlot.GuiMod != null)
        {
            if (component.ActivationToggle.State)
            {
                this.ModdingScreen.ActivateGuiMod(component.GuiModSlot.GuiMod);
            }
            else
            {
                this.ModdingScreen.DeactivateGuiMod(component.GuiModSlot.GuiMod);
            }
            this.ModdingScreen.Dirty = true;
        }
    }

    private void OnToggleWorkshopMods(GameObject obj)
    {
        // Marking the panel dirty makes the next Refresh apply the filter again. The registry
        // write persists the toggle so that OnBeginShow restores it next time.
        base.Dirty = true;
        Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(EndlessSpace2Application.Registers.ShowWorkshopMods, this.WorkshopFilterToggle.State);
        Gui.PlaySound(2801122287U);
    }

    private void OnToggleLocalMods(GameObject obj)
    {
        base.Dirty = true;
        Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(EndlessSpace2Application.Registers.ShowLocalMods, this.LocalFilterToggle.State);
        Gui.PlaySound(2801122287U);
    }

    private void OnDisableCustomConfigCb(GameObject obj)
    {
        // Leaves custom-configuration mode; the next Refresh filters by the toggles again and
        // shows the folder filters.
        this.CustomConfiguration = null;
        base.Dirty = true;
    }

    AgeTransform IModdingPanel.AgeTransform { get { return this.AgeTransform; } }
}
