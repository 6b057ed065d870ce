using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Heroes: the empire screen, opened with its key and from the control banner, lists the empire's systems; the academy, once
	// discovered, fills its gauge over turns and offers a hero, whom the player recruits in the offer's window; the hero joins the empire's department of education with its ship; the academy screen, opened from the
	// control banner, shows its card and assigns it to the home system chosen in the selection window; a skill is refused to a hero
	// with no skill point, and picked in the skill tree of the hero's inspection window and learnt once a turn's experience has
	// raised the hero a level, which gives it a point; the academy then assigns the hero to the starting fleet chosen in the fleet
	// selection window; the home system's hero cell in the empire screen's systems list shows the hero selection window, where the
	// hero, cooling down, can't be chosen until a turn later, when the player chooses it and it is assigned to the home system; the same
	// window, shown by the fleets screen's hero panel and then by the star system screen's hero side panel, assigns it to the fleet and back.
	[Collection("Unity frame loop")]
	public class HeroesTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;

		[Fact]
		public void TheAcademyDiscoveredOffersAHeroOnceItsGaugeFillsWhoShowsOnTheAcademyWhichAssignsItToTheHomeSystemAndASkillWantsAPointThatALevelGives()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfEducation education = empire.GetAgency<DepartmentOfEducation>();
				Assert.Empty(education.ActiveHeroes);

				// The empire screen, opened with its key (F1), closed and opened again through the control banner's toggle, lists the
				// empire's home system.
				int frames = 0;
				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				EmpireScreen empireScreen = Gui.GuiService.GetWindow<EmpireScreen>();
				Assert.True(((GuiManager)Gui.GuiService).HandleInput(InputAction.EmpireScreen));
				PlayerLoop.Run(() => empireScreen.Visible || ++frames > MaximumFrames);
				Assert.True(empireScreen.Visible);
				ControlBannerToggle empireToggle = Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true)
					.Single(item => item.Screen == empireScreen);
				empireToggle.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => !empireScreen.Visible || ++frames > MaximumFrames);
				Assert.False(empireScreen.Visible);
				empireToggle.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => empireScreen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.Equal(EmpireScreen.TabName.SystemsList, empireScreen.CurrentTabName);
				ColonizedStarSystem homeSystem = Assert.Single(empire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems);
				Assert.Contains(empireScreen.StarSystemsManagementPanel.GuiTable.LinesTable.GetChildren<GuiTableLine>(true),
					line => line.AgeTransform.Visible && (line.Data as GuiColonizedStarSystem)?.ColonizedStarSystem == homeSystem);
				// Its victory tab shows a sector a victory condition.
				empireScreen.TabsToggleGroup.OnToggleSwitchCb(empireScreen.ToggleVictory.gameObject);
				PlayerLoop.RunFrame();
				Assert.Equal(EmpireScreen.TabName.Victory, empireScreen.CurrentTabName);
				Assert.True(empireScreen.VictoryAndPerformancePanel.Visible);
				Assert.Single(empireScreen.VictoryAndPerformancePanel.VictorySectorsContainer.GetChildren<VictoryConditionSector>(true));
				empireToggle.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => !empireScreen.Visible || ++frames > MaximumFrames);
				// The generator placed the world academy; the empire's vision makes its system known (the layer that a fleet's sight
				// gives), which discovers the academy and opens recruitment.
				Academy academy = ((global::Game)client.Game).Academy;
				Assert.NotNull(academy.WorldAcademy);
				Assert.False(education.HeroRecruitmentUnlocked);
				academy.WorldAcademy.Visibility.SetLayer(empire, EntityVisibility.Layer.Known);
				Assert.True(education.HeroRecruitmentUnlocked);

				// The academy's gauge fills over two turns, then the academy offers its heroes in the recruitment window.
				HeroRecruitmentNotificationWindow offer = Gui.GuiService.GetWindow<HeroRecruitmentNotificationWindow>();
				for (int turn = 1; turn <= 2; turn++)
				{
					Assert.False(offer.Visible);
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}
				PlayerLoop.Run(() => offer.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.True(offer.Visible);
				HeroDefinition definition = Databases.GetDatabase<HeroDefinition>(false).GetValue("HeroSophons01");
				HeroDetailedCard offered = offer.HeroCardsTable.GetChildren<HeroDetailedCard>(true).First(item => item.GuiHero != null);
				Assert.Equal(definition.Name, offered.GuiHero.Name);
				offered.SendMessage("OnSwitchCb", null);
				offer.SendMessage("OnValidateCb", null);
				frames = 0;
				PlayerLoop.Run(() => education.ActiveHeroes.Count != 0 || ++frames > OrderFrames);
				Hero hero = Assert.Single(education.ActiveHeroes);
				Assert.Equal(definition, hero.Definition);
				Assert.Equal("ShipDesignAttack01Sophons", hero.HeroShip.ShipDesign.DefaultName.ToString());
				Assert.Empty(education.PendingHeroChoices);

				PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
				AcademyScreen screen = Gui.GuiService.GetWindow<AcademyScreen>();
				ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true)
					.Single(item => item.Screen == screen);
				toggle.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.True(screen.Visible);
				Assert.Equal(hero, Assert.Single(screen.HeroCardsTable.GetChildren<HeroDetailedCard>(true), card => card.GuiHero != null).GuiHero.Hero);
				Assert.Equal(hero, screen.SelectedHero);

				screen.SendMessage("OnAssignToSystemCb");
				SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>();
				Assert.True(window.Visible);
				PlayerLoop.RunFrame();
				ColonizedStarSystem home = Assert.Single(((Empire)player.Empire).GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems);
				window.GuiTable.LinesTable.GetChildren<GuiTableLine>().Single(line => (line.Data as GuiColonizedStarSystem)?.ColonizedStarSystem == home)
					.SendMessage("OnLineSelectionCb", null);
				window.SendMessage("OnValidateCb", null);
				frames = 0;
				PlayerLoop.Run(() => hero.IsAssigned || ++frames > OrderFrames);
				Assert.Equal(home, hero.Role.Assignation);

				Assert.Equal(0, hero.AvailableSkillPoints);
				HeroSkillDefinition skill = Databases.GetDatabase<HeroSkillDefinition>(false).GetValue("HeroSkillShip01");
				PostOrderResponse? response = null;
				player.PostOrder(new OrderUnlockHeroSkill(player.Empire.Index, hero, skill, 0), (sender, e) => response = e.Result);
				frames = 0;
				PlayerLoop.Run(() => response != null || ++frames > OrderFrames);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);
				Assert.DoesNotContain(hero.UnlockedSkills, unlocked => unlocked.Definition == skill);
				// The academy's inspect button shows the hero's inspection window, whose skill tree takes no skill without a point.
				screen.SendMessage("OnInspectCb");
				HeroInspectionModalWindow inspection = Gui.GuiService.GetWindow<HeroInspectionModalWindow>();
				Assert.True(inspection.Visible);
				inspection.SendMessage("OnEditSkillTreeCb");
				// The hub's slide runs for a second of real time, however many frames that takes.
				frames = 0;
				PlayerLoop.Run(() => !inspection.HubPanelsTable.AgeFirstModifierSet.ModifiersRunning || ++frames > MaximumFrames);
				Assert.Equal(HeroInspectionModalWindow.HeroHubMode.SkillTree, inspection.CurrentHubMode);
				HeroSkillTreeSkillItem skillItem = inspection.SkillTreeEditionPanel.GetComponentsInChildren<HeroSkillTreeSkillItem>().Single(item => item.HeroSkillDefinition == skill);
				skillItem.SendMessage("OnCb");
				Assert.False(inspection.SkillTreeEditionPanel.IsSkillsModified);
				Assert.False(inspection.ApplySkillsButton.Enable);

				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				frames = 0;
				PlayerLoop.Run(() => (client.Game.Turn == 3 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.Equal(2, hero.Level);
				Assert.Equal(1, hero.AvailableSkillPoints);
				// The level's point pays the skill, picked in the skill tree and applied.
				skillItem.SendMessage("OnCb");
				Assert.True(inspection.SkillTreeEditionPanel.IsSkillsModified);
				inspection.SendMessage("OnApplySkillsCb");
				frames = 0;
				PlayerLoop.Run(() => hero.UnlockedSkills.Any(unlocked => unlocked.Definition == skill) || ++frames > OrderFrames);
				Assert.Contains(hero.UnlockedSkills, unlocked => unlocked.Definition == skill);
				Assert.Equal(0, hero.AvailableSkillPoints);

				// The academy's assign to fleet button shows the fleet selection window, where the player chooses the starting fleet.
				Fleet fleet = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Fleets);
				screen.SendMessage("OnAssignToFleetCb");
				FleetSelectionModalWindow fleets = Gui.GuiService.GetWindow<FleetSelectionModalWindow>();
				Assert.True(fleets.Visible);
				PlayerLoop.RunFrame();
				fleets.GuiTable.LinesTable.GetChildren<GuiTableLine>().Single(line => (line.Data as GuiGarrison)?.Fleet == fleet).SendMessage("OnLineSelectionCb", null);
				fleets.SendMessage("OnValidateCb", null);
				frames = 0;
				PlayerLoop.Run(() => hero.Role.Assignation == fleet || ++frames > OrderFrames);
				Assert.Equal(fleet, hero.Role.Assignation);

				// The inspection window closed (its cancel goes back from the skill tree to the overview, then closes it), the home system's
				// hero cell in the empire screen's systems list (the home system now without a hero) shows the hero selection window, where the
				// hero, cooling down from its assignment, can't be chosen; a turn later the player picks its card and validates, and the hero is
				// assigned to the home system.
				inspection.SendMessage("OnCancelCb", null);
				frames = 0;
				PlayerLoop.Run(() => !inspection.HubPanelsTable.AgeFirstModifierSet.ModifiersRunning || ++frames > MaximumFrames);
				inspection.SendMessage("OnCancelCb", null);
				PlayerLoop.Run(() => !Gui.GuiGameWindowService.IsAnyModalVisible || ++frames > OrderFrames);
				Assert.True(((GuiManager)Gui.GuiService).HandleInput(InputAction.EmpireScreen));
				PlayerLoop.Run(() => empireScreen.Visible || ++frames > OrderFrames);
				empireScreen.TabsToggleGroup.OnToggleSwitchCb(empireScreen.ToggleSystems.gameObject);
				HeroSelectionModalWindow selection = Gui.GuiService.GetWindow<HeroSelectionModalWindow>();
				HeroDetailedCard ShowSelection()
				{
					GuiTableLine Line() => empireScreen.StarSystemsManagementPanel.GuiTable.LinesTable.GetChildren<GuiTableLine>(true)
						.FirstOrDefault(line => line.AgeTransform.Visible && (line.Data as GuiColonizedStarSystem)?.ColonizedStarSystem == home);
					frames = 0;
					PlayerLoop.Run(() => (empireScreen.Visible && Line() != null) || ++frames > OrderFrames);
					Line().GetComponentInChildren<GuiTableCellAssignedHero>().SendMessage("OnClickCb", null);
					Line().SendMessage("OnLineSelectionCb", null);
					return SelectionCard();
				}
				// The selection window's card of the hero (a card an active hero: the academy recruits a second hero as the fifth turn begins).
				HeroDetailedCard SelectionCard()
				{
					Assert.True(selection.Visible);
					PlayerLoop.RunFrame();
					return Assert.Single(selection.HeroCardsTable.GetChildren<HeroDetailedCard>(true), item => item.GuiHero?.Hero == hero);
				}
				Assert.False(ShowSelection().AgeTransform.Enable);
				Assert.False(selection.ValidateButton.AgeTransform.Enable);
				selection.SendMessage("OnCancelCb", null);
				Assert.False(selection.Visible);
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				frames = 0;
				PlayerLoop.Run(() => Definitions.TurnBegun(client, 4) || ++frames > MaximumFrames);
				// The player picks the hero's card in the selection window and validates; the hero is assigned to the assignation.
				void Choose(HeroDetailedCard card, IHeroAssignation assignation)
				{
					Assert.True(card.AgeTransform.Enable);
					card.SendMessage("OnSwitchCb", null);
					Assert.True(selection.ValidateButton.AgeTransform.Enable);
					selection.SendMessage("OnValidateCb", null);
					frames = 0;
					PlayerLoop.Run(() => hero.Role.Assignation == assignation || ++frames > OrderFrames);
					Assert.Equal(assignation, hero.Role.Assignation);
					Assert.False(selection.Visible);
				}
				Choose(ShowSelection(), home);

				// The starting fleet, chosen through its docking slot's label, shows in the fleets screen with its hero panel; a turn later
				// (the hero's cooldown over) the panel's portrait shows the hero selection window, where the player chooses the hero for the fleet.
				// (The empire screen, which took the academy screen's place, is closed.)
				Assert.True(((GuiManager)Gui.GuiService).HandleInput(InputAction.EmpireScreen));
				PlayerLoop.Run(() => !empireScreen.Visible || ++frames > OrderFrames);
				DockLabel FleetLabel() => Gui.GuiService.GetWindow<DockLabelsWindow>().GetComponentsInChildren<DockLabel>()
					.SingleOrDefault(item => item.DockingSlot?.GalaxyGarrisons.Any(galaxyGarrison => galaxyGarrison.Garrison == fleet) == true);
				frames = 0;
				PlayerLoop.Run(() => FleetLabel() != null || ++frames > OrderFrames);
				FleetLabel().SendMessage("OnClickCb", null);
				FleetHeroPanel fleetHero = Gui.GuiService.GetWindow<FleetsScreen>().FleetHeroPanel;
				frames = 0;
				PlayerLoop.Run(() => fleetHero.Visible || ++frames > OrderFrames);
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				frames = 0;
				PlayerLoop.Run(() => (client.Game.Turn == 5 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				fleetHero.SendMessage("OnHeroClickCb");
				// The panel, refreshed with the fleet's hero, shows its unassign icon and enables its assign/unassign buttons, with no error.
				var errors = new System.Collections.Generic.List<string>();
				UnityEngine.Application.LogCallback listener = (message, stackTrace, type) => { if (type != LogType.Log && type != LogType.Warning) errors.Add(message); };
				UnityEngine.Application.logMessageReceived += listener;
				Choose(SelectionCard(), fleet);
				frames = 0;
				PlayerLoop.Run(() => fleetHero.UnassignIcon.Visible || ++frames > OrderFrames);
				UnityEngine.Application.logMessageReceived -= listener;
				Assert.Empty(errors);
				Assert.All(fleetHero.AssignUnassignButtons, button => Assert.True(button.Enable));
				Assert.Equal("Take the hero off this fleet.", fleetHero.AssignUnassignButtonTooltip.Content);

				// The home system's star system screen shows its hero side panel, without a governor; a turn later its assign button shows
				// the hero selection window, where the player chooses the hero for the system.
				Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(home.Node.GUID);
				ColonyHeroSidePanel systemHero = Gui.GuiService.GetWindow<SidePanelsWindow>().GetComponentsInChildren<ColonyHeroSidePanel>(true).Single();
				frames = 0;
				PlayerLoop.Run(() => systemHero.Visible || ++frames > OrderFrames);
				PlayerLoop.RunFrame();
				Assert.True(systemHero.HeroNoGovernorTitle.Visible);
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				frames = 0;
				PlayerLoop.Run(() => (client.Game.Turn == 6 && client.CurrentState is GameClientState_Turn_Main && systemHero.AssignButton.Enable) || ++frames > MaximumFrames);
				systemHero.SendMessage("OnAssignCb");
				Choose(SelectionCard(), home);
			}
		}
	}
}
