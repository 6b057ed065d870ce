/*
 * Shows a setting's item definitions in a drop list and keeps the selection in step with the
 * lobby. BuildDropList fills itemDefinitions, labels, tooltips and enable flags from
 * SettingDefinition.ItemDefinitions in the same order, so a drop list index is also an index into
 * itemDefinitions; it runs on Bind and again on every Refresh. Refresh maps the lobby string to an
 * index. ApplyRestrictions greys out disabled items and moves off a disabled current value.
 * OnDropListSelectionCb reports the user's pick. Accepted changes are written to the registry when
 * SaveInRegistry is set and are then passed to the observer.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

/// <summary>
/// Manages an AgeControlDropList to display the elements of a SettingDefinition.SettingItemDefinition 
/// </summary>
public class SettingDropListItem : SettingItem
{
	// - Public Fields
	public AgeControlDropList DropList;
	public AgePrimitiveLabel SelectedSettingItemLabel;
	public AgeTooltip CurrentSettingTooltip;

	// Private Fields
	private List<GameSettingDefinition.ItemDefinition> itemDefinitions = new List<GameSettingDefinition.ItemDefinition>();

	// - Public Virtual Functions

	public override void Bind(GameSettingDefinition settingDefinition, NewGameScreenGuiElement.Category.NewGameEntry entry, ISettingObserver settingObserver)
	{
		base.Bind(settingDefinition, entry, settingObserver);

		BuildDropList();
	}

	public override void Unbind()
	{
		base.Unbind();
	}

	public override void Refresh()
	{
		base.Refresh();

		if (this.sessionService == null || this.sessionService.Target == null || this.sessionService.Target.Session == null)
		{
			return;
		}

		string value = this.sessionService.Target.Session.GetLobbyData<string>(this.SettingDefinition.LobbyDataName, default(string));
		// An empty or missing lobby value leaves the drop list, label and tooltip as they were.
		if (string.IsNullOrEmpty(value))
		{
			return;
		}

		// With multiplayer turned off in preferences, SessionMode always shows Single and is
		// locked read-only, whatever the lobby holds. This runs after base.Refresh, so it
		// overrides the read-only state set there.
		if (this.SettingDefinition.Name == "SessionMode" && !Cyrotor.Unity.Framework.Application.Preferences.EnableMultiplayer)
		{ // Special Case
			value = SessionMode.Single.ToString();
			
			this.ReadOnlyModifier.SetReadOnly(true);

			string descriptionKey = Gui.GetDescription("Setting" + this.SettingDefinition.Name);
			// The title tooltip shows the setting's description formatted with the
			// IncompatibleWithModdingTools failure flag.
			this.SettingTitle.AgeTransform.AgeTooltip.Content = Gui.FormatFailure(descriptionKey, FailureFlags.IncompatibleWithModdingTools);
		}
		GameSettingDefinition.ItemDefinition itemDefinition = this.SettingDefinition.GetItemDefinitionByName(value);
		
		// A dropList may be built/rebuilt only on the fly as it may differ with connection type (Dedicated Server, P2P etc.)
		BuildDropList();

		int itemIndex = 0;
		// A lobby value missing from the list falls back to the first item. That fallback is
		// pushed to the registry and the observer when this client may modify settings, so the
		// lobby stops holding an unlisted value.
		if (!this.itemDefinitions.Contains(itemDefinition))
		{
			itemDefinition = this.itemDefinitions[itemIndex];
			if (itemDefinition != null && this.settingObserver != null && this.settingObserver.CanModifyGameSettings(this.SettingDefinition))
			{
				if (this.SettingDefinition.SaveInRegistry)
				{
					Cyrotor.Unity.Framework.Application.Registry.SetValue<StaticString>(this.SettingDefinition.RegistryPath, itemDefinition.Name);
				}
				this.settingObserver.OnSettingModified(this.SettingDefinition, itemDefinition);
			}
		}
		else
		{
			itemIndex = this.itemDefinitions.IndexOf(itemDefinition);
			if (itemIndex < 0)
			{
				Gui.LogError("Could not find the setting value '{0}' in '{1}'", itemDefinition.Name, this.SettingDefinition.Name);
				itemIndex = 0;
			}
		}

		// Example: with items [Low, Medium, High] and lobby value Medium, the index is 1, and the
		// label key becomes "Setting" + setting name + "Medium".
		this.DropList.SelectedItem = itemIndex;

		// Refresh SettingItem-specific Title & Tooltip

		// Preprare Title and tooltip Keys
		string itemDefinitionFullName = "Setting" + SettingDefinition.Name + itemDefinitions[itemIndex].Name;

		// Title
		SelectedSettingItemLabel.Text = Gui.GetTitle(itemDefinitionFullName);

		// Tooltip
		CurrentSettingTooltip.Content = Gui.GetDescription(itemDefinitionFullName);
		CurrentSettingTooltip.DirtyTarget = true;
	}

	public override void ApplyRestrictions()
	{
		base.ApplyRestrictions();

		if (this.sessionService == null || this.sessionService.Target == null || this.sessionService.Target.Session == null || this.settingObserver == null)
		{
			return;
		}
		string value = this.sessionService.Target.Session.GetLobbyData<string>(this.SettingDefinition.LobbyDataName, default(string));
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		GameSettingDefinition.ItemDefinition itemDefinitionByName = this.SettingDefinition.GetItemDefinitionByName(value);
		// lobbyValueIndex is -1 when the lobby value is not in the list. Every item's enabled state is still
		// updated, but no correction happens.
		int lobbyValueIndex = this.itemDefinitions.IndexOf(itemDefinitionByName);
		// Enable flags are recomputed from disabledSettingItems on every call, so an item is
		// enabled again once the service stops listing it.
		for (int i = 0; i < this.itemDefinitions.Count; i++)
		{
			bool isEnabled = !this.disabledSettingItems.Contains(this.itemDefinitions[i]);
			this.DropList.EnableItem(i, isEnabled, false);
			// Example: the lobby value at index 2 is disabled and the nearest valid item is at
			// index 1. The drop list then selects 1 and the observer is told; nothing is written
			// to the registry here.
			if (i == lobbyValueIndex && !isEnabled)
			{
				GameSettingDefinition.ItemDefinition nearestValidSettingItem = this.SettingDefinition.GetNearestValidSettingItem(itemDefinitionByName, this.disabledSettingItems);
				if (nearestValidSettingItem != null)
				{
					// The index is taken only after the item is confirmed to be in
					// itemDefinitions; otherwise an error is logged and the selection stays.
					if (!this.itemDefinitions.Contains(nearestValidSettingItem))
					{
						Gui.LogError("Could not find the setting value '{0}' in '{1}'. The DLC restrictions associated to this value should be changed.", nearestValidSettingItem.Name, this.SettingDefinition.Name);
					}
					else
					{
						this.DropList.SelectedItem = this.itemDefinitions.IndexOf(nearestValidSettingItem);
						if (this.settingObserver != null)
						{
							this.settingObserver.OnSettingModified(this.SettingDefinition, nearestValidSettingItem);
						}
					}
				}
			}
		}
	}

	// - Private Functions

	private void BuildDropList()
	{
		// Clearing first keeps repeated builds from appending duplicates.
		this.itemDefinitions.Clear();

		List<string> labels = new List<string>();
		List<string> tooltips = new List<string>();
		List<bool> enables = new List<bool>();


		// Prepare localization keys
		string itemDefinitionKeyBase = "Setting" + this.SettingDefinition.Name;
		for (int i = 0; i < this.SettingDefinition.ItemDefinitions.Length; i++)
		{
			FailureInfo failureInfo;
			// labels, tooltips, enables and itemDefinitions all share the index order of ItemDefinitions,
			// which DropList.SelectedItem relies on.
			enables.Add(this.SettingDefinition.ItemDefinitions[i].IsValid(out failureInfo));
			
			// Item[i] fill up
			string itemDefinitionFullName = itemDefinitionKeyBase + this.SettingDefinition.ItemDefinitions[i].Name;
			// Each tooltip carries the item's description plus the failure info reported by
			// IsValid.
			labels.Add(Gui.GetTitle(itemDefinitionFullName));
			tooltips.Add(Gui.FormatFailureInfo(Gui.GetDescription(itemDefinitionFullName), failureInfo));
			this.itemDefinitions.Add(this.SettingDefinition.ItemDefinitions[i]);
		}
		this.DropList.SetLabels(labels);
		this.DropList.SetTooltips(tooltips);

		this.DropList.OnResetInteraction();
		// Items failing IsValid start disabled, and ApplyRestrictions may disable more afterwards.
		this.DropList.SetEnables(enables, true);
	}

	private void OnDropListSelectionCb(UnityEngine.GameObject obj = null)
	{
		GameSettingDefinition.ItemDefinition itemDefinitionByName = this.itemDefinitions[this.DropList.SelectedItem];
		// The picked item passes through the service's constraint check. A null correction, a
		// missing observer or no modify permission means nothing is saved or reported.
		GameSettingDefinition.ItemDefinition correctedSettingItemIfConstrainedByOthers = this.gameSettingService.Target.GetCorrectedSettingItemIfConstrainedByOthers(this.SettingDefinition, itemDefinitionByName);
		if (correctedSettingItemIfConstrainedByOthers != null && this.settingObserver != null && this.settingObserver.CanModifyGameSettings(this.SettingDefinition))
		{
			if (this.SettingDefinition.SaveInRegistry)
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue<StaticString>(this.SettingDefinition.RegistryPath, correctedSettingItemIfConstrainedByOthers.Name);
			}
			this.settingObserver.OnSettingModified(this.SettingDefinition, correctedSettingItemIfConstrainedByOthers);
		}
	}
}
