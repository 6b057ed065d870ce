using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The debug windows: with --enablemoddingtools, Shift+F1 (DebugUIToggle) shows the debug overlay, its main menu of debug windows
	// and the debug keys' window; the give-resources key (Shift+F2, GuiManager) gives the player's empire money.
	[Collection("Unity frame loop")]
	public class DebugWindowsTests
	{
		const int MaximumFrames = 20000;

		// Shift+F1, as the toggle hands it on: the controller, which deactivates itself while hidden, is woken to show or hide.
		static void ShiftF1(bool show)
		{
			Object.FindObjectOfType<DebugUIToggle>().Controller.gameObject.SetActive(true);
			DebugUIController.RequestShow = show;
			DebugUIController.RequestHide = !show;
			PlayerLoop.RunFrame();
		}

		[Fact]
		public void WithModdingToolsShiftF1ShowsTheDebugWindowsAndTheGiveResourcesKeyAddsMoney()
		{
			Definitions.CommandLine("--enablemoddingtools");
			try
			{
				using (Definitions.ProgramRun program = new Definitions.ProgramRun())
				{
					program.NewSingleGame(MaximumFrames);
					int frames = 0;
					PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
					Assert.False(DebugUIController.IsVisible);
					ShiftF1(true);
					Assert.True(DebugUIController.IsVisible);
					DebugUIToggle toggle = Object.FindObjectOfType<DebugUIToggle>();
					Assert.True(toggle.Controller.MainMenu.IsVisible);
					Assert.NotNull(toggle.Controller.MainMenu.GetComponentInChildren<DebugUIWindow_Resources>());
					Assert.True(Gui.GuiService.GetWindow<DebugUIGlobalButtonWindow>(false).Visible);

					// While the overlay shows, its keys' window takes every key; hidden again, the give-resources key reaches the GUI.
					ShiftF1(false);
					Assert.False(DebugUIController.IsVisible);
					Assert.False(Gui.GuiService.GetWindow<DebugUIGlobalButtonWindow>(false).Visible);

					Empire empire = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
					DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
					Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float money));
					Assert.True(((GuiManager)Gui.GuiService).HandleInput(InputAction.DebugGiveResources));
					float moneyAfter = money;
					PlayerLoop.Run(() => (treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out moneyAfter)
						&& moneyAfter != money) || ++frames > MaximumFrames);
					Assert.Equal(money + 200000f, moneyAfter);
				}
			}
			finally
			{
				Definitions.CommandLine();
			}
		}
	}
}
