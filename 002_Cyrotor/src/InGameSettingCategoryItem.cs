/*
 * Builds one category section of the in-game settings panel. Bind clears the old rows, sets the
 * title and creates one row per entry from a prefab chosen by the entry's control type. It then
 * lays out the table and fits this element's height to its last visible child.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class InGameSettingCategoryItem : GuiBehaviour
{
	public Transform[] SettingItemPrefabs;
	public AgePrimitiveLabel Title;
	public AgeTransform SettingItemsTable;

	public void Bind(StaticString category, List<NewGameScreenGuiElement.Category.NewGameEntry> entries, ISettingObserver settingObserver)
	{
		// Unbinding first keeps a rebind from piling new rows on top of old ones.
		this.Unbind();
		this.Title.Text = Gui.GetTitle(category);
		for (int i = 0; i < entries.Count; i++)
		{
			this.AddSettingItem(entries[i], settingObserver);
		}
		// Layout runs only after every row is added, so the fit below measures the final
		// arrangement.
		this.SettingItemsTable.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
	}

	public void Unbind()
	{
		foreach (SettingItem settingItem in this.SettingItemsTable.GetChildren<SettingItem>(true))
		{
			settingItem.Unbind();
		}
		this.SettingItemsTable.DestroyAllChildren();
	}

	private void AddSettingItem(NewGameScreenGuiElement.Category.NewGameEntry entry, ISettingObserver settingObserver)
	{
		// Custom entries are logged and skipped, so they get no row.
		if (entry.Type == Gui.ControlType.Custom)
		{
			Gui.LogError("Custom game settings are not supported for in-game settings.");
			return;
		}
		GameSettingDefinition gameSettingDefinition;
		// Entries whose name has no GameSettingDefinition are also skipped after an error is
		// logged.
		if (!Databases.GetDatabase<GameSettingDefinition>(true).TryGetValue(entry.Name, out gameSettingDefinition))
		{
			Gui.LogError("Could not find SettingDefinition {0}", new object[]
			{
				entry.Name
			});
			return;
		}
		// The prefab is indexed by the integer value of entry.Type, so SettingItemPrefabs must
		// follow the ControlType order and have a slot for each type used.
		AgeTransform ageTransform = this.SettingItemsTable.InstantiateChild(this.SettingItemPrefabs[(int)entry.Type], "InGameSettingItem" + entry.Name);
		SettingItem component = ageTransform.GetComponent<SettingItem>();
		// A row whose prefab has no SettingItem stays in the table but is never bound.
		if (component != null)
		{
			component.Bind(gameSettingDefinition, entry, settingObserver);
		}
	}
}
