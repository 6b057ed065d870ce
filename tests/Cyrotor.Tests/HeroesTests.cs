using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Heroes: a hero recruited joins the empire's department of education with its ship; the academy screen, opened from the
	// control banner, shows its card and assigns it to the home system chosen in the selection window; a skill is refused to a hero
	// with no skill point.
	[Collection("Unity frame loop")]
	public class HeroesTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;

		[Fact]
		public void AHeroRecruitedShowsOnTheAcademyWhichAssignsItToTheHomeSystemAndASkillWantsAPoint()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				DepartmentOfEducation education = ((Empire)player.Empire).GetAgency<DepartmentOfEducation>();
				Assert.Empty(education.ActiveHeroes);
				HeroDefinition definition = Databases.GetDatabase<HeroDefinition>(false).GetValue("HeroSophons01");
				PostOrderResponse? response = null;
				player.PostOrder(new OrderRecruitHero(player.Empire.Index, definition), (sender, e) => response = e.Result);
				int frames = 0;
				PlayerLoop.Run(() => response != null || ++frames > OrderFrames);
				Assert.Equal(PostOrderResponse.Processed, response);
				Hero hero = Assert.Single(education.ActiveHeroes);
				Assert.Equal(definition, hero.Definition);
				Assert.Equal("ShipDesignAttack01Sophons", hero.HeroShip.ShipDesign.DefaultName.ToString());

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
				response = null;
				player.PostOrder(new OrderUnlockHeroSkill(player.Empire.Index, hero, skill, 0), (sender, e) => response = e.Result);
				frames = 0;
				PlayerLoop.Run(() => response != null || ++frames > OrderFrames);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);
				Assert.DoesNotContain(hero.UnlockedSkills, unlocked => unlocked.Definition == skill);
			}
		}
	}
}
