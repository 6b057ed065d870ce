/*
 * Builds a diplomatic contract between two empires from a named stub definition, as a chain of
 * orders posted through the proposing empire's client. Start checks the input and prerequisites,
 * then either reuses the active contract between the pair or posts a creation order. From there
 * each ticket callback starts the next step: clear existing terms, resize the option count, then
 * generate and add the stub's terms. The chain ends in Ready or Fail, each of which invokes the
 * ready delegate with the ticket number and sets Terminated; the fields stored in Start are read
 * by every later step.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

public class ContractStubInitializer : IDisposable
{
	public enum Result
	{
		Unset,
		Failure,
		Ready
	}

	/// <summary>
	/// Gets a null contract with Failure or the built contract with Ready, plus the number given to
	/// the constructor.
	/// </summary>
	public delegate void OnContractReadyDelegate(DiplomaticContract contract, Result result, uint ticketNumber);

	public readonly uint TicketNumber;

	private ContractStubDefinition definition;

	private DiplomaticContract diplomaticContract;

	private DiplomaticContractsManager diplomaticContractsManager;

	private Empire empireWhichProposes;

	private Empire empireWhichReceives;

	private float empireWhichProposesEmpirePointInvestment;

	private float empireWhichReceivesEmpirePointInvestment;

	private bool disposed;

	/// <summary>
	/// Set only after the delegate returns, so it still reads false inside the callback.
	/// </summary>
	public bool Terminated { get; private set; }

	private OnContractReadyDelegate ReadyDelegate { get; set; }

	public ContractStubInitializer(uint ticketNumber)
	{
		TicketNumber = ticketNumber;
		Terminated = false;
	}

	public void Dispose()
	{
		Dispose(true);
	}

	public void Start(Empire empireWhichProposes, Empire empireWhichReceives, StaticString definitionName, OnContractReadyDelegate readyDelegate, DiplomaticContractsManager diplomaticContractsManager, float empireWhichProposesEmpirePointInvestment = 0f, float empireWhichReceivesEmpirePointInvestment = 0f)
	{
		// These checks throw before any state is stored.
		if (string.IsNullOrEmpty(definitionName))
		{
			throw new ArgumentNullException("definitionName");
		}
		if (readyDelegate == null)
		{
			throw new ArgumentNullException("readyDelegate");
		}
		if (empireWhichProposes == null)
		{
			throw new ArgumentNullException("empirewhichProposes");
		}
		if (empireWhichReceives == null)
		{
			throw new ArgumentNullException("empirewhichReceives");
		}
		ReadyDelegate = readyDelegate;
		this.empireWhichProposes = empireWhichProposes;
		this.empireWhichReceives = empireWhichReceives;
		this.empireWhichProposesEmpirePointInvestment = empireWhichProposesEmpirePointInvestment;
		this.empireWhichReceivesEmpirePointInvestment = empireWhichReceivesEmpirePointInvestment;
		this.diplomaticContractsManager = diplomaticContractsManager;
		IDatabase<ContractStubDefinition> database = Databases.GetDatabase<ContractStubDefinition>();
		Game.AssertNotNull(database);
		ContractStubDefinition value = null;
		// Fail runs the delegate synchronously, so the caller can receive the Failure result
		// before Start returns.
		if (!database.TryGetValue(definitionName, out value))
		{
			Game.LogError("Element '{0}' no found in database.", definitionName);
			Fail();
		}
		else
		{
			definition = value;
			if (value.DiplomaticPrerequisites != null)
			{
				// The &= does not short-circuit, so every prerequisite is checked even after one
				// fails, and all of them must pass.
				bool prerequisitesMet = true;
				for (int i = 0; i < value.DiplomaticPrerequisites.Length; i++)
				{
					prerequisitesMet &= value.DiplomaticPrerequisites[i].Check(empireWhichProposes, empireWhichReceives);
				}
				if (!prerequisitesMet)
				{
					Game.LogWarning("Contract stub '{0}' does not meet the prerequisites.", value.Name);
					Fail();
					return;
				}
			}
			CreateContractAsync();
		}
	}

	private void CreateContractAsync()
	{
		// An existing active contract is reused: it goes straight to clearing with no creation
		// order, and its investments are overwritten.
		if (diplomaticContractsManager.TryGetActiveDiplomaticContract(empireWhichProposes, empireWhichReceives, out var activeDiplomaticContract))
		{
			diplomaticContract = activeDiplomaticContract;
			ClearContractTermsAsync();
			activeDiplomaticContract.EmpireWhichProposesEmpirePointInvestment = empireWhichProposesEmpirePointInvestment;
			activeDiplomaticContract.EmpireWhichReceivesEmpirePointInvestment = empireWhichReceivesEmpirePointInvestment;
		}
		else
		{
			// The new contract starts with as many options as the definition has;
			// OnContractCreated finds it by the GUID the order carries.
			Cyrotor.Unity.Game.Orders.Order order = new OrderCreateDiplomaticContract(empireWhichProposes, empireWhichReceives, definition.Options.Length, empireWhichProposesEmpirePointInvestment, empireWhichReceivesEmpirePointInvestment);
			Ticket ticket = new Ticket(order);
			empireWhichProposes.PlayerControllers.Client.PostOrder(order, out ticket, OnContractCreated);
		}
	}

	private void OnContractCreated(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
	{
		// Any result other than Processed ends the chain.
		if (ticketRaisedEventArgs.Result != PostOrderResponse.Processed)
		{
			Fail();
			return;
		}
		DiplomaticContract value = null;
		OrderCreateDiplomaticContract orderCreateDiplomaticContract = (OrderCreateDiplomaticContract)ticketRaisedEventArgs.Order;
		if (!diplomaticContractsManager.TryGetValue(orderCreateDiplomaticContract.ContractGUID, out value))
		{
			Game.LogError("Could not find Contract#{0} in repository.", orderCreateDiplomaticContract.ContractGUID);
			Fail();
		}
		else
		{
			diplomaticContract = value;
			ClearContractTermsAsync();
		}
	}

	private void SetContractOptionsCountAsync()
	{
		// When the count already matches, no order is posted and filling starts at once.
		if (diplomaticContract.Options.Count == definition.Options.Length)
		{
			FillContractWithTermsAsync();
			return;
		}
		Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractOptionCount(diplomaticContract.GUID, definition.Options.Length);
		Ticket ticket = new Ticket(order);
		empireWhichProposes.PlayerControllers.Client.PostOrder(order, out ticket, OnOptionsCountSet);
	}

	private void OnOptionsCountSet(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
	{
		if (ticketRaisedEventArgs.Result != PostOrderResponse.Processed)
		{
			Fail();
		}
		else
		{
			FillContractWithTermsAsync();
		}
	}

	private void ClearContractTermsAsync()
	{
		// A signed contract is sent back to Negotiation by an order with no callback, before its
		// terms are removed.
		if (diplomaticContract.State == DiplomaticContractState.Signed)
		{
			Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractState(diplomaticContract, DiplomaticContractState.Negotiation);
			empireWhichProposes.PlayerControllers.Client.PostOrder(order);
		}
		System.Collections.Generic.List<DiplomaticTermChange> termRemovals = new System.Collections.Generic.List<DiplomaticTermChange>();
		for (int i = 0; i < diplomaticContract.Options.Count; i++)
		{
			for (int j = 0; j < diplomaticContract.Options[i].Terms.Count; j++)
			{
				// One removal per existing term, addressed by term index and option index, all
				// sent in a single order.
				termRemovals.Add(DiplomaticTermChange.Remove(diplomaticContract.Options[i].Terms[j].Index, i));
			}
		}
		// With nothing to remove, the order is skipped and the option count is handled next.
		if (termRemovals.Count == 0)
		{
			SetContractOptionsCountAsync();
			return;
		}
		Cyrotor.Unity.Game.Orders.Order clearTermsOrder = new OrderChangeDiplomaticContractTermsCollection(diplomaticContract, termRemovals);
		Ticket ticket = new Ticket(clearTermsOrder);
		empireWhichProposes.PlayerControllers.Client.PostOrder(clearTermsOrder, out ticket, OnContractTermsCleared);
	}

	private void OnContractTermsCleared(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
	{
		if (ticketRaisedEventArgs.Result != PostOrderResponse.Processed)
		{
			Fail();
		}
		else
		{
			SetContractOptionsCountAsync();
		}
	}

	private void FillContractWithTermsAsync()
	{
		List<DiplomaticTermChange> termAdditions = new List<DiplomaticTermChange>();
		IDatabase<ForeignAffairsConstructibleElement> database = Databases.GetDatabase<ForeignAffairsConstructibleElement>();
		for (int i = 0; i < definition.Options.Length; i++)
		{
			// An option without terms adds nothing but keeps its index, so later additions still
			// go to option i.
			if (definition.Options[i].Terms == null)
			{
				continue;
			}
			for (int j = 0; j < definition.Options[i].Terms.Length; j++)
			{
				ContractStubDefinition.Term term = definition.Options[i].Terms[j];
				ForeignAffairsConstructibleElement value = null;
				// The first unknown term name aborts the whole build, and no additions are posted.
				if (!database.TryGetValue(term.TermName, out value))
				{
					Game.LogError("Term '{0}' not found in database.", term.TermName);
					Fail();
					return;
				}
				DiplomaticTermDefinition diplomaticTermDefinition = (DiplomaticTermDefinition)value;
				List<DiplomaticTerm> generatedTerms = new List<DiplomaticTerm>();
				// Initiator passes the proposer first and Receiver reverses the pair; any other
				// value leaves generatedTerms empty, which fails below.
				if (term.ProviderType == ContractStubDefinition.Term.Provider.Initiator)
				{
					DepartmentOfForeignAffairs.GetDiplomaticTerms(diplomaticTermDefinition, diplomaticContract, diplomaticContract.Options[i], diplomaticContract.EmpireWhichProposes, diplomaticContract.EmpireWhichReceives, ref generatedTerms);
				}
				else if (term.ProviderType == ContractStubDefinition.Term.Provider.Receiver)
				{
					DepartmentOfForeignAffairs.GetDiplomaticTerms(diplomaticTermDefinition, diplomaticContract, diplomaticContract.Options[i], diplomaticContract.EmpireWhichReceives, diplomaticContract.EmpireWhichProposes, ref generatedTerms);
				}
				if (generatedTerms.Count == 0)
				{
					Game.LogError("Could not generate a valid term for definition '{0}'.", diplomaticTermDefinition.Name);
					Fail();
					return;
				}
				if (generatedTerms.Count > 1)
				{
					Game.LogWarning("More than 1 term have been generated. Only the first one will be handled.");
				}
				// Only the first generated term is used. For example, a stub with two options of
				// one term each yields two additions, one to option 0 and one to option 1.
				termAdditions.Add(DiplomaticTermChange.Add(generatedTerms[0], i));
			}
		}
		// A definition with no terms at all becomes Ready without posting an order.
		if (termAdditions.Count == 0)
		{
			Ready();
			return;
		}
		Cyrotor.Unity.Game.Orders.Order order = new OrderChangeDiplomaticContractTermsCollection(diplomaticContract, termAdditions);
		Ticket ticket = new Ticket(order);
		empireWhichProposes.PlayerControllers.Client.PostOrder(order, out ticket, OnTermsChanged);
	}

	private void OnTermsChanged(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
	{
		if (ticketRaisedEventArgs.Result != PostOrderResponse.Processed)
		{
			Fail();
		}
		else
		{
			Ready();
		}
	}

	private void Ready()
	{
		ReadyDelegate(diplomaticContract, Result.Ready, TicketNumber);
		Terminated = true;
	}

	private void Fail()
	{
		ReadyDelegate(null, Result.Failure, TicketNumber);
		Terminated = true;
	}

	/// <summary>
	/// Drops the references to the delegate, definition, contract, manager and empires; later calls
	/// do nothing.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				ReadyDelegate = null;
				definition = null;
				diplomaticContract = null;
				diplomaticContractsManager = null;
				empireWhichProposes = null;
				empireWhichReceives = null;
				disposed = true;
			}
		}
	}
}
