using System.Collections.Generic;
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
	// signing it applies the terms of its option to both empires; refusing it applies none.
	[Collection("Unity frame loop")]
	public class DiplomacyTests
	{
		const int MaximumFrames = 3000;

		// The player meets the AI empire, opens the diplomacy screen from the control banner and negotiates with it from its sector:
		// a peace proposed through the negotiation window is forwarded to the AI, which signs it, and both empires are at peace; a deal
		// whose amounts are set in the window moves them; an alliance is signed and created, its window offers no war on the ally, and
		// it is left, which splits the third empire's war on both allies with each side's truce cooldown and share of exhaust kept; a declaration of war is signed as it is made, sets both empires at war and creates their war instance, whose war exhaust grows with the war points as the turn ends, and the AI accepts the truce forced on it,
		// whose tribute the loser pays the winner; an alliance with the third empire is joined by the other. The alliance's and the
		// truce's notifications show in their windows, the alliance's with its description.
		[Fact]
		public void ContractsMadeThroughTheNegotiationWindowAreSigned()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				// A game of three major empires, as the new game screen's competitors count sets it.
				Cyrotor.Unity.Framework.Application.Registry.SetValue("GameSettings/Game/CompetitorCount", "3");
				GameClient client = program.NewSingleGame(MaximumFrames);
				MajorEmpire[] majors = client.Game.Empires.OfType<MajorEmpire>().ToArray();
				Assert.Equal(3, majors.Length);
				MajorEmpire player = majors[0], ai = majors[1], third = majors[2];
				DepartmentOfForeignAffairs foreignAffairs = player.GetAgency<DepartmentOfForeignAffairs>();
				// The empires see each other's home system, as their vision tells it: the player the AI first, while the third is still unknown to it,
				// which the screen's relation bands show.
				IEventService events = Services.GetService<IEventService>();
				events.Notify(new EventEmpireSeen(player, ai, ai.GetAgency<DepartmentOfTheInterior>().HomeSystem, null));
				int frames = 0;
				PlayerLoop.Run(() => (foreignAffairs.HasMetAnyMajorEmpire && Gui.GuiGameWindowService.GameReady) || ++frames > MaximumFrames);
				DiplomacyScreen screen = Gui.GuiService.GetWindow<DiplomacyScreen>();
				ControlBannerToggle diplomacy = Gui.GuiService.GetWindow<GameOverlayWindow>().ControlBanner.TogglesTable.GetChildren<ControlBannerToggle>(true).Single(item => item.Screen == screen);
				diplomacy.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.Contains(screen.RelationStateSectorsContainer.GetChildren<RelationStateSector>(true), sector => sector.RelationState.Name.ToString() == "DiplomaticRelationStateUnknown" && sector.GuiElement != null);
				diplomacy.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => !screen.Visible || ++frames > MaximumFrames);
				MeetEachOther(majors);
				PlayerLoop.Run(() => foreignAffairs.GetDiplomaticRelation(third).State.Name.ToString() == "DiplomaticRelationStateColdWar" || ++frames > MaximumFrames);
				Assert.Equal("DiplomaticRelationStateColdWar", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());

				diplomacy.SendMessage("OnToggleCb", null);
				PlayerLoop.Run(() => screen.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				DiplomaticContract peace = Offer(screen, ai, "ProposePeaceRelation");
				PlayerLoop.Run(() => peace.State != DiplomaticContractState.Proposed || ++frames > MaximumFrames);
				Assert.Equal(DiplomaticContractState.Signed, peace.State);
				Assert.Equal("DiplomaticRelationStatePeace", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());
				Assert.Equal("DiplomaticRelationStatePeace", ai.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(player).State.Name.ToString());
				// A deal of 23 of the player's money for 10 of the AI's: each side's money term is added from its side's terms, and its amount
				// set in the contract's line, the player's typed in its field, the AI's raised with the plus button. Signed, it moves them.
				frames = 0;
				float playerMoney = player.GetPropertyValue("EmpireMoneyStock"), aiMoney = ai.GetPropertyValue("EmpireMoneyStock");
				NegotiationModalWindow window = Open(screen, ai);
				DiplomaticContract deal = window.CurrentContract;
				System.Func<float[]> amounts = () => deal.Options[0].Terms.OfType<DiplomaticTermResourceExchange>().OrderBy(term => term.EmpireWhichProvides.Index).Select(term => term.Amount).ToArray();
				Select(window.MyTermsPanel, "ResourceDeal", deal, 1);
				Select(window.HisTermsPanel, "ResourceDeal", deal, 2);
				ContributionTermLine mine = window.ContributionPanel.MyTermsTable.GetChildren<ContributionTermLine>(true).Single(line => line.GuiTerm != null);
				mine.SendMessage("OnQuantityFocusGainCb", null);
				mine.QuantityTextField.ReplaceInputText("23");
				mine.SendMessage("OnQuantityFocusLostCb", null);
				PlayerLoop.Run(() => amounts()[0] == 23f || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				ContributionTermLine his = window.ContributionPanel.HisTermsTable.GetChildren<ContributionTermLine>(true).Single(line => line.GuiTerm != null);
				for (int click = 0; click < 9; click++)
				{
					his.SendMessage("OnQuantityPlusCb", null);
				}
				PlayerLoop.Run(() => amounts()[1] == 10f || ++frames > MaximumFrames);
				Assert.Equal(new[] { 23f, 10f }, amounts());
				PlayerLoop.RunFrame();
				window.SendMessage("OnMakeOffer", null);
				PlayerLoop.Run(() => deal.State == DiplomaticContractState.Signed || ++frames > MaximumFrames);
				Assert.Equal(DiplomaticContractState.Signed, deal.State);
				Assert.Equal(playerMoney - 13f, player.GetPropertyValue("EmpireMoneyStock"));
				Assert.Equal(aiMoney + 13f, ai.GetPropertyValue("EmpireMoneyStock"));
				// An alliance proposed through the window and signed by the AI creates the alliance of both; leaving it, as the
				// alliance panel's confirmation does, ends it and sets the relation back to cold war.
				DiplomaticContract alliance = Offer(screen, ai, "ProposeAllianceRelation");
				IAllianceRepositoryService alliances = Services.GetService<IAllianceRepositoryService>();
				PlayerLoop.Run(() => alliances.FindAllianceOf(player) != null || ++frames > MaximumFrames);
				Assert.Equal(DiplomaticContractState.Signed, alliance.State);
				Assert.NotNull(alliances.FindAllianceOf(player));
				Assert.Same(alliances.FindAllianceOf(player), alliances.FindAllianceOf(ai));
				Assert.Equal("DiplomaticRelationStateAlliance", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());
				// The ally's negotiation window offers no declaration of war.
				window = Open(screen, ai);
				string[] offered = window.MyTermsPanel.TermsTable.GetChildren<TermLine>(true).Where(line => line.GuiTerm != null).Select(line => line.GuiTerm.Name.ToString()).ToArray();
				Assert.Contains("ResourceDeal", offered);
				Assert.DoesNotContain("DeclareWar", offered);
				window.SendMessage("OnCloseCb", null);
				PlayerLoop.Run(() => !window.Visible || ++frames > MaximumFrames);
				// The player is notified of the alliance's creation: its window lists both members.
				GuiNotification allianceCreated = Gui.GuiNotificationService.GetNotification<NotificationAllianceUpdate>();
				Assert.NotNull(allianceCreated);
				Gui.GuiNotificationService.ToggleGuiNotification(allianceCreated);
				AllianceUpdateNotificationWindow allianceWindow = Gui.GuiService.GetWindow<AllianceUpdateNotificationWindow>();
				PlayerLoop.Run(() => (allianceWindow.Visible && allianceWindow.MembersTable.GetChildren<AllianceMemberLine>(true).Count == 2) || ++frames > MaximumFrames);
				Assert.Equal(2, allianceWindow.MembersTable.GetChildren<AllianceMemberLine>(true).Count);
				Assert.Equal("The alliance Concord is created.", allianceWindow.transform.Find("NotificationDescription").GetComponent<AgePrimitiveLabel>().Text);
				Gui.GuiNotificationService.ToggleGuiNotification(allianceCreated);
				PlayerLoop.Run(() => !allianceWindow.Visible || ++frames > MaximumFrames);
				// The third empire's war on both allies, as its order creates it, its side's forced truce on cooldown for two turns, the allies'
				// side with 10 war exhaust and no war points yet.
				OrderCreateWarInstance allianceWarDeclaration = new OrderCreateWarInstance { OverrideAttackerForceTruceCooldown = 2, InitialWarExhaustValue = 10f, InitialWarExhaustGroup = WarGroup.Role.Defender };
				allianceWarDeclaration.AttackerEmpireDescriptors.Add(new WarEmpireDescriptor(third.Index));
				allianceWarDeclaration.DefenderEmpireDescriptors.AddRange(new[] { new WarEmpireDescriptor(player.Index), new WarEmpireDescriptor(ai.Index) });
				Assert.Equal(PostOrderResponse.Processed, Post(third.PlayerControllers.Server, allianceWarDeclaration, MaximumFrames));
				IDiplomaticWarRepositoryService warRepository = Services.GetService<IDiplomaticWarRepositoryService>();
				Assert.True(warRepository.TryGetWarInstanceOpposingEmpires(player, third, out WarInstance allianceWar));
				Assert.Equal(PostOrderResponse.Processed, Post(player.PlayerControllers.Client, new OrderLeaveAlliance(true, true, DiplomaticRelationState.Names.Major.ColdWar, new[] { player.Index }), MaximumFrames));
				PlayerLoop.Run(() => alliances.FindAllianceOf(player) == null || ++frames > MaximumFrames);
				Assert.Null(alliances.FindAllianceOf(player));
				Assert.Equal("DiplomaticRelationStateColdWar", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());
				// Leaving splits the war: the player's war of its own attacks the third empire, each side keeping its cooldown, the player
				// with its even share of its side's exhaust; the wars with the third empire then end, as their orders end them.
				PlayerLoop.Run(() => !warRepository.TryGetWarInstance(allianceWar.GUID, out _) || ++frames > MaximumFrames);
				Assert.True(warRepository.TryGetWarInstanceOpposingEmpires(player, third, out WarInstance ownWar));
				Assert.Equal(WarGroup.Role.Attacker, ownWar.GetRole(player));
				Assert.Equal(0, ownWar.GetWarGroup(player.Index).ForceTruceCooldown);
				Assert.Equal(2, ownWar.GetWarGroup(third.Index).ForceTruceCooldown);
				Assert.Equal(5f, ownWar.GetWarGroup(player.Index).WarExhaust);
				foreach (WarInstance thirdWar in warRepository.Where(item => item.Contains(third)).ToArray())
				{
					Assert.Equal(PostOrderResponse.Processed, Post(third.PlayerControllers.Server, new OrderDestroyWarInstance(thirdWar.GUID), MaximumFrames));
				}

				frames = 0;
				DiplomaticContract war = Offer(screen, ai, "DeclareWar");
				PlayerLoop.Run(() => war.State == DiplomaticContractState.Signed || ++frames > MaximumFrames);
				Assert.Equal("DiplomaticRelationStateWar", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());
				Assert.Equal("DiplomaticRelationStateWar", ai.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(player).State.Name.ToString());
				IDiplomaticWarRepositoryService wars = Services.GetService<IDiplomaticWarRepositoryService>();
				PlayerLoop.Run(() => wars.TryGetWarInstanceOpposingEmpires(player, ai, out _) || ++frames > MaximumFrames);
				Assert.True(wars.TryGetWarInstanceOpposingEmpires(player, ai, out WarInstance instance));
				Assert.Equal(WarGroup.Role.Attacker, instance.GetRole(player));

				// A won battle's war points (given by the game's order, as the battle's end gives them) turn into war exhaust as the
				// turn ends; the winner forces a truce, as the negotiation window's confirmation does, and the AI accepts it.
				frames = 0;
				Assert.Equal(PostOrderResponse.Processed, Post(player.PlayerControllers.Client, new OrderTransferWarPoints(instance.GUID, player.Index, 10f, WarEmpire.Sources.SpaceBattle), MaximumFrames));
				Assert.True(Services.GetService<IEndTurnService>().TryToEndTurn());
				PlayerLoop.Run(() => instance.GetWarGroup(player.Index).WarExhaust > 0f || ++frames > MaximumFrames);
				Assert.True(instance.GetWarGroup(ai.Index).WarExhaust < 0f);
				PlayerLoop.Run(() => client.CurrentState is GameClientState_Turn_Main || ++frames > MaximumFrames);
				Assert.True(foreignAffairs.CanForceTruce(ai));
				Assert.Equal(PostOrderResponse.Processed, Post(player.PlayerControllers.Client, new OrderProposeForceTruce(instance, player, ai), MaximumFrames));
				PlayerLoop.Run(() => foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString() != "DiplomaticRelationStateWar" || ++frames > MaximumFrames);
				Assert.Equal("DiplomaticRelationStateTruce", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());
				Assert.Equal("DiplomaticRelationStateTruce", ai.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(player).State.Name.ToString());
				// The loser pays the winner its tribute in money each turn, and the player is told of the answer in its window.
				PlayerLoop.Run(() => Gui.GuiNotificationService.GetNotification<NotificationForceTruceAnswered>() != null || ++frames > MaximumFrames);
				Assert.True(player.GetPropertyValue("DiplomaticTributeNetEmpireMoney") > 0f);
				Assert.Equal(-player.GetPropertyValue("DiplomaticTributeNetEmpireMoney"), ai.GetPropertyValue("DiplomaticTributeNetEmpireMoney"));
				GuiNotification truceAnswered = Gui.GuiNotificationService.GetNotification<NotificationForceTruceAnswered>();
				Assert.NotNull(truceAnswered);
				Gui.GuiNotificationService.ToggleGuiNotification(truceAnswered);
				ForceTruceAnsweredNotificationWindow truceWindow = Gui.GuiService.GetWindow<ForceTruceAnsweredNotificationWindow>();
				PlayerLoop.Run(() => truceWindow.Visible || ++frames > MaximumFrames);
				Assert.False(string.IsNullOrEmpty(truceWindow.LooserLabel.Text));
				Gui.GuiNotificationService.ToggleGuiNotification(truceAnswered);
				PlayerLoop.Run(() => !truceWindow.Visible || ++frames > MaximumFrames);

				// An alliance made with the third empire is joined by the one at truce, whom the player invites through the window.
				frames = 0;
				Offer(screen, third, "ProposeAllianceRelation");
				PlayerLoop.Run(() => alliances.FindAllianceOf(player) != null || ++frames > MaximumFrames);
				DiplomaticContract invitation = Offer(screen, ai, "ProposeAllianceRelation");
				PlayerLoop.Run(() => alliances.FindAllianceOf(ai) != null || ++frames > MaximumFrames);
				Assert.Equal(DiplomaticContractState.Signed, invitation.State);
				Assert.Equal(3, alliances.FindAllianceOf(player).EmpireCount);
				Assert.Same(alliances.FindAllianceOf(player), alliances.FindAllianceOf(ai));
				Assert.Equal("DiplomaticRelationStateAlliance", foreignAffairs.GetDiplomaticRelation(ai).State.Name.ToString());
				Assert.Equal("DiplomaticRelationStateAlliance", third.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(ai).State.Name.ToString());
				// No window, score event or notification element is missing on the way.
				Assert.Empty(missing.Errors);
			}
		}

		// The other empire, met as both see each other, proposes a peace and 7 of its money to the player, its orders posted as its own
		// player's client posts them (the contract stub, the terms, the proposal); the proposal's notification shows in its window, with the
		// amount and the deal's greeting, whose refuse button answers it: the contract is refused and its peace is not applied to either
		// empire. No window, score event or notification element is missing on the way.
		[Fact]
		public void AContractProposedToThePlayerIsRefusedThroughItsNotification()
		{
			using (Definitions.MissingDataErrors missing = new Definitions.MissingDataErrors())
			using (Definitions.ProgramRun program = new Definitions.ProgramRun())
			{
				Cyrotor.Unity.Framework.Application.Registry.SetValue("GameSettings/Game/CompetitorCount", "2");
				GameClient client = program.NewSingleGame(MaximumFrames);
				MajorEmpire player = client.Game.Empires.OfType<MajorEmpire>().First(), other = client.Game.Empires.OfType<MajorEmpire>().Last();
				DepartmentOfForeignAffairs foreignAffairs = player.GetAgency<DepartmentOfForeignAffairs>();
				IEventService events = Services.GetService<IEventService>();
				// The player has discovered the academy (as a fleet's sight does), whose hero gauges the meeting's score event feeds.
				((global::Game)client.Game).Academy.WorldAcademy.Visibility.SetLayer(player, EntityVisibility.Layer.Known);
				events.Notify(new EventEmpireSeen(player, other, other.GetAgency<DepartmentOfTheInterior>().HomeSystem, null));
				events.Notify(new EventEmpireSeen(other, player, player.GetAgency<DepartmentOfTheInterior>().HomeSystem, null));
				int frames = 0;
				PlayerLoop.Run(() => (foreignAffairs.HasMetAnyMajorEmpire && Gui.GuiGameWindowService.GameReady) || ++frames > MaximumFrames);

				DiplomaticContract contract = null;
				Services.GetService<IDiplomaticContractRepositoryService>().InitializeAndStartContractStub(other, player, ContractStubDefinition.Names.Negotiation, out _, (ready, result, ticket) => contract = ready);
				PlayerLoop.Run(() => contract != null || ++frames > MaximumFrames);
				DiplomaticTerm peace = Databases.GetDatabase<DiplomaticTermDefinition>(false).GetValue("ProposePeaceRelation").InstantiateTerm(other, other, player);
				DiplomaticTerm money = ((DiplomaticTermResourceExchangeDefinition)Databases.GetDatabase<DiplomaticTermDefinition>(false).GetValue("ResourceDeal")).InstantiateTerm(other, other, player, "EmpireMoney", 7f);
				Assert.Equal(PostOrderResponse.Processed, Post(other.PlayerControllers.Client, new OrderChangeDiplomaticContractTermsCollection(contract, new List<DiplomaticTermChange> { DiplomaticTermChange.Add(peace), DiplomaticTermChange.Add(money) }), MaximumFrames));
				Assert.Equal(PostOrderResponse.Processed, Post(other.PlayerControllers.Client, new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Proposed), MaximumFrames));
				PlayerLoop.Run(() => Gui.GuiNotificationService.GetNotification<NotificationDiplomaticContractStateChange>() != null || ++frames > MaximumFrames);
				GuiNotification proposal = Gui.GuiNotificationService.GetNotification<NotificationDiplomaticContractStateChange>();
				Assert.NotNull(proposal);
				Gui.GuiNotificationService.ToggleGuiNotification(proposal);
				DiplomaticInteractionNotificationWindow window = Gui.GuiService.GetWindow<DiplomaticInteractionNotificationWindow>();
				PlayerLoop.Run(() => window.Visible || ++frames > MaximumFrames);
				PlayerLoop.RunFrame();
				Assert.True(window.RefuseButton.Visible);
				Assert.Equal("7", window.ContributionPanel.HisTermsTable.GetChildren<ContributionTermLine>(true).Single(line => line.GuiTerm != null).QuantityTextField.Label.Text);
				Assert.Equal("We propose you a deal of resources.", window.MoodMessageLabel.Text);
				// Both empires are told of the refusal.
				HashSet<object> told = new HashSet<object>();
				events.EventRaised += (sender, e) =>
				{
					EventDiplomaticContractStateChange change = e.RaisedEvent as EventDiplomaticContractStateChange;
					if (change != null && change.DiplomaticContract == contract && contract.State == DiplomaticContractState.Refused)
					{
						told.Add(change.Empire);
					}
				};
				window.SendMessage("OnRefuseCb", null);
				PlayerLoop.Run(() => (contract.State != DiplomaticContractState.Proposed && Gui.GuiNotificationService.GetNotification<NotificationDiplomaticContractStateChange>() == null) || ++frames > MaximumFrames);
				Assert.Equal(DiplomaticContractState.Refused, contract.State);
				Assert.Null(Gui.GuiNotificationService.GetNotification<NotificationDiplomaticContractStateChange>());
				Assert.Equal(new HashSet<object> { player, other }, told);
				Assert.Equal("DiplomaticRelationStateColdWar", foreignAffairs.GetDiplomaticRelation(other).State.Name.ToString());
				Assert.Equal("DiplomaticRelationStateColdWar", other.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(player).State.Name.ToString());
				Assert.Empty(missing.Errors);
			}
		}

		// The major empires see each other's home system, as their vision tells it.
		internal static void MeetEachOther(MajorEmpire[] majors)
		{
			IEventService events = Services.GetService<IEventService>();
			foreach (MajorEmpire empire in majors)
			{
				foreach (MajorEmpire other in majors.Where(other => other != empire))
				{
					events.Notify(new EventEmpireSeen(empire, other, other.GetAgency<DepartmentOfTheInterior>().HomeSystem, null));
				}
			}
		}

		// The screen's sector of the other empire opens the negotiation window on a new contract.
		static NegotiationModalWindow Open(DiplomacyScreen screen, Empire other)
		{
			int frames = 0;
			screen.SendMessage("OnClickEmpireSector", screen.EmpireSectorsContainer.GetChildren<EmpireSector>(true).Single(item => item.InspectedGuiEmpire?.Empire == other));
			NegotiationModalWindow window = Gui.GuiService.GetWindow<NegotiationModalWindow>();
			PlayerLoop.Run(() => window.CurrentContract != null || ++frames > MaximumFrames);
			PlayerLoop.RunFrame();
			Assert.True(window.Visible);
			return window;
		}

		// A term's line in a side's terms adds the term to the contract, which then holds that many terms.
		static void Select(NegotiationTermsPanel terms, string termName, DiplomaticContract contract, int count)
		{
			int frames = 0;
			terms.TermsTable.GetChildren<TermLine>(true).Single(item => item.GuiTerm?.Name == termName).SendMessage("OnSelectTermCb", null);
			PlayerLoop.Run(() => contract.Options[0].Terms.Count == count || ++frames > MaximumFrames);
			PlayerLoop.RunFrame();
		}

		// The window is opened, the term's line adds the term to the contract, and the offer is made.
		internal static DiplomaticContract Offer(DiplomacyScreen screen, Empire other, string termName)
		{
			int frames = 0;
			NegotiationModalWindow window = Open(screen, other);
			DiplomaticContract contract = window.CurrentContract;
			Select(window.MyTermsPanel, termName, contract, 1);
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

				// A term that asks for more money than its provider holds can't be applied, so it is not added to the contract.
				DiplomaticContract demand = new DiplomaticContract((GameEntityGUID)11UL, first, second, 1);
				demand.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(new DiplomaticTermResourceExchange(exchange, first, second, first, "EmpireMoney", 20f)));
				Assert.Empty(demand.Options[0].Terms);
				// A refresh of a term that the contract doesn't hold changes nothing.
				demand.ApplyDiplomaticTermChange(DiplomaticTermChange.Refresh(new DiplomaticTermResourceExchange(exchange, first, first, second, "EmpireMoney", 1f), 5));
				Assert.Empty(demand.Options[0].Terms);
			}
			finally
			{
				Services.RemoveService<IEndTurnService>();
				Databases.RollbackTo(revision);
			}
		}

		// A term added to a clone of a contract (the server's trial of a negotiation's changes) takes an index of its own, so that
		// removing the contract's first term from the clone leaves it.
		[Fact]
		public void ATermAddedToACloneOfAContractTakesAnIndexOfItsOwn()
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
				DiplomaticContract contract = new DiplomaticContract((GameEntityGUID)10UL, first, second, 1);
				contract.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(new DiplomaticTermResourceExchange(exchange, first, first, second, "EmpireMoney", 5f)));

				DiplomaticContract clone = contract.Clone();
				DiplomaticTermResourceExchange added = new DiplomaticTermResourceExchange(exchange, first, second, first, "EmpireMoney", 3f);
				clone.ApplyDiplomaticTermChange(DiplomaticTermChange.Add(added));
				clone.ApplyDiplomaticTermChange(DiplomaticTermChange.Remove(contract.Options[0].Terms[0].Index));
				Assert.Same(added, Assert.Single(clone.Options[0].Terms));
				Assert.Single(contract.Options[0].Terms);
			}
			finally
			{
				Services.RemoveService<IEndTurnService>();
				Databases.RollbackTo(revision);
			}
		}

		// A pressure effect that multiplies the pressure bonus by more than one raises it, and one that multiplies it by less lowers it.
		[Fact]
		public void APressureBonusFactorAboveOneIsPositive()
		{
			int revision = Databases.CurrentRevision;
			try
			{
				foreach ((string name, string factor) in new[] { ("PressureRaised", "1.5"), ("PressureLowered", "0.5") })
				{
					Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor modifier = new Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor { Value = factor, TargetProperty = "ContextualDiplomacyPressureBonus", Operation = SimulationModifierDescriptor.ModifierOperation.Multiplication };
					Databases.GetDatabase<SimulationDescriptor>(true).Add(Assign(new SimulationDescriptor { SimulationModifierDescriptors = new SimulationModifierDescriptor[] { modifier } }, "Name", name));
				}
				Databases.Commit();
				DiplomaticPressureEffectDefinition_Turns effect = new DiplomaticPressureEffectDefinition_Turns { XmlSerializableSimulationDescriptorReferencesOnInitiator = new[] { new SimulationDescriptorReference("PressureRaised") }, XmlSerializableSimulationDescriptorReferencesOnTarget = new[] { new SimulationDescriptorReference("PressureLowered") } };
				effect.GetPressureEffectTypes(out DiplomaticPressureEffectDefinition.EffectType onInitiator, out DiplomaticPressureEffectDefinition.EffectType onTarget);
				Assert.Equal(DiplomaticPressureEffectDefinition.EffectType.Positive, onInitiator);
				Assert.Equal(DiplomaticPressureEffectDefinition.EffectType.Negative, onTarget);
			}
			finally
			{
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
