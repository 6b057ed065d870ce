/*
 * Drives a two-state toggle from a lobby setting. Bind checks that the definition has exactly two
 * items and a bool data type. Refresh and ApplyRestrictions read the lobby string and set
 * Toggle.State by parsing the chosen item's name as a bool. OnToggleSettingCb sends the user's
 * choice back through the game setting service's correction. The toggle and the items are linked
 * only by item names.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

/// <summary>
/// Manages an AgeControlToggle to configure an associated SettingDefinition.
/// The SettingDefinituon maps over exactly 2 settings for current setting item, index 0 -> unchecked, 1 -> checked.
/// </summary>
public class SettingCheckBoxItem : SettingItem
{
	// - Public Fields
	public AgeControlToggle Toggle;
	public AgePrimitiveLabel SelectedSettingItemLabel;
	public AgeTooltip CurrentSettingTooltip;

	// - Public Virtual Functions

	public override void Bind(GameSettingDefinition settingDefinition, NewGameScreenGuiElement.Category.NewGameEntry entry, ISettingObserver settingObserver)
	{
		base.Bind(settingDefinition, entry, settingObserver);

		if (this.SettingDefinition.ItemDefinitions.Length != 2)
		{
			Gui.LogError("The SettingDefinition '{0}' has {1} ItemDefinitions, while exactly 2 were expected for a toggle.", this.SettingDefinition.Name, this.SettingDefinition.ItemDefinitions.Length);
			return;
		}

		if (this.SettingDefinition.DataType != typeof(bool))
		{
			Gui.LogError("The SettingDefinition '{0}' is of type '{1}', while 'bool' was expected for a toggle.", this.SettingDefinition.Name, this.SettingDefinition.DataType);
			return;
		}
	}

	public override void Unbind()
	{
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.sessionService == null || this.sessionService.Target == null || this.sessionService.Target.Session == null || this.settingObserver == null)
		{
			return;
		}
		string value = this.sessionService.Target.Session.GetLobbyData<string>(this.SettingDefinition.LobbyDataName, default(string));
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		GameSettingDefinition.ItemDefinition itemDefinition = this.SettingDefinition.GetItemDefinitionByName(value);
		// An unknown lobby value falls back to the item named DefaultName.
		if (itemDefinition == null)
		{
			itemDefinition = this.SettingDefinition.GetItemDefinitionByName(this.SettingDefinition.DefaultName);
		}
		
		bool isChecked;
		// Example: an item named "True" turns the toggle on. A name that does not parse as a bool
		// leaves the toggle as it was, but the label and tooltip are still updated.
		if (bool.TryParse(itemDefinition.Name, out isChecked))
		{
			this.Toggle.State = isChecked;
		}

		// The localization key is "Setting" + setting name + item name, so setting Fog with item
		// False gives SettingFogFalse.
		string itemDefinitionFullName = "Setting" + SettingDefinition.Name + itemDefinition.Name;
		SelectedSettingItemLabel.Text = Gui.GetTitle(itemDefinitionFullName);
		CurrentSettingTooltip.Content = Gui.GetDescription(itemDefinitionFullName);
		CurrentSettingTooltip.DirtyTarget = true;
	}

	public override void ApplyRestrictions()
	{
		base.ApplyRestrictions();

		if (this.sessionService == null || this.sessionService.Target == null || this.sessionService.Target.Session == null)
		{
			return;
		}
		string value = this.sessionService.Target.Session.GetLobbyData<string>(this.SettingDefinition.LobbyDataName, default(string));
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		GameSettingDefinition.ItemDefinition itemDefinition = this.SettingDefinition.GetItemDefinitionByName(value);

		// With only two items, at most one may be disabled, or no valid state would remain.
		Gui.Assert(this.disabledSettingItems.Count < 2);
		if (this.disabledSettingItems.Contains(itemDefinition))
		{
			GameSettingDefinition.ItemDefinition nearestValidSettingItem = this.SettingDefinition.GetNearestValidSettingItem(itemDefinition, this.disabledSettingItems);
			if (nearestValidSettingItem != null)
			{
				bool isChecked;
				if (bool.TryParse(nearestValidSettingItem.Name, out isChecked))
				{
					this.Toggle.State = isChecked;
				}
			}
		}
	}

	private void OnToggleSettingCb(UnityEngine.GameObject obj = null)
	{
		// bool.ToString yields "True" or "False", and that is the name looked up here.
		GameSettingDefinition.ItemDefinition itemDefinitionByName = this.SettingDefinition.GetItemDefinitionByName(this.Toggle.State.ToString());
		GameSettingDefinition.ItemDefinition correctedSettingItemIfConstrainedByOthers = this.gameSettingService.Target.GetCorrectedSettingItemIfConstrainedByOthers(this.SettingDefinition, itemDefinitionByName);
		// The service may swap the chosen item for one that fits other settings. A null result, a
		// missing observer or no modify permission drops the change entirely.
		if (correctedSettingItemIfConstrainedByOthers != null && this.settingObserver != null && this.settingObserver.CanModifyGameSettings(this.SettingDefinition))
		{
			if (this.SettingDefinition.SaveInRegistry)
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue<StaticString>(this.SettingDefinition.RegistryPath, correctedSettingItemIfConstrainedByOthers.Name);
			}
			this.settingObserver.OnSettingModified(this.SettingDefinition, correctedSettingItemIfConstrainedByOthers);
		}
		// The sound plays whether or not the change was accepted.
		Gui.PlaySound(2801122287u);
	}
}
