/*
 * Binds one sub-entry of the main menu to its button, choosing title, tooltip, enabled and visible
 * state by entry name, then loads a small icon. Some names get extra checks. The last-save entry
 * checks the latest save against the mod setup and preferences. Introduction and quick start hide
 * on a first play, and quick start lists the last used settings from the registry. The
 * last-mod-configuration entry shows only when the stored mod list differs from the running one.
 * Clicks go to the screen stored by Bind, which BindToCircles also reads.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class MainMenuSubItem : GuiBehaviour
{
	public MainMenuScreenGuiElement.MainMenuSubEntry MainMenuSubEntry { get; private set; }

	public void Bind(MainMenuScreenGuiElement.MainMenuSubEntry mainMenuSubEntry, MainMenuScreen mainMenuScreen)
	{
		this.MainMenuSubEntry = mainMenuSubEntry;
		this.mainMenuScreen = mainMenuScreen;
		if (!mainMenuSubEntry.Colored)
		{
			this.IconImage.TintColor = Color.white;
			Color treeGoldOnBlack = Gui.GetColor("ColorMiscInteractiveText");
			this.IconImage.TintColor = treeGoldOnBlack;
		}
		// This is the starting enabled state. The last-save and mod-configuration branches below
		// may override it.
		base.AgeTransform.Enable = mainMenuSubEntry.Enabled;
		if (mainMenuSubEntry.Name == "MainMenuLoadLastSave")
		{
			GameSaveDescriptor lastSave = MainMenuScreen.GetLastSave();
			if (lastSave != null)
			{
				RuntimeModuleConfigurationState modConfigurationState = GuiMod.GetModConfigurationState(lastSave.RuntimeModules);
				// Any mod configuration state other than the default counts as a failure. The
				// checks below each replace the reason, so the last failing one decides the
				// tooltip text.
				StaticString x = (modConfigurationState != default(RuntimeModuleConfigurationState)) ? FailureFlags.ModConfigurationInvalid : null;
				// The title is formatted with the save's title, its turn plus one and its date.
				this.TitleLabel.Text = Gui.Localize(Gui.GetTitle(mainMenuSubEntry.Name), lastSave.LocalizedTitle, lastSave.TurnPlusOne, lastSave.DateTime);
				if (!Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools && lastSave.EnableModdingTools)
				{
					x = FailureFlags.RequiresModdingTools;
				}
				if (!Cyrotor.Unity.Framework.Application.Preferences.EnableMultiplayer && lastSave.GameSaveSessionDescriptor.SessionMode != SessionMode.Single)
				{
					x = FailureFlags.IncompatibleWithModdingTools;
				}
				// A null reason means every check passed.
				if (x == null)
				{
					base.AgeTransform.Enable = true;
					this.Tooltip.Content = Gui.GetLocalizedDescription(MainMenuSubEntry.Name);
				}
				else
				{
					base.AgeTransform.Enable = false;
					this.Tooltip.Content = Gui.FormatFailure(Gui.GetDescription(MainMenuSubEntry.Name), x, null, null, null);
				}
			}
			else
			{
				// With no save, a dedicated title and description replace the entry's own, and the
				// item is disabled.
				this.TitleLabel.Text = Gui.GetTitle("MainMenuLoadLastSaveNoSave");
				this.Tooltip.Content = Gui.GetDescription("MainMenuLoadLastSaveNoSave");
				base.AgeTransform.Enable = false;
			}
		}
		else if (mainMenuSubEntry.Name == "MainMenuIntroduction")
		{
			// On a first play the entry is only hidden; its title and tooltip are not set.
			if (TutorialManager.IsPlayingForTheFirstTime())
			{
				base.AgeTransform.Visible = false;
			}
			else
			{
				base.AgeTransform.Visible = true;
				this.TitleLabel.Text = Gui.GetTitle(MainMenuSubEntry.Name);
				this.Tooltip.Content = Gui.GetDescription(MainMenuSubEntry.Name);
			}
		}
		else if (mainMenuSubEntry.Name == "MainMenuQuickStart")
		{
			if (TutorialManager.IsPlayingForTheFirstTime())
			{
				base.AgeTransform.Visible = false;
			}
			else
			{
				base.AgeTransform.Visible = true;
				this.TitleLabel.Text = Gui.GetTitle(MainMenuSubEntry.Name);
				this.Tooltip.Content = Gui.GetLocalizedDescription(MainMenuSubEntry.Name);
				string lastPlayedFaction = string.Empty;
				// Settings are appended only when a last played faction was stored. A faction with
				// no wrapper falls back to the localized unknown-empire title.
				if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue<string>(EndlessSpace2Application.Registers.LastPlayedFaction, out lastPlayedFaction))
				{
					GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(lastPlayedFaction, false);
					string factionTitle = (guiFaction != null) ? guiFaction.Title : Gui.Localize("%EmpireUnknownTitle");
					this.Tooltip.Content += string.Format("\n- {0}: {1}", Gui.Localize("%NewGameEmpireSlotTitle"), Gui.HighlightText(factionTitle));
					this.AddLastPlayedSettingToTooltip(EndlessSpace2Application.Registers.LastPlayedCompetitorCount, "SettingCompetitorCount");
					this.AddLastPlayedSettingToTooltip(EndlessSpace2Application.Registers.LastPlayedGameSpeed, "SettingGameSpeed");
					this.AddLastPlayedSettingToTooltip(EndlessSpace2Application.Registers.LastPlayedGameDifficulty, "SettingGameDifficulty");
					this.AddLastPlayedSettingToTooltip(EndlessSpace2Application.Registers.LastPlayedGalaxyShape, "SettingGalaxyShape");
					this.AddLastPlayedSettingToTooltip(EndlessSpace2Application.Registers.LastPlayedGalaxySize, "SettingGalaxySize");
				}
			}
		}
		else if (mainMenuSubEntry.Name == "MainMenuLastModConfiguration")
		{
			IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
			string lastModConfigurationUrl;
			if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue<string>(EndlessSpace2Application.Registers.LastModConfigurationUrl, out lastModConfigurationUrl))
			{
				RuntimeModuleConfiguration[] storedConfiguration = runtimeService.ParseModConfigurationUrl(lastModConfigurationUrl);
				bool configurationDiffers = false;
				// The lists differ if their lengths differ or any module name at the same index
				// differs. Order counts, so the same modules in another order also differ.
				if (storedConfiguration.Length != runtimeService.Runtime.Configuration.Length)
				{
					configurationDiffers = true;
				}
				else
				{
					for (int i = 0; i < storedConfiguration.Length; i++)
					{
						if (storedConfiguration[i].ModuleName != runtimeService.Runtime.Configuration[i].ModuleName)
						{
							configurationDiffers = true;
							break;
						}
					}
				}
				if (configurationDiffers)
				{
					base.AgeTransform.Visible = true;
					string[] moduleNames = new string[storedConfiguration.Length];
					for (int j = 0; j < moduleNames.Length; j++)
					{
						moduleNames[j] = storedConfiguration[j].ModuleName;
					}
					IRuntimeModuleSubscriptionService subscriptionService = Services.GetService<IRuntimeModuleSubscriptionService>();
					string[] missingWorkshopItems;
					string[] missingNonWorkshopItems;
					RuntimeModuleConfigurationState runtimeModuleListState = subscriptionService.GetRuntimeModuleListState(moduleNames, out missingWorkshopItems, out missingNonWorkshopItems);
					// The entry is enabled only when the list state is not Red and no workshop or
					// non-workshop module is missing.
					base.AgeTransform.Enable = (runtimeModuleListState != RuntimeModuleConfigurationState.Red && missingWorkshopItems.Length == 0 && missingNonWorkshopItems.Length == 0);
					this.TitleLabel.Text = Gui.GetTitle(MainMenuSubEntry.Name);
					this.Tooltip.Content = Gui.Localize(Gui.GetDescription(MainMenuSubEntry.Name), GuiMod.FormatRequiredMods(moduleNames, true));
				}
				else
				{
					// The entry is hidden when the stored list matches the running one, and also
					// when no URL was stored.
					base.AgeTransform.Visible = false;
				}
			}
			else
			{
				base.AgeTransform.Visible = false;
			}
		}
		else
		{
			this.TitleLabel.Text = Gui.GetTitle(MainMenuSubEntry.Name);
			this.Tooltip.Content = Gui.GetDescription(MainMenuSubEntry.Name);
		}
		// Every branch reaches this point, hidden ones included, so the icon is set in all cases.
		Texture2D defaultTexture = AgeManager.Instance.FindDynamicTexture("MainMenuDefaultSmall", false, false);
		this.IconImage.Image = Gui.GetTexture(MainMenuSubEntry.Name, Gui.ImageSize.Small, defaultTexture);
	}

	public void Unbind()
	{
		this.MainMenuSubEntry = null;
		this.mainMenuScreen = null;
	}

	public void BindToCircles()
	{
		OutGameCircleXConstrained component = base.GetComponent<OutGameCircleXConstrained>();
		if (component != null)
		{
			// Sub-items follow the screen's last circle, while top-level items use the first.
			component.Circle = this.mainMenuScreen.Circles[this.mainMenuScreen.Circles.Length - 1];
		}
	}

	/// <summary>
	/// One tooltip line is appended only when the registry holds the setting. The value's title key
	/// is the setting name followed by the stored value; for example, SettingGameSpeed with Normal
	/// looks up SettingGameSpeedNormal.
	/// </summary>
	private void AddLastPlayedSettingToTooltip(StaticString settingRegistry, string settingName)
	{
		string storedValue = string.Empty;
		if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue<string>(settingRegistry, out storedValue))
		{
			string settingTitle = Gui.GetLocalizedTitle(settingName);
			string valueTitle = Gui.HighlightText(Gui.GetLocalizedTitle(settingName + storedValue));
			this.Tooltip.Content += string.Format("\n- {0}: {1}", settingTitle, valueTitle);
		}
	}

	private void OnClickCb(GameObject obj = null)
	{
		if (this.mainMenuScreen != null)
		{
			// As with top-level items, the handler is OnClick plus the sub-entry name, and a
			// missing handler is not an error.
			this.mainMenuScreen.gameObject.SendMessage("OnClick" + this.MainMenuSubEntry.Name, SendMessageOptions.DontRequireReceiver);
		}
	}

	public AgeControlButton Button;

	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveImage IconImage;

	public AgeTooltip Tooltip;

	private MainMenuScreen mainMenuScreen;
}
