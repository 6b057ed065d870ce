using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Event;
using UnityEngine;
using Xunit;
using static Cyrotor.Tests.Definitions;

namespace Cyrotor.Tests
{
	// A contract between two empires: its terms are edited in negotiation, it is proposed, and
	// signing it applies the terms of its option to both empires.
	[Collection("Unity frame loop")]
	public class DiplomacyTests
	{
		const int MaximumFrames = 3000;

		// The player meets the AI empire, opens the diplomacy screen from the control banner and negotiates with it from its sector:
		// a peace proposed through the negotiation window is forwarded to the AI, which signs it, and both empires are at peace; a
		// declaration of war is signed as it is made, sets both empires at war and creates their war instance.
		[Fact]
		public void ContractsMadeThroughTheNegotiationWindowAreSigned()
		{
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				GameClient client = program.NewSingleGame(MaximumFrames);
				MajorEmpire[] majors = client.Game.Empires.OfType<MajorEmpire>().ToArray();
				MajorEmpire player = majors[0], ai = majors[1];
				DepartmentOfForeignAffairs foreignAffairs = player.GetAgency<DepartmentOfForeignAffairs>();
				// The empires see each other's home system, as their vision tells it.
				IEventService events = Services.GetService<IEventService>();
				events.Notify(new EventEmpireSeen(player, ai, ai.GetAgency<DepartmentOfTheInterior>().HomeSystem, null));
				events.Notify(new EventEmpireSeen(ai, player, player.GetAgency<DepartmentOfTheInterior>().HomeSystem, null));
				int frames = 0;
				PlayerLoop.Run(() => (foreignAffairs.HasMetAnyMajorEmpire && Gui.GuiGameWindowService.GameReady) || ++frames > MaximumFrames);
				Assert.Equal("DiplomaticRelationStateColdWar", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());

				DiplomacyScreen screen = Gui.GuiService.GetWindow<DiplomacyScreen>();
				Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true)
					.Single(item => item.Screen == screen).SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				DiplomaticContract peace = Offer(screen, ai, "ProposePeaceRelation");
				PlayerLoop.Run(() => peace.State != DiplomaticContractState.Proposed || ++frames > MaximumFrames);
				Assert.Equal(DiplomaticContractState.Signed, peace.State);
				Assert.Equal("DiplomaticRelationStatePeace", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());
				Assert.Equal("DiplomaticRelationStatePeace", ai.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(player).State.Name.ToString());

