using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Manpower: the military screen, opened from the control banner, shows its manpower side panel, whose enroll button (OrderEnroll)
	// turns the empire's colonies' growth and its empire points into manpower; an empire that can't pay the empire points is refused.
	// Its upgrade button shows the troop management window, which buys a troop type's upgrade and redistributes the troops' weight.
	[Collection("Unity frame loop")]
	public class ManpowerTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;

		[Fact]
		public void AnEnrollmentAddsManpowerForEmpirePointsThatAnEmpireWithoutThemIsRefused()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				Assert.Equal(0f, empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock));
				// The military screen, opened through the control banner's toggle, shows the manpower side panel, whose enroll button
				// an empire without empire points can't use; the order is refused.
				int frames = 0;
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				MilitaryScreen screen = Gui.GuiService.GetWindow<MilitaryScreen>();
				Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true).Single(item => item.Screen == screen)
					.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				MilitaryManPowerSidePanel panel = Gui.GuiService.GetWindow<SidePanelsWindow>().GetComponentsInChildren<MilitaryManPowerSidePanel>().Single();
				Assert.False(panel.EnrollButton.Enable);
				PostOrderResponse? response = null;
				player.PostOrder(new OrderEnroll(empire.Index), (sender, e) => response = e.Result);
				frames = 0;
				PlayerLoop.Run(() => response != null || ++frames > OrderFrames);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);

				// A turn later the empire holds empire points: the panel's enroll button turns the colonies' growth and 2 empire points
				// into manpower.
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				frames = 0;
				PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.True(panel.EnrollButton.Enable);
				float manpower = empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
				float empirePoints = empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock);
				panel.SendMessage("OnEnrollButtonClickCb", null);
				frames = 0;
				PlayerLoop.Run(() => empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock) != manpower || ++frames > OrderFrames);
				Assert.Equal(manpower + 10f, empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock));
				Assert.Equal(empirePoints - 2f, empire.GetPropertyValue(SimulationProperties.Empire.EmpireEmpirePointStock));

				// The panel's upgrade button shows the troop management window, where the player picks the infantry's first upgrade and
				// validates: the empire pays it and takes its descriptor.
				panel.SendMessage("OnUpgradeButtonClickCb", null);
				GroundTroopManagementModalWindow window = Gui.GuiService.GetWindow<GroundTroopManagementModalWindow>();
				Assert.True(window.Visible);
				GroundTroopUpgrade upgrade = window.GetComponentsInChildren<GroundTroopUpgrade>().Single(item => item.UpgradeName == "ManpowerUpgradeInfantry1");
				Assert.Equal(GroundTroopUpgrade.State.Available, upgrade.CurrentState);
				upgrade.Toggle.State = true;
				upgrade.SendMessage("OnToggledCb", null);
				Assert.True(window.HasUpgradePicked);
				Assert.True(window.ValidateButton.Enable);
				float money = empire.GetPropertyValue("EmpireMoneyStock");
				float health = empire.GetPropertyValue("InfantryMaxHealth");
				window.SendMessage("OnValidateCb");
				frames = 0;
				PlayerLoop.Run(() => empire.SimulationObject.Tags.Contains("ManpowerUpgradeInfantry1") || ++frames > OrderFrames);
				Assert.True(empire.SimulationObject.Tags.Contains("ManpowerUpgradeInfantry1"));
				Assert.Equal(money - 10f, empire.GetPropertyValue("EmpireMoneyStock"));
				Assert.Equal(health + 1f, empire.GetPropertyValue("InfantryMaxHealth"));
				Assert.False(window.Visible);

				// Shown again, the window's tank line takes a share of the troops' weight from the infantry's (its plus button); validated,
				// the empire pays the tanks' weight cost in manpower and its troops are tanks.
				panel.SendMessage("OnUpgradeButtonClickCb", null);
				Assert.True(window.Visible);
				GroundTroopRepartiter tanks = window.GetComponentsInChildren<GroundTroopRepartiter>().Single(item => item.TroopType == GroundBattleTroopType.Tank);
				Assert.True(tanks.PlusButton.Enable);
				tanks.SendMessage("OnPlusButtonCb", null);
				Assert.True(window.HasRedistribution);
				Assert.True(window.ValidateButton.Enable);
				manpower = empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
				window.SendMessage("OnValidateCb");
				frames = 0;
				PlayerLoop.Run(() => empire.GetPropertyValue("TankManpowerWeight") != 0f || ++frames > OrderFrames);
				Assert.Equal(1f, empire.GetPropertyValue("TankManpowerWeight"));
				Assert.Equal(0f, empire.GetPropertyValue("InfantryManpowerWeight"));
				Assert.Equal(1f, empire.GetPropertyValue("TotalManpowerWeight"));
				Assert.Equal(manpower - 2f, empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock));
			}
		}
	}
}
