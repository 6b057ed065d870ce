using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The options window of the main menu's Settings: what its tabs' items change and Apply keeps is in the user's registry,
	// which the next start reads back; Cancel puts the options back. Each test leaves the user's registry file as it found it.
	[Collection("Unity frame loop")]
	public class OptionsTests
	{
		const int MaximumFrames = 3000;

		[Fact]
		public void OptionsAppliedInTheWindowAreReadBackAfterTheMainSceneStartsAgain()
		{
			KeepingTheUserRegistry(() =>
			{
				var f9 = new KeyCombination(new List<KeyCode> { KeyCode.F9 });
				using (new Definitions.ProgramRun())
				{
					OptionsModalWindow window = OpenOptions();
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

				using (new Definitions.ProgramRun())
				{
					OpenOptions();
					Assert.False(Services.GetService<IGameplayOptionsService>().DisplaySubtitles);
					Assert.Equal("Compact", Services.GetService<IGuiOptionsService>().TooltipDetail);
					Assert.Equal(f9, Services.GetService<IInputOptionsService>().InputBindingsEndTurn.PrimaryKeyCombination);
				}
			});
		}

		[Fact]
		public void CancelPutsBackTheOptionsChangedInTheWindow()
		{
			KeepingTheUserRegistry(() =>
			{
				using (new Definitions.ProgramRun())
				{
					OptionsModalWindow window = OpenOptions();
					OptionCheckboxItem subtitles = Item<OptionCheckboxItem>(window, "DisplaySubtitles");
					subtitles.Toggle.State = false;
					subtitles.SendMessage("OnSwitchCb", subtitles.Toggle.gameObject);
					Assert.False(Services.GetService<IGameplayOptionsService>().DisplaySubtitles);

					// Cancel asks whether to leave without applying; the player confirms.
					window.SendMessage("OnCancelCb");
					MessageBoxWindow messageBox = Services.GetService<IGuiService>().GetWindow<MessageBoxWindow>();
					int frames = 0;
					PlayerLoop.Run(() => messageBox.Visible || ++frames > MaximumFrames);
					messageBox.SendMessage("OnValidateCb");
					PlayerLoop.Run(() => !window.Visible || ++frames > MaximumFrames);

					Assert.False(window.Visible);
					Assert.True(Services.GetService<IGameplayOptionsService>().DisplaySubtitles);
				}
			});
		}

		// The main menu's Settings, once the main menu shows: the options window, shown.
		static OptionsModalWindow OpenOptions()
		{
			int frames = 0;
			Func<IGuiService> gui = () => Services.GetService<IGuiService>();
			PlayerLoop.Run(() => gui()?.GetWindow<MainMenuScreen>(false)?.Visible == true || ++frames > MaximumFrames);
			gui().GetWindow<MainMenuScreen>().SendMessage("OnClickMainMenuSettings");
			OptionsModalWindow window = gui().GetWindow<OptionsModalWindow>();
			PlayerLoop.Run(() => window.Visible || ++frames > MaximumFrames);
			Assert.True(window.Visible);
			return window;
		}

		static T Item<T>(OptionsModalWindow window, string option) where T : OptionItem =>
			window.TabPanelsContainer.GetComponentsInChildren<T>(true).Single(item => item.Option.PropertyName == option);

		// The user's registry file (the one the start imports) as it was before the test, whatever the test's runs saved.
		static void KeepingTheUserRegistry(Action test)
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EndlessSpace2Application).TypeHandle);
			string path = Cyrotor.Unity.Framework.Application.RegistryPath;
			byte[] registry = File.Exists(path) ? File.ReadAllBytes(path) : null;
			try
			{
				test();
			}
			finally
			{
				if (registry != null)
					File.WriteAllBytes(path, registry);
				else
					File.Delete(path);
			}
		}
	}
}
