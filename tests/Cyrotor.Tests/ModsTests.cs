using System;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The runtime's modules: the local mods that the modding screen lists, activates and reloads the runtime with, and the
	// state of a module list (a saved game's, a lobby's) against the installed modules.
	[Collection("Unity frame loop")]
	public class ModsTests
	{
		const int MaximumFrames = 20000;

		// A mod dropped in the user's local mods folder (Community) is listed by the modding screen (the main menu's Mods), activated;
		// the runtime reloads with it, and a new game starts.
		[Fact]
		public void AModInTheLocalFolderIsListedActivatedAndTheRuntimeReloadsWithItThenAGameStarts()
		{
			// The user's folder, which the application's statics name.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EndlessSpace2Application).TypeHandle);
			string folder = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.GameDirectory, "Community", "TestMod");
			Directory.CreateDirectory(folder);
			File.WriteAllText(System.IO.Path.Combine(folder, "TestMod.xml"),
				"<Datatable><RuntimeModule Name=\"TestMod\" Type=\"Extension\"><Title>Test mod</Title><Description>A local mod.</Description><Plugins /></RuntimeModule></Datatable>");
			try
			{
				using (Definitions.ProgramRun program = new Definitions.ProgramRun())
				{
					int frames = 0;
					MainMenuTests.Click(MainMenuTests.MainMenu(ref frames), "MainMenuMods");
					ModdingScreen screen = Gui.GuiService.GetWindow<ModdingScreen>();
					PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
					AvailableModItem item = screen.AvailableModsPanel.AvailableModItemsTable.GetChildren<AvailableModItem>()
						.Single(modItem => (string)modItem.GuiModSlot.GuiMod.Name == "TestMod");
					item.ActivationToggle.State = true;
					screen.AvailableModsPanel.SendMessage("OnToggleActivationModItem", item.gameObject);
					screen.SendMessage("OnValidateCb");
					MessageBoxWindow box = Gui.GuiService.GetWindow<MessageBoxWindow>();
					PlayerLoop.Run(() => box.Visible || ++frames > MaximumFrames);
					box.SendMessage("OnValidateCb");

					IRuntimeService runtime = Services.GetService<IRuntimeService>();
					PlayerLoop.Run(() => (runtime.Runtime.RuntimeModules.Any(module => (string)module.Name == "TestMod")
						&& runtime.Runtime.FiniteStateMachine.CurrentState is RuntimeState_OutGame) || ++frames > MaximumFrames);
					Assert.Equal(new[] { "Cyrotor", "TestMod" }, runtime.Runtime.RuntimeModules.Select(module => (string)module.Name));
					GameClient client = program.NewSingleGame(MaximumFrames);
					Assert.IsType<GameClientState_Turn_Main>(client.CurrentState);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void AModuleListIsGreenWhenRunningYellowWhenAWorkshopItemIsMissingAndRedWhenALocalModIs()
		{
			using (new Definitions.ProgramRun())
			{
				int frames = 0;
				PlayerLoop.Run(() => Services.GetService<IRuntimeService>()?.Runtime?.FiniteStateMachine.CurrentState is RuntimeState_OutGame || ++frames > MaximumFrames);
				IRuntimeModuleSubscriptionService subscriptions = Services.GetService<IRuntimeModuleSubscriptionService>();
				string[] workshop, local;

				Assert.Equal(RuntimeModuleConfigurationState.Green, subscriptions.GetRuntimeModuleListState(new[] { "Cyrotor" }, out workshop, out local));
				Assert.Equal(RuntimeModuleConfigurationState.Yellow, subscriptions.GetRuntimeModuleListState(new[] { "Cyrotor", "Workshop-42" }, out workshop, out local));
				Assert.Equal(new[] { "Workshop-42" }, workshop);
				Assert.Empty(local);
				Assert.Equal(RuntimeModuleConfigurationState.Red, subscriptions.GetRuntimeModuleListState(new[] { "Cyrotor", "Missing" }, out workshop, out local));
				Assert.Equal(new[] { "Missing" }, local);
				// While Steam is not running nothing can be subscribed to.
				subscriptions.Subscribe(42);
				Assert.False(subscriptions.IsSubscribed(42));
			}
		}
	}
}
