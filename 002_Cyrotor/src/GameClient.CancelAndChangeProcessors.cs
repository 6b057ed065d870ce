/*
 * Holds part of GameClient: coroutine processors that each apply one kind of received order to the
 * client's game state. Most processors first log the order and check its empire indices or GUIDs
 * against this.Game and the repositories fetched through Services.GetService, then log an error
 * and stop with yield break on the first failed check. The changes go through game services,
 * empire agencies or the contract itself. None of these coroutines yields a value, so a processor
 * does all its work in its first MoveNext call.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

	public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
	{
		/// <summary>
		/// Adds a team to a minigame after checking every empire index and the minigame GUID. Each
		/// entry of order.Empires must lie in [0, EmpiresCount). With 4 empires, {0, 3} passes but
		/// {0, 4} fails. A single bad index aborts the whole order, so no partial team is ever
		/// built.
		/// </summary>
		private IEnumerator BuildMinigameTeamProcessor(OrderBuildMinigameTeam order)
		{
			global::Game.AssertNotNull<OrderBuildMinigameTeam>(order);
			order.Log();
			for (int i = 0; i < order.Empires.Length; i++)
			{
				if (order.Empires[i] < 0 || order.Empires[i] >= this.Game.EmpiresCount)
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid EmpireIndex", new object[]
					{
						base.GetType(),
						order.GetType()
					});
					// Stops the coroutine with nothing changed. The remaining indices are not
					// checked.
					yield break;
				}
			}
			if (!order.MinigameGUID.IsValid)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid MinigameGUID", new object[]
				{
					base.GetType(),
					order.GetType()
				});
				yield break;
			}
			IMinigamesManagementService minigamesManagementService = Services.GetService<IMinigamesManagementService>();
			global::Game.AssertNotNull<IMinigamesManagementService>(minigamesManagementService);
			// The name and empire array are passed through from the order as they are. Any further
			// rules on them are left to the minigames service.
			minigamesManagementService.BuildMinigameTeam(order.MinigameGUID, order.TeamName, order.Empires);
			yield break;
		}

		/// <summary>
		/// Pays to cancel a pirate attack. The active pirate mark is looked up with
		/// order.ActionEmpireIndex, while the money is taken from the empire at order.EmpireIndex.
		/// The lookup comes first, so a missing mark costs nothing.
		/// </summary>
		private IEnumerator CancelAttackSystemPirateDiplomaticActionProcessor(OrderCancelAttackSystemPirateDiplomaticAction order)
		{
			IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
			global::Game.AssertNotNull<IPiratesManagementService>(piratesManagementService);
			AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = piratesManagementService.GetActivePirateMark(order.ActionEmpireIndex);
			if (attackSystemPirateDiplomaticAction == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Pirate mark for Empire#{2}.", new object[]
				{
					base.GetType(),
					order.GetType(),
					order.ActionEmpireIndex
				});
				yield break;
			}
			global::Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid EmpireIndex");
			Empire empire = this.Game.Empires[order.EmpireIndex];
			global::Game.AssertNotNull<Empire>(empire);
			DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
			global::Game.AssertNotNull<DepartmentOfTheTreasury>(agency);
			// A negative amount debits the treasury: a Cost of 50 becomes a transfer of -50
			// EmpireMoney. If the transfer fails, the bounty is not paid.
			if (!agency.TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Cost))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Failed to transfer {2} {3} on {4}.", new object[]
				{
					base.GetType(),
					order.GetType(),
					-order.Cost,
					DepartmentOfTheTreasury.Resources.EmpireMoney,
					empire
				});
				yield break;
			}
			// Runs only after the payment has gone through.
			attackSystemPirateDiplomaticAction.ClientPayBounty();
			yield break;
		}

		/// <summary>
		/// Removes a fleet mission. There are no early exits here: each failed check logs an error
		/// and falls through to the single yield break at the end.
		/// </summary>
		private IEnumerator CancelFleetMissionProcessor(OrderCancelFleetMission order)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			if (gameEntityRepositoryService == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.GameEntityService, "The game entity repository cannot be found");
			}
			else if (!order.MissionGUID.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.GameEntityService, "The guid generation failed");
			}
			else
			{
				IGameEntity value;
				// The mission must exist as a game entity before it is unregistered from the fleet
				// mission repository by the same GUID.
				if (!gameEntityRepositoryService.TryGetValue(order.MissionGUID, out value))
				{
					Diagnostics.LogError(Diagnostics.Flags.GameEntityService, "The fleet mission game entity #{0} is not in the repository", new object[]
					{
						order.MissionGUID
					});
				}
				else
				{
					IFleetMissionRepositoryService fleetMissionRepositoryService = Services.GetService<IFleetMissionRepositoryService>();
					global::Game.AssertNotNull<IFleetMissionRepositoryService>(fleetMissionRepositoryService);
					fleetMissionRepositoryService.Unregister(order.MissionGUID);
				}
			}
			yield break;
		}

		/// <summary>
		/// Renames an alliance. Unlike most processors here, it throws on a null order instead of
		/// asserting.
		/// </summary>
		private IEnumerator ChangeAllianceNameProcessor(OrderChangeAllianceName order)
		{
			if (order == null)
			{
				throw new ArgumentNullException("order");
			}
			order.Log();
			IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
			if (!order.AllianceGUID.IsValid)
			{
				global::Game.LogError("Order processor failed because the GUID is not valid.", new object[0]);
				yield break;
			}
			Alliance alliance = null;
			if (!allianceRepositoryService.TryGetAlliance(order.AllianceGUID, out alliance))
			{
				global::Game.LogError("Order processor failed because the alliance #{0} is not in the repository.", new object[]
				{
					order.AllianceGUID
				});
				yield break;
			}
			if (string.IsNullOrEmpty(order.LocalizedName))
			{
				global::Game.LogError("Order processor failed because the localized name is null or empty.", new object[0]);
				yield break;
			}
			// The current LocalizedName is read before UserLocalizedName is assigned. The rename
			// events therefore carry the name that was in effect before this order.
			string localizedName = alliance.LocalizedName;
			alliance.UserLocalizedName = order.LocalizedName;
			IEventService eventService = Services.GetService<IEventService>();
			AssertNotNull(eventService);
			// Sends one rename event per major empire that has not been eliminated.
			foreach (MajorEmpire empire in this.Game.EnumerableNonEliminatedMajorEmpires)
			{
				eventService.Notify(new EventAllianceRenamed(empire, alliance, localizedName));
			}
			yield break;
		}

		/// <summary>
		/// Sets how many options a contract has. The new count must be at least 1.
		/// </summary>
		private IEnumerator ChangeDiplomaticContractOptionCountProcessor(OrderChangeDiplomaticContractOptionCount order)
		{
			global::Game.Assert(order != null);
			global::Game.Log(order.ToString(), new object[0]);
			if (!order.ContractGUID.IsValid)
			{
				LogError("Processor failed because the contract GUID is not valid.", new object[0]);
				yield break;
			}
			IDiplomaticContractRepositoryService diplomaticContractRepository = Services.GetService<IDiplomaticContractRepositoryService>();
			GameServer.Assert(!(diplomaticContractRepository == null));
			DiplomaticContract contract;
			if (!diplomaticContractRepository.TryGetValue(order.ContractGUID, out contract))
			{
				LogError("Processor failed because the contract #{0} could not be retrieved from repository.", new object[]
				{
					order.ContractGUID
				});
				yield break;
			}
			if (order.OptionCount <= 0)
			{
				LogError("Processor failed because the new option could is set to 0. Minimal value is 1.", new object[0]);
				yield break;
			}
			// Shrinking is allowed only when every option that would be removed has no terms. With
			// 3 options and a new count of 1, options 1 and 2 must both be empty. Growing or
			// keeping the count skips this check.
			if (order.OptionCount < contract.Options.Count)
			{
				for (int i = order.OptionCount; i < contract.Options.Count; i++)
				{
					if (contract.Options[i].Terms.Count > 0)
					{
						LogError("Processor failed because the option to remove is not empty.", new object[0]);
						yield break;
					}
				}
			}
			// An exception from ChangeOptionCount is logged under the Diplomacy flag and not
			// rethrown, so the coroutine still ends normally.
			try
			{
				((IDiplomaticContractManagement)contract).ChangeOptionCount(order.OptionCount);
			}
			catch (Exception e)
			{
				Diagnostics.LogException(Diagnostics.Flags.Diplomacy, e);
			}
			yield break;
		}
		/// <summary>
		/// Moves a contract to a new state. It first charges empire points to both parties, then
		/// sets the selected option and the state, and finally adjusts the alliance locks for the
		/// new state.
		/// </summary>
		private IEnumerator ChangeDiplomaticContractStateProcessor(OrderChangeDiplomaticContractState order)
		{
			global::Game.Assert(order != null);
			global::Game.Log(order.ToString(), new object[0]);
			if (!order.ContractGUID.IsValid)
			{
				global::Game.LogError("Contract GUID is not valid.", new object[0]);
				yield break;
			}
			IDiplomaticContractRepositoryService diplomaticContractRepository = Services.GetService<IDiplomaticContractRepositoryService>();
			global::Game.Assert(!(diplomaticContractRepository == null));
			DiplomaticContract contract;
			if (!diplomaticContractRepository.TryGetValue(order.ContractGUID, out contract))
			{
				global::Game.LogError("Can't retrieve the contract {0}.", new object[]
				{
					order.ContractGUID
				});
				yield break;
			}
			global::Game.Assert(contract != null && contract.EmpireWhichProposes != null && contract.EmpireWhichReceives != null);
			DepartmentOfTheTreasury agency = contract.EmpireWhichProposes.GetAgency<DepartmentOfTheTreasury>();
			global::Game.Assert(!(agency == null));
			// The proposer is charged EmpireWhichProposesEmpirePointCost, passed as a negative
			// transfer. A failed transfer is only logged, and processing continues.
			if (!agency.TryTransferResources(contract.EmpireWhichProposes.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -order.EmpireWhichProposesEmpirePointCost))
			{
				global::Game.LogError("Transfer resources failed for empire {0}.", new object[]
				{
					contract.EmpireWhichProposes
				});
			}
			// The cost is added to the proposer's investment counter whether or not the transfer
			// above succeeded.
			contract.EmpireWhichProposesEmpirePointInvestment += order.EmpireWhichProposesEmpirePointCost;
			// The receiver goes through the same charge-then-record sequence with its own cost.
			agency = contract.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
			global::Game.Assert(!(agency == null));
			if (!agency.TryTransferResources(contract.EmpireWhichReceives.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -order.EmpireWhichReceivesEmpirePointCost))
			{
				global::Game.LogError("Transfer resources failed for empire {0}.", new object[]
				{
					contract.EmpireWhichReceives
				});
			}
			contract.EmpireWhichReceivesEmpirePointInvestment += order.EmpireWhichReceivesEmpirePointCost;
			IDiplomaticContractRepositoryControl diplomaticContractRepositoryControl = Services.GetService<IDiplomaticContractRepositoryService>() as IDiplomaticContractRepositoryControl;
			global::Game.Assert(!(diplomaticContractRepositoryControl == null));
			// The selected option on the contract and the option passed to the repository both
			// come from order.OptionIndex.
			contract.SelectedOptionIndex = order.OptionIndex;
			diplomaticContractRepositoryControl.SetDiplomaticContractState(contract, order.DiplomaticContractNewState, order.OptionIndex);
			IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
			switch (order.DiplomaticContractNewState)
			{
			case DiplomaticContractState.Inactive:
			case DiplomaticContractState.Negotiation:
				yield break;
			// Entering Proposed takes the alliance locks for this contract.
			case DiplomaticContractState.Proposed:
				allianceRepositoryService.GetLockOnAlliances(contract);
				yield break;
			// Signed, Refused and Ignored release the locks taken when the contract was proposed.
			case DiplomaticContractState.Signed:
			case DiplomaticContractState.Refused:
			case DiplomaticContractState.Ignored:
				allianceRepositoryService.ReleaseLockOnAlliances(contract);
				yield break;
			case DiplomaticContractState.AllianceReview:
			case DiplomaticContractState.Acknowledged:
				throw new NotImplementedException(order.DiplomaticContractNewState.ToString());
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
		/// <summary>
		/// Applies a batch of term changes to a contract. An empty or null batch is rejected before
		/// the repository is consulted.
		/// </summary>
		private IEnumerator ChangeDiplomaticContractTermsCollectionProcessor(OrderChangeDiplomaticContractTermsCollection order)
		{
			global::Game.Assert(order != null);
			global::Game.Log(order.ToString(), new object[0]);
			if (!order.ContractGUID.IsValid)
			{
				global::Game.LogError("Contract GUID is not valid.", new object[0]);
				yield break;
			}
			if (order.DiplomaticTermChanges == null || order.DiplomaticTermChanges.Count == 0)
			{
				global::Game.LogError("OrderChangeDiplomaticContractTermsCollection constains no diplomatic term changes.", new object[0]);
				yield break;
			}
			IDiplomaticContractRepositoryService diplomaticContractRepository = Services.GetService<IDiplomaticContractRepositoryService>();
			global::Game.Assert(!(diplomaticContractRepository == null));
			DiplomaticContract contract;
			if (!diplomaticContractRepository.TryGetValue(order.ContractGUID, out contract))
			{
				global::Game.LogError("Can't retrieve the contract {0}.", new object[]
				{
					order.ContractGUID
				});
				yield break;
			}
			IDiplomaticContractManagement diplomaticContractManagement = contract;
			global::Game.Assert(!(diplomaticContractManagement == null));
			// Changes are applied one at a time in list order. Each change works on the contract
			// as already modified by the ones before it.
			for (int i = 0; i < order.DiplomaticTermChanges.Count; i++)
			{
				DiplomaticTermChange change = order.DiplomaticTermChanges[i];
				diplomaticContractManagement.ApplyDiplomaticTermChange(change);
			}
			// A single Refresh notification carrying the whole list follows all the changes,
			// rather than one notification per change.
			contract.NotifyTermCollectionChange(System.ComponentModel.CollectionChangeAction.Refresh, order.DiplomaticTermChanges);
			yield break;
		}
		/// <summary>
		/// Sets the diplomatic relation between two empires on both sides: the initiator toward the
		/// target and the target toward the initiator.
		/// </summary>
		private IEnumerator ChangeDiplomaticRelationStateProcessor(OrderChangeDiplomaticRelationState order)
		{
			if (order == null)
			{
				throw new ArgumentNullException("order");
			}
			order.Log();
			Empire initiatorEmpire;
			Empire targetEmpire;
			// The indices are validated by indexing Empires directly. Any exception from either
			// lookup is caught and ends the coroutine before either side is changed.
			try
			{
				initiatorEmpire = this.Game.Empires[order.InitiatorEmpireIndex];
				targetEmpire = this.Game.Empires[order.TargetEmpireIndex];
			}
			catch
			{
				Diagnostics.LogError("OrderChangeDiplomaticRelationState, Empire index are invalid.");
				yield break;
			}
			DepartmentOfForeignAffairs initiatorDepartmentOfForeignAffairs = initiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
			// If an empire has no foreign affairs agency, its side is skipped and the other side
			// is still updated.
			if (initiatorDepartmentOfForeignAffairs != null)
			{
				initiatorDepartmentOfForeignAffairs.SetDiplomaticRelationState(targetEmpire, order.NewDiplomaticRelationStateName, order.Notify, null);
			}
			DepartmentOfForeignAffairs targetDepartmentOfForeignAffairs = targetEmpire.GetAgency<DepartmentOfForeignAffairs>();
			if (targetDepartmentOfForeignAffairs != null)
			{
				targetDepartmentOfForeignAffairs.SetDiplomaticRelationState(initiatorEmpire, order.NewDiplomaticRelationStateName, order.Notify, null);
			}
			yield break;
		}
		/// <summary>
		/// Clears a quest from the game by removing its effects and then its markers, both keyed by
		/// QuestInstanceID. The ID is passed on without any check here.
		/// </summary>
		private IEnumerator CleanupQuestProcessor(OrderCleanupQuest order)
		{
			IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
			global::Game.AssertNotNull<IQuestManagementService>(questManagementService);
			questManagementService.RemoveEffectsOfQuest(order.QuestInstanceID);
			questManagementService.RemoveMarkersOfQuest(order.QuestInstanceID);
			yield break;
		}
	}
