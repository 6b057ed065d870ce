using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The options window of the main menu's Settings: what its tabs' items change and Apply keeps is in the user's registry,
	// which the next start reads back; Cancel puts the options back.
	[Collection("Unity frame loop")]
	public class OptionsTests
	{
		const int MaximumFrames = 3000;

		[Fact]
		public void OptionsAppliedInTheWindowAreReadBackAfterTheMainSceneStartsAgain()
		{
			var f9 = new KeyCombination(new List<KeyCode> { KeyCode.F9 });
			using (new Definitions.ProgramRun(keepsSavedRegistry: true))
			{
				// Each change through its tab's item, as its control sends it: the battles' film grain and the subtitles' checkboxes
				// unticked, the tooltips' detail picked in its drop list (Compact), and F9 pressed in the end turn's binding field.
				OptionsModalWindow window = OpenOptions();
				window.OpenCategory("Video");
				OptionCheckboxItem filmGrain = Item<OptionCheckboxItem>(window, "BattleFilmGrain");
				filmGrain.Toggle.State = false;
				filmGrain.SendMessage("OnSwitchCb", filmGrain.Toggle.gameObject);
				window.OpenCategory("Gameplay");
				OptionCheckboxItem subtitles = Item<OptionCheckboxItem>(window, "DisplaySubtitles");
				subtitles.Toggle.State = false;
				subtitles.SendMessage("OnSwitchCb", subtitles.Toggle.gameObject);
				window.OpenCategory("Gui");
				OptionDropListItem tooltipDetail = Item<OptionDropListItem>(window, "TooltipDetail");
				tooltipDetail.DropList.SelectedItem = 0;
				tooltipDetail.SendMessage("OnEntrySelectedCb", tooltipDetail.DropList.gameObject);
				window.OpenCategory("Controls");
				OptionKeyMappingItem endTurn = Item<OptionKeyMappingItem>(window, "InputBindingsEndTurn");
				endTurn.SendMessage("OnGainFocusCb", endTurn.PrimaryKeyBindingField.gameObject);
				endTurn.PrimaryKeyBindingField.KeyCombination = f9;
				endTurn.SendMessage("OnLoseFocusCb", endTurn.PrimaryKeyBindingField.gameObject);

				Assert.True(window.ApplyButton.AgeTransform.Enable);
				window.SendMessage("OnApplyCb");
				int frames = 0;
				PlayerLoop.Run(() => !window.Visible || ++frames > MaximumFrames);
				Assert.False(window.Visible);
			}

			// The main scene started again reads them from the registry that the first run's quit saved.
			using (new Definitions.ProgramRun())
			{
				OpenOptions();
				Assert.False(Services.GetService<Cyrotor.Unity.Video.IVideoOptionsService>().BattleFilmGrain);
				Assert.False(Services.GetService<IGameplayOptionsService>().DisplaySubtitles);
				Assert.Equal("Compact", Services.GetService<IGuiOptionsService>().TooltipDetail);
				Assert.Equal(f9, Services.GetService<IInputOptionsService>().InputBindingsEndTurn.PrimaryKeyCombination);
			}
		}

		[Fact]
		public void CancelPutsBackTheOptionsChangedInTheWindow()
		{
			using (new Definitions.ProgramRun())
			{
				OptionsModalWindow window = OpenOptions();
				OptionCheckboxItem subtitles = Item<OptionCheckboxItem>(window, "DisplaySubtitles");
				subtitles.Toggle.State = false;
				subtitles.SendMessage("OnSwitchCb", subtitles.Toggle.gameObject);
				Assert.False(Services.GetService<IGameplayOptionsService>().DisplaySubtitles);

				// Cancel asks whether to leave without applying; the player confirms.
				var errors = new List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				window.SendMessage("OnCancelCb");
				MessageBoxWindow messageBox = Services.GetService<IGuiService>().GetWindow<MessageBoxWindow>();
				int frames = 0;
				PlayerLoop.Run(() => messageBox.Visible || ++frames > MaximumFrames);
				messageBox.SendMessage("OnValidateCb");
				PlayerLoop.Run(() => !window.Visible || ++frames > MaximumFrames);
				UnityEngine.Application.logMessageReceived -= listener;

				Assert.Empty(errors);
				Assert.False(window.Visible);
				Assert.True(Services.GetService<IGameplayOptionsService>().DisplaySubtitles);
			}
		}

		[Fact]
		public void AKeyTakenFromAnotherActionLeavesThatAction()
		{
			var f1 = new KeyCombination(new List<KeyCode> { KeyCode.F1 });
			using (new Definitions.ProgramRun())
			{
				// F1, the empire screen's key, pressed in the end turn's binding field; the player confirms taking it.
				OptionsModalWindow window = OpenOptions();
				window.OpenCategory("Controls");
				OptionKeyMappingItem endTurn = Item<OptionKeyMappingItem>(window, "InputBindingsEndTurn");
				endTurn.SendMessage("OnGainFocusCb", endTurn.PrimaryKeyBindingField.gameObject);
				endTurn.PrimaryKeyBindingField.KeyCombination = f1;
				endTurn.SendMessage("OnLoseFocusCb", endTurn.PrimaryKeyBindingField.gameObject);
				MessageBoxWindow messageBox = Services.GetService<IGuiService>().GetWindow<MessageBoxWindow>();
				int frames = 0;
				PlayerLoop.Run(() => messageBox.Visible || ++frames > MaximumFrames);
				messageBox.SendMessage("OnValidateCb");

				IInputOptionsService input = Services.GetService<IInputOptionsService>();
				Assert.Equal(f1, input.InputBindingsEndTurn.PrimaryKeyCombination);
				Assert.Equal(KeyCombination.None, input.InputBindingsEmpireScreen.PrimaryKeyCombination);
				Assert.Equal(KeyCombination.None, input.InputBindingsEmpireScreen.SecondaryKeyCombination);
			}
		}

		// The main menu's Settings entry, once the main menu shows its entries and the out-game view's scene has loaded: the options
		// window, shown.
		static OptionsModalWindow OpenOptions()
		{
			int frames = 0;
			Func<IGuiService> gui = () => Services.GetService<IGuiService>();
			Func<MainMenuItem> settings = () => gui()?.GetWindow<MainMenuScreen>(false)?.MainMenuItemsContainer.GetChildren<MainMenuItem>()
				.SingleOrDefault(item => item.MainMenuEntry.Name == "MainMenuSettings");
			PlayerLoop.Run(() => (settings() != null && Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView is OutGameView view && view.IsSceneLoaded)
				|| ++frames > MaximumFrames);
			settings().SendMessage("OnClickCb");
			OptionsModalWindow window = gui().GetWindow<OptionsModalWindow>();
			PlayerLoop.Run(() => window.Visible || ++frames > MaximumFrames);
			Assert.True(window.Visible);
			return window;
		}

		static T Item<T>(OptionsModalWindow window, string option) where T : OptionItem =>
			window.TabPanelsContainer.GetComponentsInChildren<T>(true).Single(item => item.Option.PropertyName == option);
	}
}
