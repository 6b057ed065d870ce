/*
 * Shows selected new-game settings inside a running game, grouped by category, and lets the
 * session host change them. Load filters the new-game screen's category entries and advanced-group
 * entries by VisibilityLevel, so that property must be set first. It builds one category row per
 * non-empty category and collects the resulting setting items. The session is held only between
 * OnBeginShow and OnEndHide. Setting items call back into the panel to check permissions and to
 * write new values to lobby data. A change also reapplies restrictions on every setting that
 * depends on it.
 */
using Cyrotor;
using Cyrotor.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using System;
using System.Collections.Generic;
using UnityEngine;

public class InGameSettingsPanel : GuiPanel, ISettingObserver
{
	public Transform InGameSettingCategoryPrefab;

	public AgeControlScrollView InGameSettingCategoriesScrollView;

	public AgeTransform InGameSettingCategoriesTable;

	private SettingItem[] settingItems;

	/// <summary>
	/// Holds one entry per category that has at least one matching setting, keyed by category name,
	/// in the new-game screen's order.
	/// </summary>
	private List<KeyValuePair<StaticString, List<NewGameScreenGuiElement.Category.NewGameEntry>>> visibleCategoriesAndSettings = new List<KeyValuePair<StaticString, List<NewGameScreenGuiElement.Category.NewGameEntry>>>();

	private Session session;

	public NewGameScreenGuiElement.Category.NewGameEntry.InGameVisibility VisibilityLevel
	{
		get;
		set;
	}

	public override void Load()
	{
		base.Load();
		// With no categories defined, the method returns before any row is built.
		NewGameScreenGuiElement newGameScreenGuiElement = Gui.GetGuiElement("NewGameScreen") as NewGameScreenGuiElement;
		if (newGameScreenGuiElement.Categories == null)
		{
			return;
		}
		for (int i = 0; i < newGameScreenGuiElement.Categories.Length; i++)
		{
			NewGameScreenGuiElement.Category category = newGameScreenGuiElement.Categories[i];
			List<NewGameScreenGuiElement.Category.NewGameEntry> list = new List<NewGameScreenGuiElement.Category.NewGameEntry>();
			this.GetVisibleEntriesForCategory(category, ref list);
			if (category.AdvancedSettingsGroups != null)
			{
				for (int j = 0; j < category.AdvancedSettingsGroups.Length; j++)
				{
					this.GetVisibleEntriesForAdvancedCategory(category.AdvancedSettingsGroups[j], ref list);
				}
			}
			// Categories with no entry at this visibility level get no row.
			if (list.Count > 0)
			{
				this.visibleCategoriesAndSettings.Add(new KeyValuePair<StaticString, List<NewGameScreenGuiElement.Category.NewGameEntry>>(category.Name, list));
			}
		}
		this.InGameSettingCategoriesTable.ReserveChildren(this.visibleCategoriesAndSettings.Count, this.InGameSettingCategoryPrefab, "InGameSettingCategory");
		// Each reserved row is bound to its category through RefreshInGameSettingCategory.
		this.InGameSettingCategoriesTable.RefreshChildrenIList(this.visibleCategoriesAndSettings, new AgeTransform.RefreshTableItem<KeyValuePair<StaticString, List<NewGameScreenGuiElement.Category.NewGameEntry>>>(this.RefreshInGameSettingCategory));
		this.InGameSettingCategoriesTable.ArrangeChildren(false);
		this.InGameSettingCategoriesScrollView.ResetUp();
		// Gathered only after binding, so items present under the bound rows are found.
		this.settingItems = base.GetComponentsInChildren<SettingItem>();
	}

	public override void Unload()
	{
		base.Unload();
		foreach (InGameSettingCategoryItem inGameSettingCategoryItem in this.InGameSettingCategoriesTable.GetChildren<InGameSettingCategoryItem>(true))
		{
			inGameSettingCategoryItem.Unbind();
		}
		this.settingItems = null;
		this.visibleCategoriesAndSettings.Clear();
	}

	public bool CanModifyGameSettings(GameSettingDefinition setting)
	{
		// True only when a session is held, this client hosts it, and the panel's level is
		// Editable.
		return !(this.session == null) && this.session.IsHosting && this.VisibilityLevel == NewGameScreenGuiElement.Category.NewGameEntry.InGameVisibility.Editable;
	}

	public bool CanModifyAnySetting()
	{
		IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();
		for (int i = 0; i < this.settingItems.Length; i++)
		{
			GameSettingDefinition gameSettingDefinition = this.settingItems[i].SettingDefinition;
			// One item that is both host-editable and enabled by the service is enough. With no
			// items the result is false.
			if (this.CanModifyGameSettings(gameSettingDefinition) && gameSettingService.IsSettingEnabled(gameSettingDefinition))
			{
				return true;
			}
		}
		return false;
	}

