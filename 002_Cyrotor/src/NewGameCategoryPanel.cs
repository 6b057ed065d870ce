/*
 * Builds one category column of the new-game screen. Bind must run before Load: it stores the
 * category and the screen, sizes the panel, sets the title and tooltip, and when the category has
 * a banner it pushes the entries table and the Advanced button down by the banner height. Load
 * then creates one child per category entry: standard entries become SettingItem prefabs bound to
 * a GameSettingDefinition, and custom entries become sub-panels loaded from Resources. Unload
 * unbinds and destroys these children, show and hide are forwarded to the custom panels, and
 * Unbind reverses the banner offset.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NewGameCategoryPanel : GuiPanel
{
    public AgePrimitiveLabel CategoryNameLabel;

    public AgePrimitiveImage CategoryBanner;

    public AgeTransform NewGameEntriesTable;

    public AgeControlButton AdvancedButton;

    public AgeTooltip CategoryTooltip;

    private NewGameScreen newGameScreen;

    private AdvancedSettingsModalWindow advancedSettingsModalWindow;

    public NewGameScreenGuiElement.Category Category { get; private set; }

    /// <summary>
    /// Fetched from the GUI service on first access and cached afterwards.
    /// </summary>
    private AdvancedSettingsModalWindow AdvancedSettingsModalWindow
    {
        get
        {
            if (this.advancedSettingsModalWindow == null)
            {
                this.advancedSettingsModalWindow = Gui.GuiService.GetWindow<AdvancedSettingsModalWindow>(true);
            }
            return this.advancedSettingsModalWindow;
        }
    }

    private List<SettingItem> settingItems = new List<SettingItem>();

    private List<GuiPanel> customPanels = new List<GuiPanel>();

    public void Bind(NewGameScreenGuiElement.Category category, NewGameScreen newGameScreen)
    {
        this.Category = category;
        this.newGameScreen = newGameScreen;
        // Category sizes are scaled by the current upscale factor; for example, a width of 300 at
        // factor 1.5 gives 450.
        base.AgeTransform.Width = this.Category.Width * AgeUtils.CurrentUpscaleFactor();
        base.AgeTransform.Height = this.Category.Height * AgeUtils.CurrentUpscaleFactor();
        this.CategoryNameLabel.Text = Gui.GetTitle(this.Category.Name);
        this.CategoryTooltip.Content = Gui.GetDescription(this.Category.Name);
        if (this.Category.WithBanner)
        {
            this.CategoryBanner.AgeTransform.Visible = true;
            this.CategoryBanner.Image = Gui.GetTexture(this.Category.Name, Gui.ImageSize.Large, null);
            // Each Bind adds the banner height and only Unbind subtracts it, so Bind and Unbind
            // must be called in pairs or the offsets pile up.
            this.NewGameEntriesTable.PixelMarginTop += this.CategoryBanner.AgeTransform.Height;
            this.AdvancedButton.AgeTransform.PixelMarginTop += this.CategoryBanner.AgeTransform.Height;
        }
        else
        {
            this.CategoryBanner.AgeTransform.Visible = false;
            this.CategoryBanner.Image = null;
        }
        // The Advanced button is shown only when the category has at least one advanced settings
        // group.
        this.AdvancedButton.Visible = (this.Category.AdvancedSettingsGroups != null && this.Category.AdvancedSettingsGroups.Length > 0);
        this.AdvancedButton.OnActivateObject = this.newGameScreen.gameObject;
        // A click is routed to the new-game screen's object, with this category passed as the data
        // object.
        this.AdvancedButton.OnActivateDataObject = category;
    }

    public void Unbind()
    {
        // Reads Category to undo the banner offset, so it needs a bound category and must run
        // before Category is set to null.
        if (this.Category.WithBanner)
        {
            this.NewGameEntriesTable.PixelMarginTop -= this.CategoryBanner.AgeTransform.Height;
            this.AdvancedButton.AgeTransform.PixelMarginTop -= this.CategoryBanner.AgeTransform.Height;
        }
        this.Category = null;
        this.newGameScreen = null;
    }

    public override void Load()
    {
        base.Load();
        // Reads Category.Entries, which is why Bind has to come before Load.
        for (int i = 0; i < this.Category.Entries.Length; i++)
        {
            if (this.Category.Entries[i].Type != Gui.ControlType.Custom)
            {
                this.AddStandardEntry(this.Category.Entries[i]);
            }
            else
            {
                this.AddCustomEntry(this.Category.Entries[i]);
            }
        }
        this.NewGameEntriesTable.ArrangeChildren(false);
    }

    public override void Unload()
    {
        base.Unload();
        // Setting items are unbound and custom panels unloaded before the table's children are
        // destroyed.
        for (int i = 0; i < this.settingItems.Count; i++)
        {
            this.settingItems[i].Unbind();
        }
        this.settingItems.Clear();
        for (int j = 0; j < this.customPanels.Count; j++)
        {
            this.customPanels[j].Unload();
        }
        this.customPanels.Clear();
        this.NewGameEntriesTable.DestroyAllChildren();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        for (int i = 0; i < this.customPanels.Count; i++)
        {
            // Custom panels have no show or hide of their own here; they follow this panel's show
            // and hide with the same instant flag.
            this.customPanels[i].Show(instant);
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        for (int i = 0; i < this.customPanels.Count; i++)
        {
            this.customPanels[i].Hide(instant);
        }
    }

    private void AddStandardEntry(NewGameScreenGuiElement.Category.NewGameEntry entry)
    {
        GameSettingDefinition gameSettingDefinition;
        // An entry with no matching setting definition is logged and skipped, so no child is
        // created for it.
        if (!Databases.GetDatabase<GameSettingDefinition>(true).TryGetValue(entry.Name, out gameSettingDefinition))
        {
            Gui.LogError("Could not find SettingDefinition {0}", new object[]
            {
                entry.Name
            });
            return;
        }
        AgeTransform ageTransform;
        if (this.Category.SettingStyle == NewGameScreenGuiElement.SettingPrefabStyle.Compact)
        {
            // The prefab arrays are indexed by the entry's control type cast to int, so the order
            // of each array must follow the order of that enum.
            ageTransform = this.NewGameEntriesTable.InstantiateChild(this.newGameScreen.CompactSettingItemPrefabs[(int)entry.Type], "SettingItem" + entry.Name);
        }
        else
        {
            ageTransform = this.NewGameEntriesTable.InstantiateChild(this.newGameScreen.StandardSettingItemPrefabs[(int)entry.Type], "SettingItem" + entry.Name);
        }
        // Only children that carry a SettingItem are tracked, which means only those are unbound
        // on Unload.
        SettingItem component = ageTransform.GetComponent<SettingItem>();
        if (component != null)
        {
            this.settingItems.Add(component);
            component.Bind(gameSettingDefinition, entry, this.newGameScreen);
        }
    }

    private void AddCustomEntry(NewGameScreenGuiElement.Category.NewGameEntry entry)
    {
        // Custom entries need a prefab path. A path that fails to load is logged and the entry is
        // skipped.
        Gui.Assert(!string.IsNullOrEmpty(entry.PrefabPath));
        UnityEngine.Object @object = Resources.Load(entry.PrefabPath);
        if (@object == null)
        {
            Gui.LogError("Could not find custom custom prefab at '{0}'.", new object[]
            {
                entry.PrefabPath
            });
            return;
        }
        AgeTransform ageTransform = this.NewGameEntriesTable.InstantiateChild(@object, entry.Name);
        GuiPanel component = ageTransform.GetComponent<GuiPanel>();
        if (component != null)
        {
            this.customPanels.Add(component);
            // Panels that implement INewGameCustomPanel are loaded with the new-game screen passed
            // in, which NewGameChatPanel uses to register its input handling. Other panels get the
            // plain Load.
            INewGameCustomPanel newGameCustomPanel = component as INewGameCustomPanel;
            if (newGameCustomPanel != null)
            {
                newGameCustomPanel.Load(this.newGameScreen);
            }
            else
            {
                component.Load();
            }
        }
    }

    /// <summary>
    /// Uses strict comparisons, so a cursor lying exactly on the panel's edge counts as outside.
    /// </summary>
    private bool IsMouseInsidePanel()
    {
        Rect globalPosition = base.AgeTransform.GetGlobalPosition();
        return globalPosition.yMin < AgeManager.Instance.Cursor.y && AgeManager.Instance.Cursor.y < globalPosition.yMax && globalPosition.xMin < AgeManager.Instance.Cursor.x && AgeManager.Instance.Cursor.x < globalPosition.xMax;
    }
}
