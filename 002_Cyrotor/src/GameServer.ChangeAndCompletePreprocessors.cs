/*
 * Checks incoming orders against the current game state on the server, returns false to reject
 * one, and often writes extra data into the order before returning true. Diplomatic contract state
 * changes get the most work: the contract is checked, empire-point costs are computed, and the
 * requested state may be rewritten. Then a final transition check runs on the result. Term changes
 * are checked one by one, either against the live contract or against a throwaway clone that takes
 * each change in turn. The quest, turn and alliance handlers get their services from the Services
 * locator and fill in result fields on the order, and alliance creation also posts follow-up
 * war-merge orders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, Cyrotor.Unity.Framework.IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Rejects bad or unaffordable proposals and rewrites the order as it goes: it may force the
	/// state to Inactive or Signed, fall back to Ignored or Refused, swap the option index, or fill
	/// in the cost fields. Each of these rewrites comes before the final IsTransitionPossible
	/// check, which therefore judges the state that will actually be applied.
	/// </summary>
	private bool ChangeDiplomaticContractStatePreprocessor(OrderChangeDiplomaticContractState order)
	{
        Game.Assert(!(order == null));
		if (!order.ContractGUID.IsValid)
		{
			Game.LogError("ContractGUID is invalid.", new object[0]);
			return false;
		}
		IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
        Game.Assert(!(diplomaticContractRepositoryService == null));
		DiplomaticContract diplomaticContract;
		if (!diplomaticContractRepositoryService.TryGetValue(order.ContractGUID, out diplomaticContract))
		{
			Game.LogError("Can't retrieve the contract {0}.", new object[]
			{
				order.ContractGUID
			});
			return false;
		}
        Game.Assert(diplomaticContract != null && diplomaticContract.Options != null);
		if (diplomaticContract.Options.Count == 0)
		{
			Game.LogError("The contract {0} is empty.", new object[]
			{
				order.ContractGUID
			});
			return false;
		}
		// Only the total across options is checked below, so options with 0 and 2 terms give
		// termCount 2 and pass.
		int termCount = 0;
		for (int i = 0; i < diplomaticContract.Options.Count; i++)
		{
            Game.AssertNotNull(diplomaticContract.Options[i].Terms);
			termCount += diplomaticContract.Options[i].Terms.Count;
		}
		// Inactive and Negotiation are the only target states that may have no terms at all.
		if (order.DiplomaticContractNewState != DiplomaticContractState.Inactive && order.DiplomaticContractNewState != DiplomaticContractState.Negotiation && termCount == 0)
		{
			Game.LogWarning("The contract contains an empty option (state: {0}).", new object[]
			{
				order.DiplomaticContractNewState
			});
			return false;
		}
		// If either side has been eliminated, the requested state is replaced with Inactive, so
		// the Proposed-only steps below are skipped and the final transition check decides the
		// order's fate.
		if (diplomaticContract.EmpireWhichProposes.HasBeenEliminated || diplomaticContract.EmpireWhichReceives.HasBeenEliminated)
		{
			order.DiplomaticContractNewState = DiplomaticContractState.Inactive;
		}
		// Ultimatums skip the alliance lock check; every other proposal fails while an involved
		// alliance is locked by another pending contract.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Proposed && diplomaticContract.GetPropositionMethod() != DiplomaticContract.PropositionMethod.Ultimatum)
		{
			IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
			if (allianceRepositoryService.IsAllianceLocked(diplomaticContract))
			{
				Game.LogWarning("Preprocessor failed because at least one of the involved alliance is locked due to another pending contract.", new object[0]);
				return false;
			}
		}
		if (order.DiplomaticContractNewState == DiplomaticContractState.Proposed)
		{
			// Each net cost starts as the empire's current investment with its sign flipped and
			// then adds the empire-point costs of every term. Example: an investment of 10 with
			// term costs 4 and 3 gives -10 + 4 + 3 = -3.
			float proposerNetCost = -diplomaticContract.EmpireWhichProposesEmpirePointInvestment;
			float receiverNetCost = -diplomaticContract.EmpireWhichReceivesEmpirePointInvestment;
			for (int j = 0; j < diplomaticContract.Options.Count; j++)
			{
				DiplomaticOption diplomaticOption = diplomaticContract.Options[j];
				for (int k = 0; k < diplomaticOption.Terms.Count; k++)
				{
					DiplomaticTerm diplomaticTerm = diplomaticOption.Terms[k];
					IDiplomaticCost[] diplomaticCosts = diplomaticTerm.DiplomaticCosts;
					if (diplomaticCosts != null)
					{
						for (int l = 0; l < diplomaticCosts.Length; l++)
						{
							IDiplomaticCost diplomaticCost = diplomaticCosts[l];
							// Only empire-point costs count here; costs in other resources are
							// ignored by this affordability check.
							if (diplomaticCost.ResourceName == DepartmentOfTheTreasury.Resources.EmpireEmpirePoint)
							{
								// The same cost entry is valued separately for each empire, so one
								// term can charge the proposer and the receiver different amounts.
								float proposerCost = diplomaticCost.GetValueFor(diplomaticContract.EmpireWhichProposes, diplomaticTerm);
								proposerNetCost += proposerCost;
								float receiverCost = diplomaticCost.GetValueFor(diplomaticContract.EmpireWhichReceives, diplomaticTerm);
								receiverNetCost += receiverCost;
							}
						}
					}
				}
			}
            Game.Assert(diplomaticContract.EmpireWhichProposes != null && diplomaticContract.EmpireWhichReceives != null);
			DepartmentOfTheTreasury departmentOfTheTreasury = diplomaticContract.EmpireWhichProposes.GetAgency<DepartmentOfTheTreasury>();
            Game.Assert(!(departmentOfTheTreasury == null));
			// The treasury is asked about a transfer of the negated net cost, so a net cost of 7
			// is checked as a transfer of -7. Since the value is passed by ref, the figure in the
			// warning is the one the treasury left behind.
			float signedCost = -proposerNetCost;
			if (!departmentOfTheTreasury.IsTransferOfResourcePossible(diplomaticContract.EmpireWhichProposes.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref signedCost))
			{
				Game.LogWarning("Can't change the status of the diplomatic contract {0} to {1} because the empire which proposes can't afford the cost of {2} empire points.", new object[]
				{
					diplomaticContract.GUID,
					order.DiplomaticContractNewState,
					signedCost
				});
				return false;
			}
			// The receiver is checked only after the proposer passes, so a proposal fails on the
			// first empire that can't pay.
			departmentOfTheTreasury = diplomaticContract.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
            Game.Assert(!(departmentOfTheTreasury == null));
			signedCost = -receiverNetCost;
			if (!departmentOfTheTreasury.IsTransferOfResourcePossible(diplomaticContract.EmpireWhichReceives.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref signedCost))
			{
				Game.LogWarning("Can't change the status of the diplomatic contract {0} to {1} because the empire which receives can't afford the cost of {2} empire points.", new object[]
				{
					diplomaticContract.GUID,
					order.DiplomaticContractNewState,
					signedCost
				});
				return false;
			}
			// The net costs are stored on the order only when both empires can afford them.
			order.EmpireWhichProposesEmpirePointCost = proposerNetCost;
			order.EmpireWhichReceivesEmpirePointCost = receiverNetCost;
		}
		// This runs after the cost check, so an automatic contract or a declaration keeps the costs
		// just set on the order while it jumps straight to Signed: nobody answers either.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Proposed)
		{
			DiplomaticContract.PropositionMethod propositionMethod = diplomaticContract.GetPropositionMethod();
			if (propositionMethod == DiplomaticContract.PropositionMethod.Automatic || propositionMethod == DiplomaticContract.PropositionMethod.Declaration)
			{
				order.DiplomaticContractNewState = DiplomaticContractState.Signed;
			}
		}
		// Automatic contracts and declarations already left Proposed above, so only the other proposition methods
		// reach this check.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Proposed)
		{
			DiplomaticContract.PropositionMethod propositionMethod = diplomaticContract.GetPropositionMethod();
			if (propositionMethod == DiplomaticContract.PropositionMethod.Ultimatum)
			{
				// An ultimatum is refused while the same proposer and receiver, in that order,
				// already have a proposed contract that is itself an ultimatum.
				DiplomaticContract proposedUltimatum = null;
				if (diplomaticContractRepositoryService.TryGetProposedDiplomaticContract(diplomaticContract.EmpireWhichProposes, diplomaticContract.EmpireWhichReceives, out proposedUltimatum) && proposedUltimatum.GetPropositionMethod() == DiplomaticContract.PropositionMethod.Ultimatum)
				{
					Game.LogWarning("Ultimatum cannot go in state {0} while another ultimatum is in state Proposed.", new object[]
					{
						order.DiplomaticContractNewState
					});
					return false;
				}
			}
		}
		if (order.DiplomaticContractNewState == DiplomaticContractState.Signed && !diplomaticContract.IsTransitionPossible(DiplomaticContractState.Signed, order.OptionIndex))
		{
			if (diplomaticContract.GetPropositionMethod() == DiplomaticContract.PropositionMethod.Ultimatum)
			{
				// The loop keeps overwriting the index, so the last signable option wins. If
				// options 0 and 2 can both be signed, 2 is used; if none can, the order keeps its
				// index and fails later.
				int signableOptionIndex = -1;
				for (int m = 0; m < diplomaticContract.Options.Count; m++)
				{
					if (diplomaticContract.IsTransitionPossible(DiplomaticContractState.Signed, m))
					{
						signableOptionIndex = m;
					}
				}
				if (signableOptionIndex >= 0)
				{
					Game.LogWarning("Ultimatum will be signed with option {0} instead of option {1} which is not valid.", new object[]
					{
						signableOptionIndex,
						order.OptionIndex
					});
					order.OptionIndex = signableOptionIndex;
				}
			}
			else if (diplomaticContract.IsTransitionPossible(DiplomaticContractState.Ignored, 0))
			{
				Game.LogWarning("The transition between state {0} and state {1} is invalid for contract {2} because it can't be applied, the new diplomatic contract state will be set to Ignored.", new object[]
				{
					diplomaticContract.State,
					order.DiplomaticContractNewState,
					order.ContractGUID
				});
				order.DiplomaticContractNewState = DiplomaticContractState.Ignored;
			}
			else
			{
				Game.LogWarning("The transition between state {0} and state {1} is invalid for contract {2} because it can't be applied, the new diplomatic contract state will be set to Refused.", new object[]
				{
					diplomaticContract.State,
					order.DiplomaticContractNewState,
					order.ContractGUID
				});
				order.DiplomaticContractNewState = DiplomaticContractState.Refused;
			}
		}
		if (!diplomaticContract.IsTransitionPossible(order.DiplomaticContractNewState, order.OptionIndex))
		{
			Game.LogWarning("The transition between state {0} and state {1} is invalid for contract {2}.", new object[]
			{
				diplomaticContract.State,
				order.DiplomaticContractNewState,
				order.ContractGUID
			});
			return false;
		}
		// A refusal or an ignored contract hands each empire's investment back as a negative cost,
		// so an investment of 5 becomes a cost of -5. Both investments on the contract itself are
		// set to 0 here, during preprocessing.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Refused || order.DiplomaticContractNewState == DiplomaticContractState.Ignored)
		{
			order.EmpireWhichProposesEmpirePointCost = -diplomaticContract.EmpireWhichProposesEmpirePointInvestment;
			order.EmpireWhichReceivesEmpirePointCost = -diplomaticContract.EmpireWhichReceivesEmpirePointInvestment;
			diplomaticContract.EmpireWhichProposesEmpirePointInvestment = 0f;
			diplomaticContract.EmpireWhichReceivesEmpirePointInvestment = 0f;
		}
		return true;
	}

	/// <summary>
	/// Only contracts in Negotiation accept term changes, and only Add actions are checked. When
	/// SimulateTermsApplicationOnPreprocessor is set, each change is applied to a clone so that
	/// later Add checks see the earlier changes; otherwise every Add is checked against the
	/// unchanged contract.
	/// </summary>
	private bool ChangeDiplomaticContractTermsCollectionPreprocessor(OrderChangeDiplomaticContractTermsCollection order)
	{
        Game.Assert(!(order == null));
		if (!order.ContractGUID.IsValid)
		{
			Game.LogError("ContractGUID is invalid.", new object[0]);
			return false;
		}
		if (order.DiplomaticTermChanges == null || order.DiplomaticTermChanges.Count == 0)
		{
			Game.LogError("OrderChangeDiplomaticContractTermsCollection constains no diplomatic term changes.", new object[0]);
			return false;
		}
		IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
        Game.Assert(!(diplomaticContractRepositoryService == null));
		DiplomaticContract diplomaticContract;
		if (!diplomaticContractRepositoryService.TryGetValue(order.ContractGUID, out diplomaticContract))
		{
			Game.LogError("Can't retrieve the contract {0}.", new object[]
			{
				order.ContractGUID
			});
			return false;
		}
        Game.Assert(!(diplomaticContract == null));
		if (diplomaticContract.State != DiplomaticContractState.Negotiation)
		{
			Game.LogWarning("The contract {0} is not in negotiation state ({1}).", new object[]
			{
				order.ContractGUID,
				diplomaticContract.State
			});
			return false;
		}
		// The clone keeps the simulated changes off the live contract; the live contract is used
		// directly only when nothing will be applied here.
		DiplomaticContract targetContract = order.SimulateTermsApplicationOnPreprocessor ? diplomaticContract.Clone() : diplomaticContract;
		IDiplomaticContractManagement diplomaticContractManagement = targetContract;
		for (int i = 0; i < order.DiplomaticTermChanges.Count; i++)
		{
			DiplomaticTermChange diplomaticTermChange = order.DiplomaticTermChanges[i];
            Game.Assert(!(diplomaticTermChange == null));
			switch (diplomaticTermChange.Action)
			{
			case System.ComponentModel.CollectionChangeAction.Add:
				// The option index must fall within the target contract's current options: with 2
				// options, only 0 and 1 pass.
				if (diplomaticTermChange.OptionIndex < 0 || diplomaticTermChange.OptionIndex >= targetContract.Options.Count)
				{
					Game.LogError("Preprocessor failed because it could not add term in option #{0}, contract has {1} options available.", new object[]
					{
						diplomaticTermChange.OptionIndex,
						diplomaticContract.Options.Count
					});
					return false;
				}
				DiplomaticOption option = targetContract.Options[diplomaticTermChange.OptionIndex];
				// The term's own prerequisites are checked against the target contract and option,
				// using the foreign affairs check tags.
				if (!diplomaticTermChange.Term.CanApplyTerm(targetContract, option, DepartmentOfForeignAffairs.TermPrerequisiteCheckTags))
				{
					Game.LogWarning("Preprocessor failed because term '{0}' is not valid to be added in contract #{1}.", new object[]
					{
						diplomaticTermChange.Term.Definition.Name,
						targetContract.GUID
					});
					return false;
				}
				break;
			}
			// Every change, whatever its action, is applied to the clone after its check, so it
			// shapes the checks of the changes that follow it.
			if (order.SimulateTermsApplicationOnPreprocessor)
			{
				diplomaticContractManagement.ApplyDiplomaticTermChange(diplomaticTermChange);
			}
		}
		// The clone is disposed once every change has passed; the live contract is never modified
		// by this method.
		if (order.SimulateTermsApplicationOnPreprocessor)
		{
			targetContract.Dispose();
		}
		return true;
	}

	/// <summary>
	/// Only the major and minor Unknown relation names are rejected; any other name passes without
	/// further checks.
	/// </summary>
	private bool ChangeDiplomaticRelationStatePreprocessor(OrderChangeDiplomaticRelationState order)
	{
		if (order.NewDiplomaticRelationStateName == DiplomaticRelationState.Names.Major.Unknown || order.NewDiplomaticRelationStateName == DiplomaticRelationState.Names.Minor.Unknown)
		{
			Diagnostics.LogWarning("GameServer.ChangeDiplomaticRelationStatePreprocessor failed: trying to change the relation between empire {0} and empire {1} to an unknown one.", new object[]
			{
				order.InitiatorEmpireIndex,
				order.TargetEmpireIndex
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Both indices are checked against game.Empires and must point to a major empire and a minor
	/// empire in that order. The quest request is then handled here, with true as its third
	/// argument, and the order is accepted even when no quest is available, since QuestAvailable
	/// carries that result.
	/// </summary>
	private bool CheckIfMinorQuestAvailablePreprocessor(OrderCheckIfMinorQuestAvailable order)
	{
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		if (questManagementService == null)
		{
			Game.LogWarning("preprocessor failed because the quest management service is not available.", new object[0]);
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			Game.LogWarning("preprocessor failed because the game service is not available.", new object[0]);
			return false;
		}
		Game game = gameService.Game as Game;
		if (game == null)
		{
			Game.LogWarning("preprocessor failed because the game is not available.", new object[0]);
			return false;
		}
		if (order.EmpireIndex < 0 || order.EmpireIndex >= game.Empires.Length)
		{
			Game.LogWarning("preprocessor failed because the empire index {0} is not valid.", new object[]
			{
				order.EmpireIndex
			});
			return false;
		}
		if (order.MinorEmpireIndex < 0 || order.MinorEmpireIndex >= game.Empires.Length)
		{
			Game.LogWarning("preprocessor failed because the minor empire index {0} is not valid.", new object[]
			{
				order.MinorEmpireIndex
			});
			return false;
		}
		MajorEmpire majorEmpire = game.Empires[order.EmpireIndex] as MajorEmpire;
		if (majorEmpire == null)
		{
			Game.LogWarning("preprocessor failed because the empire#{0} is not a major empire.", new object[]
			{
				order.EmpireIndex
			});
			return false;
		}
		MinorEmpire minorEmpire = game.Empires[order.MinorEmpireIndex] as MinorEmpire;
		if (minorEmpire == null)
		{
			Game.LogWarning("preprocessor failed because the empire#{0} is not a minor empire.", new object[]
			{
				order.MinorEmpireIndex
			});
			return false;
		}
		// The answer is stored on the order, so the order carries the outcome of the request.
		order.QuestAvailable = questManagementService.HandleMinorFactionQuestRequest(majorEmpire, minorEmpire, true);
		return true;
	}

	/// <summary>
	/// Stamps the order with the current turn from the end-turn service and never rejects it.
	/// </summary>
	private bool CompleteQuestPreprocessor(OrderCompleteQuest order)
	{
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		order.Turn = endTurnService.Turn;
		return true;
	}

	/// <summary>
	/// Creating an alliance requires the repository to allow it and the empire count to stay within
	/// MaxEmpiresPerAlliance. The order then gets a freshly generated GUID and a GUI element name,
	/// and the war-merge orders are posted through the server player controller before this order
	/// is accepted.
	/// </summary>
	private bool CreateAlliancePreprocessor(OrderCreateAlliance order)
	{
		Game.AssertNotNull(order);
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!allianceRepositoryService.CanCreateAlliance)
		{
			Game.LogError("Order preprocessor failed because the alliance could not be created.", new object[0]);
			return false;
		}
		if (order.EmpireIndices.Length > allianceRepositoryService.MaxEmpiresPerAlliance)
		{
			Game.LogError("Order preprocessor failed because the number of empires overcomes the alliance max size.", new object[0]);
			return false;
		}
		// The GUID is generated and written to the order before the naming and war-merge steps, so
		// it stays on the order even if one of those later steps fails.
		GameEntityGUID gUID = gameEntityRepositoryService.GenerateGUID();
		if (!gUID.IsValid)
		{
			Game.LogError("Order preprocessor failed because it could not generate a valid GUID.", new object[0]);
			return false;
		}
		order.GUID = gUID;
		StaticString allianceGuiElement = allianceRepositoryService.GetAllianceGuiElement();
		if (StaticString.IsNullOrEmpty(allianceGuiElement))
		{
			GameServer.LogError("Could not generate a name for alliance.", new object[0]);
			return false;
		}
		order.AllianceGuiElementName = allianceGuiElement;
		// Merge orders are collected into a local queue first, so none are posted if
		// GenerateMergeWarsOrders returns false.
		Queue<Cyrotor.Unity.Game.Orders.Order> queue = new Queue<Cyrotor.Unity.Game.Orders.Order>();
		if (!WarInstanceHelper.GenerateMergeWarsOrders(order.EmpireIndices, queue))
		{
			GameServer.LogError("Order preprocessor failed because it could not merge wars properly", new object[0]);
			return false;
		}
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = (IPlayerControllerRepositoryControl)Services.GetService<IPlayerControllerRepositoryService>();
		// The follow-up orders go out under the player controller with the id "server".
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		AssertNotNull(playerControllerById);
		// Dequeuing posts the orders in the order they were generated.
		while (queue.Count > 0)
		{
			playerControllerById.PostOrder(queue.Dequeue());
		}
		return true;
	}
}