	public virtual void OnSettingModified(GameSettingDefinition modifiedSetting, GameSettingDefinition.ItemDefinition selectedSettingItem)
	{
		// This path takes list-type settings only. Free-text settings must go through
		// OnEditableSettingModified, so an editable setting arriving here is logged and ignored.
		Gui.AssertNotNull(modifiedSetting);
		Gui.AssertNotNull(selectedSettingItem);
		if (this.session == null)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because the session is null.", new object[]
			{
				modifiedSetting.Name,
				selectedSettingItem.Name
			});
			return;
		}
		if (!this.session.IsHosting)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because we are not hosting the session.", new object[]
			{
				modifiedSetting.Name,
				selectedSettingItem.Name
			});
			return;
		}
		if (modifiedSetting.IsEditable)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because the setting is editable.", new object[]
			{
				modifiedSetting.Name,
				selectedSettingItem.Name
			});
			return;
		}
		this.ModifySetting(modifiedSetting.LobbyDataName, selectedSettingItem.Name);
	}

	public void OnEditableSettingModified(GameSettingDefinition modifiedSetting, string editedValue)
	{
		Gui.AssertNotNull(modifiedSetting);
		Gui.Assert(!string.IsNullOrEmpty(editedValue));
		// Unlike OnSettingModified, a missing session returns here without logging.
		if (this.session == null)
		{
			return;
		}
		if (!this.session.IsHosting)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because we are not hosting the session.", new object[]
			{
				modifiedSetting.Name,
				editedValue
			});
			return;
		}
		if (!modifiedSetting.IsEditable)
		{
			Gui.LogError("Could not modify setting '{0}' to value '{1}' because the setting is not editable.", new object[]
			{
				modifiedSetting.Name,
				editedValue
			});
			return;
		}
		// Lobby data is written only when the new value differs from the stored one, so an
		// unchanged value writes nothing.
		if (editedValue != this.session.GetLobbyData<string>(modifiedSetting.LobbyDataName, null))
		{
			this.session.SetLobbyData(modifiedSetting.LobbyDataName, editedValue);
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		ISessionService sessionService = Services.GetService<ISessionService>();
		Gui.AssertNotNull(sessionService);
		// The session is fetched on every show and released on hide, so the host checks reflect
		// the current session.
		this.session = (sessionService.Session as Session);
		this.RefreshNow();
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		this.session = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		for (int i = 0; i < this.settingItems.Length; i++)
		{
			this.settingItems[i].Refresh();
		}
		// Layouts are arranged from the inside out: each row's item table, then the row itself,
		// then the outer table. That way each outer layout sees the arranged sizes of its
		// children. The view then scrolls back to the top.
		foreach (InGameSettingCategoryItem inGameSettingCategoryItem in this.InGameSettingCategoriesTable.GetChildren<InGameSettingCategoryItem>(true))
		{
			inGameSettingCategoryItem.SettingItemsTable.ArrangeChildren(false);
			inGameSettingCategoryItem.AgeTransform.ArrangeChildren(false);
		}
		this.InGameSettingCategoriesTable.ArrangeChildren(false);
		this.InGameSettingCategoriesScrollView.ResetUp();
	}

	private void GetVisibleEntriesForCategory(NewGameScreenGuiElement.Category category, ref List<NewGameScreenGuiElement.Category.NewGameEntry> visibleEntries)
	{
		if (category.Entries == null)
		{
			return;
		}
		for (int i = 0; i < category.Entries.Length; i++)
		{
			// Entries count only when their level equals VisibilityLevel exactly; other levels are
			// skipped, not included.
			if (category.Entries[i].VisibleInGame == this.VisibilityLevel)
			{
				visibleEntries.Add(category.Entries[i]);
			}
		}
	}

	private void GetVisibleEntriesForAdvancedCategory(NewGameScreenGuiElement.Category.AdvancedSettingsGroup advancedSettingsGroup, ref List<NewGameScreenGuiElement.Category.NewGameEntry> visibleEntries)
	{
		if (advancedSettingsGroup.Entries == null)
		{
			return;
		}
		for (int i = 0; i < advancedSettingsGroup.Entries.Length; i++)
		{
			if (advancedSettingsGroup.Entries[i].VisibleInGame == this.VisibilityLevel)
			{
				visibleEntries.Add(advancedSettingsGroup.Entries[i]);
			}
		}
	}

	private void RefreshInGameSettingCategory(AgeTransform tableItem, KeyValuePair<StaticString, List<NewGameScreenGuiElement.Category.NewGameEntry>> kvp, int index)
	{
		InGameSettingCategoryItem component = tableItem.GetComponent<InGameSettingCategoryItem>();
		if (component != null)
		{
			component.Bind(kvp.Key, kvp.Value, this);
		}
	}

	private void ModifySetting(StaticString lobbyDataName, StaticString lobbyDataValue)
	{
		// After writing the value, the item for that setting is refreshed. Every item restricted
		// by this setting, found through the restriction database, then reapplies its
		// restrictions, and the panel is marked Dirty.
		this.session.SetLobbyData(lobbyDataName, lobbyDataValue);
		SettingItem settingItemFromLobbyDataName = this.GetSettingItemFromLobbyDataName(lobbyDataName);
		if (settingItemFromLobbyDataName != null)
		{
			settingItemFromLobbyDataName.Refresh();
		}
		IDatabase<GameSettingRestrictionDefinition> database = Databases.GetDatabase<GameSettingRestrictionDefinition>(true);
		foreach (GameSettingRestrictionDefinition gameSettingRestrictionDefinition in database)
		{
			if (gameSettingRestrictionDefinition.RestrictingSetting.LobbyDataName == lobbyDataName)
			{
				SettingItem restrictedSettingItem = this.GetSettingItemFromLobbyDataName(gameSettingRestrictionDefinition.RestrictedSetting.LobbyDataName);
				if (restrictedSettingItem != null)
				{
					restrictedSettingItem.ApplyRestrictions();
				}
			}
		}
		this.Dirty = true;
	}

	private SettingItem GetSettingItemFromLobbyDataName(StaticString lobbyDataName)
	{
		// Uses a linear search that returns the first item with a matching lobby key, or null when
		// no item matches.
		for (int i = 0; i < this.settingItems.Length; i++)
		{
			if (this.settingItems[i].SettingDefinition.LobbyDataName == lobbyDataName)
			{
				return this.settingItems[i];
			}
		}
		return null;
	}
}
