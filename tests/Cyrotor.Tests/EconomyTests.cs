using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Economy: the economy screen, opened with F3 and from the control banner, shows the empire's luxury stock; on its marketplace tab
	// the player sells a luxury and buys it back, and a lot that the empire can't afford is refused.
	[Collection("Unity frame loop")]
	public class EconomyTests
	{
		const int MaximumFrames = 20000;
		// The frames that an order takes at most, from the player's post to its result in the game.
		const int OrderFrames = 600;

		[Fact]
		public void TheMarketplaceSellsALuxuryListsItsLotAndBuysItBackButALotTheEmpireCantAffordIsRefused()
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
				int frames = 0;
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
