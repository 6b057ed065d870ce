using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Economy: the economy screen, opened with F3 and from the control banner, shows the empire's luxury stock and creates and changes a recipe; on its
	// marketplace tab the player sells a luxury and buys it back, and a lot that the empire can't afford is refused; a headquarters creates a
	// trading company.
	[Collection("Unity frame loop")]
	public class EconomyTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;

		[Fact]
		public void ARecipeIsCreatedAndTheMarketplaceSellsALuxuryListsItsLotAndBuysItBackButALotTheEmpireCantAffordIsRefused()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				EconomyScreen screen = OpenEconomyScreen(program);
				Empire empire = Gui.PlayerEmpire;
				DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
				float Stock(StaticString resource) => treasury.TryGetResourceStockValue(empire.SimulationObject, resource, out float value) ? value : -1f;
				float money = Stock(DepartmentOfTheTreasury.Resources.EmpireMoney);
				Assert.Equal(4f, Stock("Luxury1"));
				ResourceItem luxury = Assert.Single(screen.EconomyPanel.LuxuriesPanel.ResourceItemsTable.GetChildren<ResourceItem>(true), item => item.AgeTransform.Visible);
				Assert.Equal("Luxury1", (string)luxury.GuiLocatedResource.Name);

				// A recipe: the recipes panel's free slot opens the recipe creation window, where the luxury is chosen as the slot's ingredient
				// and the recipe created, with the special effect of that ingredient.
				RecipeLine slot = Assert.Single(screen.EconomyPanel.RecipesPanel.RecipeLinesTable.GetChildren<RecipeLine>(true), line => line.AgeTransform.Visible);
				slot.SendMessage("OnClickLineCb", null);
				RecipeCreationModalWindow recipeWindow = Gui.GuiService.GetWindow<RecipeCreationModalWindow>();
				int frames = 0;
				IngredientItem[] Ingredients() => recipeWindow.IngredientItemsLuxuriesTable.GetChildren<IngredientItem>(true).Where(item => item.AgeTransform.Visible).ToArray();
				PlayerLoop.Run(() => (recipeWindow.Visible && Ingredients().Length > 0) || ++frames > OrderFrames);
				IngredientItem ingredient = Assert.Single(Ingredients());
				ingredient.SendMessage("OnClickCb", null);
				PlayerLoop.RunFrame();
				Assert.True(recipeWindow.CreateRecipeButton.Enable);
				recipeWindow.SendMessage("OnCreateRecipeCb", null);
				PlayerLoop.Run(() => treasury.GetRecipeBySlotIndex(0) != null || ++frames > OrderFrames);
				Recipe recipe = treasury.GetRecipeBySlotIndex(0);
				Assert.Equal("RecipeIngredientLuxury1", Assert.Single(recipe.Ingredients).Name.ToString());
				Assert.Equal("RecipeSpecialEffectLuxury1", Assert.Single(recipe.SpecialEffects).Name.ToString());
				Assert.False(recipeWindow.Visible);

				// The recipe changed: its slot opens the window again, the ingredient chosen anew replaces the slot's recipe by a new one.
				slot.SendMessage("OnClickLineCb", null);
				frames = 0;
				PlayerLoop.Run(() => (recipeWindow.Visible && Ingredients().Length > 0) || ++frames > OrderFrames);
				Assert.Single(Ingredients()).SendMessage("OnClickCb", null);
				PlayerLoop.RunFrame();
				Assert.True(recipeWindow.CreateRecipeButton.Enable);
				recipeWindow.SendMessage("OnCreateRecipeCb", null);
				PlayerLoop.Run(() => treasury.GetRecipeBySlotIndex(0) != recipe || ++frames > OrderFrames);
				Assert.NotEqual(recipe.GUID, treasury.GetRecipeBySlotIndex(0).GUID);
				Assert.Equal("RecipeIngredientLuxury1", Assert.Single(treasury.GetRecipeBySlotIndex(0).Ingredients).Name.ToString());

				// The marketplace tab, as its toggle switches the screen's tabs.
				screen.TabsToggleGroup.OnToggleSwitchCb(screen.MarketplaceTabToggle.gameObject);
				PlayerLoop.RunFrame();
				Assert.True(screen.MarketplacePanel.Visible);

				// The whole stock sold, a click a unit: the empire is paid its sellout price and the lot is listed.
				MarketplaceSalableItemsPanel salables = screen.MarketplacePanel.SalableItemsPanel;
				SalableItem salable = Assert.Single(salables.SalableItemsTable.GetChildren<SalableItem>(true), item => item.AgeTransform.Visible);
				for (int click = 0; click < 4; click++)
					salable.SendMessage("OnClickCb", null);
				salables.SendMessage("OnSellCb", null);
				frames = 0;
				PlayerLoop.Run(() => Stock("Luxury1") == 0f || ++frames > OrderFrames);
				Assert.Equal(money + 4 * 10 * 5, Stock(DepartmentOfTheTreasury.Resources.EmpireMoney));
				MarketplaceBuyableItemsPanel buyables = screen.MarketplacePanel.BuyableItemsPanel;
				PlayerLoop.Run(() => Lots(buyables).Length > 0 || ++frames > OrderFrames);
				GuiTableLineBuyable lot = Assert.Single(Lots(buyables));
				Assert.Equal(4, lot.GuiTradable.Quantity);

				// The whole lot costs more than the empire holds: the buy button stays disabled, and the order is refused.
				for (int click = 0; click < 4; click++)
					buyables.SendMessage("OnLineSelection", lot);
				PlayerLoop.RunFrame();
				Assert.False(buyables.TradeButton.Enable);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				PostOrderResponse? response = null;
				player.PostOrder(new OrderBuyoutTradable(empire.Index, ((GuiBuyable)lot.GuiTradable).Tradable.UID, 4, DepartmentOfTheTreasury.Resources.EmpireMoney),
					(sender, e) => response = e.Result);
				frames = 0;
				PlayerLoop.Run(() => response != null || ++frames > OrderFrames);
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);
				Assert.Equal(money + 200f, Stock(DepartmentOfTheTreasury.Resources.EmpireMoney));

				// The quantity lowered to one unit, bought back at its buyout price.
				money = Stock(DepartmentOfTheTreasury.Resources.EmpireMoney);
				for (int click = 0; click < 3; click++)
					buyables.SendMessage("OnQuantityMinusCb", null);
				PlayerLoop.RunFrame();
				Assert.True(buyables.TradeButton.Enable);
				buyables.SendMessage("OnBuyCb", null);
				frames = 0;
				PlayerLoop.Run(() => Stock("Luxury1") == 1f || ++frames > OrderFrames);
				Assert.Equal(money - 10 * 10, Stock(DepartmentOfTheTreasury.Resources.EmpireMoney));
				PlayerLoop.Run(() => Lots(buyables).Single().GuiTradable.Quantity == 3 || ++frames > OrderFrames);
				Assert.Equal(3, Lots(buyables).Single().GuiTradable.Quantity);
			}
		}

		// The headquarters improvement, queued in the home system and built by its production, creates the empire's trading company as the
		// turn ends; a second company is refused, the empire holding its maximum of headquarters. Meanwhile a marketplace event begins.
		[Fact]
		public void TheHeadquartersOnceBuiltCreatesATradingCompanyAtTurnEndAndASecondIsRefused()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				ColonizedStarSystem home = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				DepartmentOfCommerce commerce = Gui.PlayerEmpire.GetAgency<DepartmentOfCommerce>();
				Assert.True(Services.GetService<IConstructibleRepositoryService>().TryGetValue("StarSystemImprovementTradingCompanyHeadquarters", out IConstructible headquarters));
				Assert.Equal(PostOrderResponse.Processed, Definitions.Post(player, new OrderQueueConstruction(player.Empire.Index, home.GUID, headquarters), OrderFrames));
				Assert.Empty(commerce.TradingCompanies);

				int frames;
				for (int turn = 1; turn <= 2; turn++)
				{
					Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
					frames = 0;
					PlayerLoop.Run(() => (client.Game.Turn == turn && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				}
				// The marketplace's event, begun as the first turn ended, doubles the luxury's price.
				ITradingManagementService marketplace = Services.GetService<ITradingManagementService>();
				Assert.True(marketplace.IsEventActive("MarketplaceEventBoom"));
				Assert.Equal(2 * 10f, marketplace.GetTradableResourceValue(TradableTransactionType.Buyout, "Luxury1", 1));
				TradingCompany company = Assert.Single(commerce.TradingCompanies);
				Assert.Equal("TradingCompany1", company.TradingCompanyDefinition.Name.ToString());
				Assert.Equal(home.NodePosition, Assert.Single(commerce.EnumerableTradingCompanyHeadQuarters).NodePosition);
				Assert.Equal(1, commerce.NumberOfTradingCompanyHeadquarters);

				Assert.Equal(PostOrderResponse.PreprocessingFailure, Definitions.Post(player, new OrderCreateTradingCompany(player.Empire.Index, home.NodePosition), OrderFrames));
				Assert.Single(commerce.TradingCompanies);
			}
		}

		// A new single game, its economy screen opened with its key (F3), closed and opened again through the control banner's toggle.
		static EconomyScreen OpenEconomyScreen(Definitions.ProgramRun program)
		{
			program.NewSingleGame(MaximumFrames);
			int frames = 0;
			PlayerLoop.Run(() => Gui.GuiGameWindowService.GameReady || ++frames > MaximumFrames);
			EconomyScreen screen = Gui.GuiService.GetWindow<EconomyScreen>();
			Assert.True(((GuiManager)Gui.GuiService).HandleInput(InputAction.EconomyScreen));
			PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
			Assert.True(screen.Visible);
			ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true)
				.Single(item => item.Screen == screen);
			toggle.SendMessage("OnToggleCb", null);
			PlayerLoop.Run(() => !screen.Visible || ++frames > MaximumFrames);
			Assert.False(screen.Visible);
			toggle.SendMessage("OnToggleCb", null);
			PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
			PlayerLoop.RunFrame();
			Assert.True(screen.Visible);
			return screen;
		}

		// The lots that the marketplace's buy table lists.
		static GuiTableLineBuyable[] Lots(MarketplaceBuyableItemsPanel buyables) =>
			buyables.BuyableItemsGuiTable.LinesTable.GetChildren<GuiTableLineBuyable>(true).Where(line => line.GuiTradable != null && line.AgeTransform.Visible).ToArray();
	}
}