				DiplomaticContract war = Offer(screen, ai, "DeclareWar");
				PlayerLoop.Run(() => war.State == DiplomaticContractState.Signed || ++frames > MaximumFrames);
				Assert.Equal("DiplomaticRelationStateWar", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());
				Assert.Equal("DiplomaticRelationStateWar", ai.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(player).State.Name.ToString());
				IDiplomaticWarRepositoryService wars = Services.GetService<IDiplomaticWarRepositoryService>();
				PlayerLoop.Run(() => wars.TryGetWarInstanceOpposingEmpires(player, ai, out _) || ++frames > MaximumFrames);
				Assert.True(wars.TryGetWarInstanceOpposingEmpires(player, ai, out WarInstance instance));
				Assert.Equal(WarGroup.Role.Attacker, instance.GetRole(player));
			}
		}

		// The screen's sector of the other empire opens the negotiation window; the term's line adds the term to the contract,
		// and the offer is made.
		static DiplomaticContract Offer(DiplomacyScreen screen, Empire other, string termName)
		{
			int frames = 0;
			screen.SendMessage("OnClickEmpireSector", screen.EmpireSectorsContainer.GetChildren<EmpireSector>(true).Single(item => item.InspectedGuiEmpire?.Empire == other));
			NegotiationModalWindow window = Gui.GuiService.GetWindow<NegotiationModalWindow>();
			PlayerLoop.Run(() => window.CurrentContract != null || ++frames > MaximumFrames);
			PlayerLoop.RunFrame();
			Assert.True(window.Visible);
			DiplomaticContract contract = window.CurrentContract;
			window.MyTermsPanel.TermsTable.GetChildren<TermLine>(true).Single(item => item.GuiTerm?.Name == termName).SendMessage("OnSelectTermCb", null);
			PlayerLoop.Run(() => contract.Options[0].Terms.Count == 1 || ++frames > MaximumFrames);
			PlayerLoop.RunFrame();
			window.SendMessage("OnMakeOffer", null);
			PlayerLoop.Run(() => contract.State != DiplomaticContractState.Negotiation || ++frames > MaximumFrames);
			Assert.False(window.Visible);
			return contract;
		}

		[Fact]
		public void ASignedContractAppliesItsTermsToBothEmpires()
		{
			int revision = Databases.CurrentRevision;
			Services.AddService<IEndTurnService>(new UnityEngine.GameObject("EndTurn").AddComponent<EndTurnManager>());
			try
			{
				ResourceLocationDefinition location = new ResourceLocationDefinition { LocationPath = new SimulationPath("ClassEmpire"), XmlSerializableName = "EmpireMoney" };
				Databases.GetDatabase<ResourceDefinition>(true).Add(Assign(new ResourceDefinition { ResourceLocationDefinitions = new[] { location } }, "Name", "EmpireMoney"));
				DiplomaticTermResourceExchangeDefinition exchange = Assign(new DiplomaticTermResourceExchangeDefinition { PropositionMethod = DiplomaticTerm.PropositionMethod.Negotiation, ApplicationMethod = DiplomaticTerm.ApplicationMethod.ProviderToReceiver }, "Name", "MoneyExchange");
				Databases.Commit();
				Empire first = Treasury(0);
				Empire second = Treasury(1);

				// The first empire offers 5 money for 3 of the second's.
				DiplomaticContract contract = new DiplomaticContract((GameEntityGUID)10UL, first, second, 1);
				contract.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(new DiplomaticTermResourceExchange(exchange, first, first, second, "EmpireMoney", 5f)));
				contract.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(new DiplomaticTermResourceExchange(exchange, first, second, first, "EmpireMoney", 3f)));
				Assert.Equal(2, contract.Options[0].Terms.Count);
				Assert.Equal(DiplomaticContract.PropositionMethod.Negotiation, contract.GetPropositionMethod());

				// A negotiated contract is signed only once it was proposed.
				Assert.False(contract.IsTransitionPossible(DiplomaticContractState.Signed));
				Assert.True(contract.IsTransitionPossible(DiplomaticContractState.Proposed));
				((IDiplomaticContractManagement)contract).SetDiplomaticState(DiplomaticContractState.Proposed);
				Assert.True(contract.IsTransitionPossible(DiplomaticContractState.Signed));
				((IDiplomaticContractManagement)contract).SetDiplomaticState(DiplomaticContractState.Signed);

				Assert.Equal(DiplomaticContractState.Signed, contract.State);
				Assert.Equal(8f, first.GetPropertyValue("EmpireMoneyStock"));
				Assert.Equal(12f, second.GetPropertyValue("EmpireMoneyStock"));
			}
			finally
			{
				Services.RemoveService<IEndTurnService>();
				Databases.RollbackTo(revision);
			}
		}

		// An empire with its treasury and a stock of 10 money.
		private static Empire Treasury(int index)
		{
			TreasuryEmpire empire = new TreasuryEmpire(index);
			Coroutine.StartCoroutine(empire.Initialize(index)).RunUntilIsFinished();
			SimulationPropertyDescriptor stock = Assign(Assign(Assign(new SimulationPropertyDescriptor(), "Name", "EmpireMoneyStock"), "BaseValue", 10f), "IsSealed", true);
			empire.AddDescriptor(Assign(new SimulationDescriptor { SimulationPropertyDescriptors = new[] { stock } }, "Name", "ClassEmpire"));
			empire.Refresh(false);
			return empire;
		}
	}
}
