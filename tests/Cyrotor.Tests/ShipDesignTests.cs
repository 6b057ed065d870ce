using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Ship design: the military screen, opened from the control banner, lists the empire's designs; its design window creates
	// one with a module placed, and a design is deleted from the screen; a design queued in the home system is built into its
	// hangar, whose ship joins a new fleet there.
	[Collection("Unity frame loop")]
	public class ShipDesignTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;

		[Fact]
		public void TheDesignWindowCreatesADesignThatTheMilitaryScreenListsTheScreenDeletesAnotherAndTheHomeSystemBuildsItIntoAFleet()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				MilitaryScreen screen = OpenMilitaryScreen(program);
				DepartmentOfDefense defense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
				ShipDesign starting = defense.AvailableShipDesigns.Single(design => design.DefaultName == "ShipDesignAttack01Sophons");
				Assert.Contains(Listed(screen), design => design.ShipDesign == starting);

				ShipDesignEditionPanel panel = ShowDesignWindow(screen);
				panel.HullDropList.SelectedItem = 1;
				panel.SendMessage("OnHullDropListSelectionCb", null);
				PlayerLoop.RunFrame();
				Name(panel, "Picket");
				panel.ModulesTable.GetChildren<ShipDesignModuleItem>(true).First().OnDoubleClickCb();
				Assert.NotNull(Assert.Single(panel.GuiShipDesign.ShipDesign.Layout.Slots).ModuleDefinition);
				ShipDesignModalWindow window = Gui.GuiService.GetWindow<ShipDesignModalWindow>();
				PlayerLoop.RunFrame();
				Assert.True(window.CreateDesignButton.Enable);
				window.SendMessage("OnCreateDesignCb", null);
				int frames = 0;
				PlayerLoop.Run(() => Listed(screen).Any(design => design.ShipDesign.UserName == "Picket") || ++frames > OrderFrames);
				ShipDesign created = defense.AvailableShipDesigns.Single(design => design.UserName == "Picket");
				Assert.NotNull(created.Layout.Slots[0].ModuleDefinition);
				Assert.False(window.Visible);

				screen.ShipDesignsPanel.SelectedGuiShipDesign = Listed(screen).Single(design => design.ShipDesign == starting);
				screen.ShipDesignsPanel.SendMessage("OnDeleteShipDesignCb", null);
				Gui.GuiService.GetWindow<MessageBoxWindow>().SendMessage("OnValidateCb");
				frames = 0;
				PlayerLoop.Run(() => !defense.AvailableShipDesigns.Contains(starting) || ++frames > OrderFrames);
				Assert.DoesNotContain(starting, defense.AvailableShipDesigns);
				Assert.Contains(created, defense.AvailableShipDesigns);
				PlayerLoop.RunFrame();
				Assert.DoesNotContain(Listed(screen), design => design.ShipDesign == starting);
				Assert.Contains(Listed(screen), design => design.ShipDesign == created);

				// The design is queued in the home system from its star system screen, built as the turns end into the system's
				// hangar, and the hangar panel's create button makes a fleet of its ship there.
				ColonizedStarSystem home = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				ConstructionQueue queue = Gui.PlayerEmpire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(home);
				Gui.GuiService.HideWindow(screen);
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				StarSystemScreen systemScreen = Gui.GuiService.GetWindow<StarSystemScreen>();
				frames = 0;
				PlayerLoop.Run(() => systemScreen.Visible || ++frames > OrderFrames);
				systemScreen.GetComponentsInChildren<StarSystemConstructibleItem>()
					.Single(item => item.GuiConstructible != null && item.GuiConstructible.Constructible == created).SendMessage("OnClickCb", null);
				frames = 0;
				PlayerLoop.Run(() => queue.Length > 0 || ++frames > OrderFrames);
				Assert.Equal(created, queue.Peek().ConstructibleElement);
				Hangar hangar = defense.GetHangar(home);
				GameClient client = program.Client;
				// Its hull's cost, 8 of the system's production (4 a turn), takes two turns.
				for (int turn = 1; turn <= 2; turn++)
				{
					Assert.Empty(hangar.Ships);
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}
				Ship ship = Assert.Single(hangar.Ships);
				Assert.Equal(created, ship.ShipDesign);
				StarSystemHangarPanel hangarPanel = systemScreen.GetComponentInChildren<StarSystemHangarPanel>(true);
				hangarPanel.SendMessage("OnSelectAllCb", null);
				hangarPanel.SendMessage("OnCreateCb", null);
				frames = 0;
				PlayerLoop.Run(() => hangar.Ships.Count == 0 || ++frames > OrderFrames);
				Fleet fleet = Assert.Single(defense.Fleets, item => item.Ships.Contains(ship));
				Assert.Equal(home.NodePosition, fleet.Position.NodePosition);
			}
		}

		[Fact]
		public void ADesignWithNoHullIsRefused()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				ShipDesignEditionPanel panel = ShowDesignWindow(OpenMilitaryScreen(program));
				Name(panel, "Hulless");
				ShipDesignModalWindow window = Gui.GuiService.GetWindow<ShipDesignModalWindow>();
				PlayerLoop.RunFrame();
				Assert.False(window.CreateDesignButton.Enable);
				// The order that the create button posts refuses the design.
				Assert.Throws<Cyrotor.Diagnostics.Exception>(() => new OrderCreateShipDesign(Gui.PlayerEmpire.Index, panel.GuiShipDesign.ShipDesign));
			}
		}

		[Fact]
		public void TheOrderThatCreatesAFleetFromADesignsNameBuildsItsShipsThere()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				DepartmentOfDefense defense = ((Empire)player.Empire).GetAgency<DepartmentOfDefense>();
				Fleet starting = Assert.Single(defense.Fleets);
				PostOrderResponse? response = null;
				player.PostOrder(new OrderCreateFleetFromShipDesignName(player.Empire.Index, starting.Position.NodePosition,
					new System.Collections.Generic.Dictionary<StaticString, int> { ["ShipDesignAttack01Sophons"] = 2 }), (sender, e) => response = e.Result);
				int frames = 0;
				PlayerLoop.Run(() => response != null || ++frames > OrderFrames);
				Assert.Equal(PostOrderResponse.Processed, response);
				Fleet fleet = Assert.Single(defense.Fleets, item => item != starting);
				Assert.Equal(starting.Position.NodePosition, fleet.Position.NodePosition);
				Assert.Equal(2, fleet.Ships.Count(ship => ship.ShipDesign.DefaultName == "ShipDesignAttack01Sophons"));
			}
		}

		// A new single game, its military screen opened through the control banner's toggle as the player opens it.
		static MilitaryScreen OpenMilitaryScreen(Definitions.ProgramRun program)
		{
			program.NewSingleGame(MaximumFrames);
			int frames = 0;
			PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
			MilitaryScreen screen = Gui.GuiService.GetWindow<MilitaryScreen>();
			ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true)
				.Single(item => item.Screen == screen);
			toggle.SendMessage("OnToggleCb", null);
			PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
			PlayerLoop.RunFrame();
			Assert.True(screen.Visible);
			return screen;
		}

		// The design window shown by the screen's create button, with its hull chosen: its edition panel.
		static ShipDesignEditionPanel ShowDesignWindow(MilitaryScreen screen)
		{
			screen.ShipDesignsPanel.SendMessage("OnCreateShipDesignCb", null);
			ShipDesignModalWindow window = Gui.GuiService.GetWindow<ShipDesignModalWindow>();
			Assert.True(window.Visible);
			return window.GetComponentInChildren<ShipDesignEditionPanel>();
		}

		// The name typed in the design window's name field, which then loses the focus.
		static void Name(ShipDesignEditionPanel panel, string name)
		{
			panel.NameTextField.ReplaceInputText(name);
			panel.SendMessage("OnNameTextFieldChangeCb", null);
			panel.SendMessage("OnNameTextFieldLoseFocusCb", null);
		}

		// The designs that the screen's list shows.
		static GuiShipDesign[] Listed(MilitaryScreen screen) =>
			screen.ShipDesignsPanel.ShipDesignItemsTable.GetChildren<ShipDesignItem>(true).Where(item => item.GuiShipDesign != null).Select(item => item.GuiShipDesign).ToArray();
	}
}
