/*
 * Runs the whole program through Definitions.ProgramRun, starts a single game, and reaches the
 * active player's empire through the player controller repository service. The first test records
 * each stock and its net on the empire and on its home system, ends the turn, and runs frames
 * until the client is on turn 1 in its main state. It then checks that each stock grew by exactly
 * its net. The second test posts a transfer one more than the money held and runs frames until the
 * order's response arrives. Every wait stops after MaximumFrames, so a stuck game fails an
 * assertion instead of hanging.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The empire's resources in a single game: its stocks and its home system's, what a turn collects into them, the starting fleet its
	// affinity gives, and a transfer it can't afford.
	[Collection("Unity frame loop")]
	public class ResourcesTests
	{
		/// <summary>
		/// The cap for each wait loop, also passed to NewSingleGame.
		/// </summary>
		const int MaximumFrames = 20000;

		[Fact]
		public void TheEmpireStartsWithItsFleetAndATurnAddsItsIncomeAndResearchToItsStocks()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				Empire empire = (Empire)Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;

				// The Sophons' affinity gives one fleet of its one ship design.
				Fleet fleet = Assert.Single(empire.GetAgency<DepartmentOfDefense>().Fleets);
				Assert.Equal("ShipDesignAttack01Sophons", (string)Assert.Single(fleet.Ships).ShipDesign.DefaultName);

				// The stocks and nets where the resource definitions place them.
				DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
				Assert.True(treasury.TryGetResourceStockAndNet(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float money, out float income));
				Assert.True(treasury.TryGetResourceStockAndNet(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, out float research, out float netResearch));
				// The home system's production, where its resource definition places it.
				ColonizedStarSystem home = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				Assert.True(treasury.TryGetResourceStockAndNet(home.SimulationObject, DepartmentOfTheTreasury.Resources.SystemProduction, out float production, out float netProduction));
				// The nets must be positive, or the stock checks after the turn could pass with
				// nothing collected.
				Assert.True(income > 0f && netResearch > 0f && netProduction > 0f);

				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				int frames = 0;
				// || short-circuits, so ++frames counts only frames where the condition is still
				// false. Once past the cap the loop ends, and the turn assertion below reports the
				// failure.
				PlayerLoop.Run(() => (client.Game.Turn == 1 && client.CurrentState is GameClientState_Turn_Main) || ++frames > MaximumFrames);
				Assert.Equal(1, client.Game.Turn);
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float moneyAfter));
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, out float researchAfter));
				// Exact float equality: across the turn, each stock is expected to change by its
				// net and by nothing else.
				Assert.Equal(money + income, moneyAfter);
				Assert.Equal(research + netResearch, researchAfter);
				Assert.True(treasury.TryGetResourceStockValue(home.SimulationObject, DepartmentOfTheTreasury.Resources.SystemProduction, out float productionAfter));
				Assert.Equal(production + netProduction, productionAfter);
			}
		}

		[Fact]
		public void ATransferTheEmpireCantAffordIsRefusedAndItsStockStays()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				program.NewSingleGame(MaximumFrames);
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				Empire empire = (Empire)player.Empire;
				DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float money));

				// Nullable so the wait can tell "no answer yet" apart from any answer.
				PostOrderResponse? response = null;
				// The amount is one more than the whole stock, negated. The callback stores the
				// order's result when it comes back.
				player.PostOrder(new OrderTransferResource(empire.Index, DepartmentOfTheTreasury.Resources.EmpireMoney, -(money + 1f)), (sender, e) => response = e.Result);
				int frames = 0;
				PlayerLoop.Run(() => response != null || ++frames > MaximumFrames);
				// The preprocessor refuses the order, so it is never processed and the stock stays
				// as read.
				Assert.Equal(PostOrderResponse.PreprocessingFailure, response);
				Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out float moneyAfter));
				Assert.Equal(money, moneyAfter);
			}
		}
	}
}
