/*
 * Builds the advanced game-settings window. On load it creates one table per new-game category,
 * each table holding groups of setting items bound to game setting definitions, and indexes the
 * items by lobby data name. Showing the window makes only the table of CurrentCategory visible.
 * Assigning Session subscribes to lobby data changes: a change to a known key refreshes that item,
 * then reapplies restrictions to all items and refreshes them. Lobby UI lock events mark the
 * window dirty, and hiding the window clears Session, which unsubscribes.
 */
using Cyrotor;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class AdvancedSettingsModalWindow : GuiModalWindow
{
	public AgeTransform Blur;

	public AgePrimitiveLabel WindowTitle;

	public Transform[] SettingItemPrefabs;

	public Transform AdvancedSettingsGroupPrefab;

	public Transform AdvancedSettingsGroupTablePrefab;

	public AgeTransform TablesContainer;

	private Dictionary<NewGameScreenGuiElement.Category, AgeTransform> settingsTableByCategory = new Dictionary<NewGameScreenGuiElement.Category, AgeTransform>();

	private SettingItem[] allSettings;

	/// <summary>
	/// Keyed by each setting's lobby data name. Dictionary.Add throws during Load if two settings
	/// share a name.
	/// </summary>
	private Dictionary<StaticString, SettingItem> settingItemsByLobbyData = new Dictionary<StaticString, SettingItem>();

	private Session privateSession;

	/// <summary>
	/// Tallest group height in the category table currently being bound. It is reset per table and
	/// raised by BindAdvancedSettingsGroup.
	/// </summary>
	private float maxHeight;

	public NewGameScreenGuiElement.Category CurrentCategory { get; set; }

	/// <summary>
	/// The setter moves the lobby-change handler from the old session to the new one. Assigning
	/// null only unsubscribes.
	/// </summary>
	public Session Session
	{
		get
		{
			return privateSession;
		}
		set
		{
			if (privateSession != null)
			{
				privateSession.LobbyDataChange -= Session_LobbyDataChange;
			}
			privateSession = value;
			if (privateSession != null)
			{
				privateSession.LobbyDataChange += Session_LobbyDataChange;
			}
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		settingsTableByCategory.Clear();
		NewGameScreenGuiElement newGameScreenGuiElement = Gui.GetGuiElement("NewGameScreen") as NewGameScreenGuiElement;
		TablesContainer.ReserveChildren(newGameScreenGuiElement.Categories.Length, AdvancedSettingsGroupTablePrefab, "CategoryPanel");
		TablesContainer.RefreshChildrenArray(newGameScreenGuiElement.Categories, BindAdvancedSettingsGroupTable);
		// Collected after every table is built, so each item is refreshed and has its restrictions
		// applied once.
		allSettings = TablesContainer.GetComponentsInChildren<SettingItem>();
		SettingItem[] array = allSettings;
		foreach (SettingItem settingItem in array)
		{
			settingItemsByLobbyData.Add(settingItem.SettingDefinition.LobbyDataName, settingItem);
			settingItem.Refresh();
			settingItem.ApplyRestrictions();
		}
	}

	protected override void Unload()
	{
		base.Unload();
		IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();
		gameSettingService.ClearCachedData();
		settingsTableByCategory.Clear();
		allSettings = null;
		settingItemsByLobbyData.Clear();
		TablesContainer.DestroyAllChildren();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		WindowTitle.Text = Gui.Localize("%AdvancedSettingsTitle", Gui.Localize(Gui.GetTitle(CurrentCategory.Name)));
		Blur.Visible = false;
		// Subscribed on each show and removed in OnEndHide.
		SessionState.OnLockLobbyUI += SessionState_OnLockLobbyUI;
		RefreshNow();
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		Blur.Visible = true;
	}

	protected override void OnEndHide()
	{
		SessionState.OnLockLobbyUI -= SessionState_OnLockLobbyUI;
		Session = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		base.Refresh();
		foreach (KeyValuePair<NewGameScreenGuiElement.Category, AgeTransform> item in settingsTableByCategory)
		{
			item.Value.Visible = (item.Key == CurrentCategory);
		}
		SettingItem[] array = allSettings;
		foreach (SettingItem settingItem in array)
		{
			settingItem.Refresh();
		}
	}

	private void SessionState_OnLockLobbyUI(bool locked)
	{
		Dirty = true;
	}

	private void BindAdvancedSettingsGroupTable(AgeTransform tableItem, NewGameScreenGuiElement.Category category, int index)
	{
		tableItem.name = "AdvancedSettings" + category.Name;
		settingsTableByCategory.Add(category, tableItem);
		if (category.AdvancedSettingsGroups != null && category.AdvancedSettingsGroups.Length > 0)
		{
			// All groups in a category take the tallest group's height. Heights of 300 and 420
			// make both groups and the table 420.
			maxHeight = 0f;
			tableItem.ReserveChildren(category.AdvancedSettingsGroups.Length, AdvancedSettingsGroupPrefab, "CategoryPanel");
			tableItem.RefreshChildrenArray(category.AdvancedSettingsGroups, BindAdvancedSettingsGroup);
			for (int i = 0; i < tableItem.Children.Count; i++)
			{
				tableItem.Children[i].Height = maxHeight;
			}
			tableItem.Height = maxHeight;
			tableItem.ArrangeChildren();
			tableItem.CenterOnParentHorizontally();
			tableItem.CenterOnParentVertically();
		}
	}

	private void BindAdvancedSettingsGroup(AgeTransform tableItem, NewGameScreenGuiElement.Category.AdvancedSettingsGroup settingsGroup, int index)
	{
		tableItem.name = "AdvancedSettingsGroup" + settingsGroup.Name;
		AdvancedSettingsGroupItem component = tableItem.GetComponent<AdvancedSettingsGroupItem>();
		component.Title.Text = Gui.GetTitle(settingsGroup.Name);
		component.Banner.Image = Gui.GetTexture(settingsGroup.Name, Gui.ImageSize.Large);
		if (settingsGroup.Entries != null && settingsGroup.Entries.Length > 0)
		{
			for (int i = 0; i < settingsGroup.Entries.Length; i++)
			{
				NewGameScreenGuiElement.Category.NewGameEntry newGameEntry = settingsGroup.Entries[i];
				GameSettingDefinition value;
				if (!Databases.GetDatabase<GameSettingDefinition>().TryGetValue(newGameEntry.Name, out value))
				{
					Gui.LogWarning("Could not find SettingDefinition {0}", newGameEntry.Name);
					continue;
				}
				// The entry's Type, cast to int, picks the prefab index in SettingItemPrefabs.
				// Entries with no matching definition were skipped above with a warning.
				AgeTransform itemTransform = component.SettingsTable.InstantiateChild(SettingItemPrefabs[(int)newGameEntry.Type], "SettingItem" + newGameEntry.Name);
				SettingItem settingItemComponent = itemTransform.GetComponent<SettingItem>();
				if (settingItemComponent != null)
				{
					NewGameScreen window = Gui.GuiService.GetWindow<NewGameScreen>();
					settingItemComponent.Bind(value, newGameEntry, window);
				}
			}
		}
		component.SettingsTable.ArrangeChildren();
		// Height is the top margin, table height, one vertical spacing and bottom margin, capped
		// at RealMaxHeight.
		tableItem.Height = Mathf.Min(component.SettingsScrollView.PixelMarginTop + component.SettingsTable.Height + component.SettingsTable.VerticalSpacing + component.SettingsScrollView.PixelMarginBottom, component.RealMaxHeight);
		if (tableItem.Height > maxHeight)
		{
			maxHeight = tableItem.Height;
		}
	}

	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		SettingItem value;
		// Only keys mapped to an item trigger work. That item refreshes first, then every item
		// reapplies restrictions and refreshes.
		if (settingItemsByLobbyData.TryGetValue(e.Key, out value))
		{
			value.Refresh();
			SettingItem[] array = allSettings;
			foreach (SettingItem settingItem in array)
			{
				settingItem.ApplyRestrictions();
				settingItem.Refresh();
			}
		}
	}
}
