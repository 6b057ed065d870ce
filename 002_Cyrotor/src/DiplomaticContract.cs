/*
 * Holds a diplomatic contract's options and the three empires around it, and moves the contract
 * through its states. Terms are edited through ApplyDiplomaticTermChange on the option at the
 * change's index, and each edit drops the stale AI evaluations. GetPropositionMethod and IsGift
 * read those terms to tell how the contract may be proposed, and IsTransitionPossible uses that to
 * decide whether signing is allowed. SetDiplomaticState records the state and its turn and, on
 * signing, applies the selected option. A loaded contract gets its empire indices from
 * SerializeAttributes and its options from SerializeElements, and only LoadGame turns the indices
 * back into Empire objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// An agreement between two empires, made of one or more options of terms. It is created in
/// Negotiation, where its terms are edited, then proposed and answered. When it is signed, the
/// terms of the selected option are applied to both empires. The empires are saved as indices and
/// resolved again in LoadGame.
/// </summary>
public class DiplomaticContract : IGameEntity, ISerializable, IDisposable, IDiplomaticContract, IDiplomaticContractManagement, IDiplomaticContractAIManagement
{
	/// <summary>
	/// The first two follow DiplomaticTerm.PropositionMethod. A contract with several options is
	/// an ultimatum, where the receiver picks one; a gift needs no answer and is signed at once.
	/// </summary>
	public enum PropositionMethod
	{
		Declaration,
		Negotiation,
		Ultimatum,
		Purchase,
		Automatic
	}

	/// <summary>
	/// Each option is created with its position in this list as its index, and Options is a
	/// read-only view over this list that must be rebuilt whenever the list is replaced.
	/// </summary>
	private List<DiplomaticOption> options = new List<DiplomaticOption>();

	/// <summary>
	/// These stay -1 until SerializeAttributes reads them. They carry the empires from loading
	/// until LoadGame, and serialization and ToString fall back to them while the matching Empire
	/// is null.
	/// </summary>
	private int empireWhichInitiatedIndex = -1;

	private int empireWhichProposesIndex = -1;

	private int empireWhichReceivesIndex = -1;

	/// <summary>
	/// The initiator also starts as the proposer. The contract starts in Negotiation at the current
	/// turn. An optionCount below 1 is raised to 1, so 0 gives one empty option. Options must be
	/// set before ChangeOptionCount fills the list.
	/// </summary>
	public DiplomaticContract(GameEntityGUID guid, Empire empireWhichInitiated, Empire empireWhichReceives, int optionCount)
	{
		this.GUID = guid;
		this.EmpireWhichInitiated = empireWhichInitiated;
		this.EmpireWhichProposes = empireWhichInitiated;
		this.EmpireWhichReceives = empireWhichReceives;
		this.State = DiplomaticContractState.Negotiation;
		this.TurnAtTheBeginningOfTheState = DiplomaticContract.CurrentTurn;
		this.Options = this.options.AsReadOnly();
		((IDiplomaticContractManagement)this).ChangeOptionCount(Math.Max(1, optionCount));
	}

	/// <summary>
	/// Used for loading and by Clone. The empires stay null and the state keeps its default until
	/// serialization and LoadGame, or Clone, fill them.
	/// </summary>
	private DiplomaticContract()
	{
		this.Options = this.options.AsReadOnly();
	}

	public event EventHandler<CollectionChangeEventArgs> OnTermCollectionChanged;

	public event EventHandler<AIContractEvaluationReceivedEventArgs> OnAIEvaluationReceived;

	public event EventHandler<AISuggestTermsReceivedEventArgs> OnAISuggestTermsEnded;

	public GameEntityGUID GUID { get; private set; }

	public ReadOnlyCollection<DiplomaticOption> Options { get; private set; }

	public Empire EmpireWhichInitiated { get; private set; }

	public Empire EmpireWhichProposes { get; private set; }

	public Empire EmpireWhichReceives { get; private set; }

	public DiplomaticContractState State { get; private set; }

	public int TurnAtTheBeginningOfTheState { get; private set; }

	/// <summary>
	/// Counts the times the contract went back to Negotiation, so the latest of several contracts
	/// between the same empires can be told.
	/// </summary>
	public int ContractRevisionNumber { get; private set; }

	/// <summary>
	/// SetDiplomaticState uses this index when the state becomes Signed, so it must name an
	/// existing option by then.
	/// </summary>
	public int SelectedOptionIndex { get; set; }

	public float EmpireWhichProposesEmpirePointInvestment { get; set; }

	public float EmpireWhichReceivesEmpirePointInvestment { get; set; }

	public AIContractEvaluation EmpireWhichProposesAIEvaluation { get; private set; }

	public AIContractEvaluation EmpireWhichReceivesAIEvaluation { get; private set; }

	public AISuggestTermsEvaluation EmpireWhichProposesAISuggestTermsEvaluation { get; private set; }

	public AISuggestTermsEvaluation EmpireWhichReceivesAISuggestTermsEvaluation { get; private set; }

	/// <summary>
	/// A contract whose every term is given by the proposer asks nothing in return; a symmetrical
	/// term binds the receiver as well, so it must be answered.
	/// </summary>
	public bool IsGift
	{
		// Trace: one option holding a unilateral term provided by the proposer gives true; no
		// terms at all gives false, because hasTerms never becomes true; any term provided by the
		// receiver gives false at once.
		get
		{
			bool hasTerms = false;
			for (int i = 0; i < this.options.Count; i++)
			{
				for (int j = 0; j < this.options[i].Terms.Count; j++)
				{
					if (this.options[i].Terms[j].EmpireWhichProvides != this.EmpireWhichProposes || this.options[i].Terms[j].Definition.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symmetrical)
					{
						return false;
					}
					hasTerms = true;
				}
			}
			return hasTerms;
		}
	}

	private static int CurrentTurn
	{
		get
		{
			// Falls back to turn 0 when there is no game service or its game is not a Game.
			IGameService gameService = Services.GetService<IGameService>();
			Game game = (gameService != null) ? (gameService.Game as Game) : null;
			return (game != null) ? game.Turn : 0;
		}
	}

	public PropositionMethod GetPropositionMethod()
	{
		// The order of checks matters: several options make an ultimatum before any term is looked
		// at. For example, two options, each with one gift term, give Ultimatum, not Automatic.
		if (this.options.Count > 1)
		{
			return PropositionMethod.Ultimatum;
		}
		if (this.options.Count == 0 || this.options[0].Terms.Count == 0)
		{
			return PropositionMethod.Negotiation;
		}
		if (this.options[0].GetPropositionMethod() == DiplomaticTerm.PropositionMethod.Declaration)
		{
			return PropositionMethod.Declaration;
		}
		// A single option of gift terms becomes Automatic; anything else, including a term the
		// receiver provides, needs a Negotiation-style proposal.
		return this.IsGift ? PropositionMethod.Automatic : PropositionMethod.Negotiation;
	}

	/// <summary>
	/// Negotiation may be left for Inactive or a proposal, or signed at once when nobody has to
	/// answer; a proposal is answered by signing, refusing or ignoring it. Signing needs an option
	/// of the given index whose terms can all still be applied.
	/// </summary>
	public bool IsTransitionPossible(DiplomaticContractState destinationState, int optionIndex = 0)
	{
		switch (destinationState)
		{
			case DiplomaticContractState.Inactive:
				return true;
			case DiplomaticContractState.Negotiation:
				return this.State != DiplomaticContractState.Proposed;
			case DiplomaticContractState.Proposed:
				return this.State == DiplomaticContractState.Negotiation;
			case DiplomaticContractState.Signed:
			{
				if (this.State != DiplomaticContractState.Proposed && this.State != DiplomaticContractState.Negotiation)
				{
					return false;
				}
				// Only Automatic and Declaration contracts may skip the proposal. A contract that
				// needs an answer must first go to Proposed.
				if (this.State == DiplomaticContractState.Negotiation)
				{
					PropositionMethod propositionMethod = this.GetPropositionMethod();
					if (propositionMethod != PropositionMethod.Automatic && propositionMethod != PropositionMethod.Declaration)
					{
						return false;
					}
				}
				// An empty option or an index outside the list can never be signed.
				if (optionIndex < 0 || optionIndex >= this.options.Count || this.options[optionIndex].Terms.Count == 0)
				{
					return false;
				}
				DiplomaticOption option = this.options[optionIndex];
				for (int i = 0; i < option.Terms.Count; i++)
				{
					if (!option.Terms[i].CanApplyTerm(this, option))
					{
						return false;
					}
				}
				return true;
			}
			case DiplomaticContractState.Refused:
			case DiplomaticContractState.Ignored:
				return this.State == DiplomaticContractState.Proposed;
			default:
				return false;
		}
	}

	/// <summary>
	/// The copy shares the GUID and the Empire references. Each option is cloned with the copy as
	/// its owner. AI evaluations, suggestions and event subscribers are not copied.
	/// </summary>
	public DiplomaticContract Clone()
	{
		DiplomaticContract clone = new DiplomaticContract();
		clone.GUID = this.GUID;
		clone.EmpireWhichInitiated = this.EmpireWhichInitiated;
		clone.EmpireWhichProposes = this.EmpireWhichProposes;
		clone.EmpireWhichReceives = this.EmpireWhichReceives;
		clone.State = this.State;
		clone.TurnAtTheBeginningOfTheState = this.TurnAtTheBeginningOfTheState;
		clone.ContractRevisionNumber = this.ContractRevisionNumber;
		clone.SelectedOptionIndex = this.SelectedOptionIndex;
		clone.EmpireWhichProposesEmpirePointInvestment = this.EmpireWhichProposesEmpirePointInvestment;
		clone.EmpireWhichReceivesEmpirePointInvestment = this.EmpireWhichReceivesEmpirePointInvestment;
		for (int i = 0; i < this.options.Count; i++)
		{
			clone.options.Add(this.options[i].Clone(clone));
		}
		return clone;
	}

	/// <summary>
	/// Tells the contract's listeners and both empires that its terms changed.
	/// </summary>
	public void NotifyTermCollectionChange(CollectionChangeAction action, List<DiplomaticTermChange> diplomaticTermChanges)
	{
		if (this.OnTermCollectionChanged != null)
		{
			this.OnTermCollectionChanged(this, new CollectionChangeEventArgs(action, diplomaticTermChanges));
		}
		// One event is sent for each side, proposer first, so that both empires learn of the
		// change.
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventDiplomaticContractTermCollectionChange(this.EmpireWhichProposes, this));
			eventService.Notify(new EventDiplomaticContractTermCollectionChange(this.EmpireWhichReceives, this));
		}
	}

	/// <summary>
	/// Must run after deserialization, because each stored index is looked up in game.Empires; the
	/// options are then resolved against this contract.
	/// </summary>
	public void LoadGame(Game game)
	{
		this.EmpireWhichInitiated = game.Empires[this.empireWhichInitiatedIndex];
		this.EmpireWhichProposes = game.Empires[this.empireWhichProposesIndex];
		this.EmpireWhichReceives = game.Empires[this.empireWhichReceivesIndex];
		for (int i = 0; i < this.options.Count; i++)
		{
			this.options[i].LoadGame(game, this);
		}
	}

	public void Dispose()
	{
		// Empties the options and detaches every subscriber of the three events.
		this.options.Clear();
		this.OnTermCollectionChanged = null;
		this.OnAIEvaluationReceived = null;
		this.OnAISuggestTermsEnded = null;
	}

	public override string ToString()
	{
		return string.Format("Contract#{0} {1} ({2} -> {3})", this.GUID, this.State, (this.EmpireWhichProposes != null) ? this.EmpireWhichProposes.Index : this.empireWhichProposesIndex, (this.EmpireWhichReceives != null) ? this.EmpireWhichReceives.Index : this.empireWhichReceivesIndex);
	}

	void IDiplomaticContractManagement.ChangeOptionCount(int count)
	{
		// Shrinks from the end and grows by appending. For example, going from 3 options to 2
		// removes the third if it is empty and throws if it has terms. Removals done before such a
		// throw stay done.
		if (count <= 0)
		{
			throw new ArgumentOutOfRangeException("count");
		}
		while (this.options.Count > count)
		{
			if (this.options[this.options.Count - 1].Terms.Count > 0)
			{
				throw new InvalidOperationException("The option to remove is not empty.");
			}
			this.options.RemoveAt(this.options.Count - 1);
		}
		while (this.options.Count < count)
		{
			this.options.Add(new DiplomaticOption(this, this.options.Count));
		}
	}

	public void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange)
	{
		// The index is checked before the option is touched, so an out-of-range change leaves the
		// contract and its evaluations as they were.
		if (diplomaticTermChange.OptionIndex < 0 || diplomaticTermChange.OptionIndex >= this.options.Count)
		{
			throw new ArgumentOutOfRangeException("diplomaticTermChange");
		}
		((IDiplomaticOptionManagement)this.options[diplomaticTermChange.OptionIndex]).ApplyDiplomaticTermChange(diplomaticTermChange);
		// Earlier evaluations were made of other terms.
		this.EmpireWhichProposesAIEvaluation = null;
		this.EmpireWhichReceivesAIEvaluation = null;
	}

	/// <summary>
	/// Signing applies the terms of the selected option to both empires. Going back to Negotiation
	/// starts a new revision.
	/// </summary>
	void IDiplomaticContractManagement.SetDiplomaticState(DiplomaticContractState destinationState)
	{
		// Does not consult IsTransitionPossible. The state and turn are stored before the selected
		// option's terms are applied.
		this.State = destinationState;
		this.TurnAtTheBeginningOfTheState = DiplomaticContract.CurrentTurn;
		switch (destinationState)
		{
			case DiplomaticContractState.Signed:
				((IDiplomaticOptionManagement)this.options[this.SelectedOptionIndex]).ApplyTerms(this);
				break;
			case DiplomaticContractState.Negotiation:
				// Every entry into Negotiation counts as a new revision, including the first
				// change of state back to it after a proposal.
				this.ContractRevisionNumber++;
				break;
		}
	}

	void IDiplomaticContractAIManagement.Evaluate(Empire empireWhichEvaluates, int optionIndex, float evaluation, string[] evaluationAnnotation, TermData[] evaluatedTerms, bool suggestTermsSucceed, float suggestedTermsEvaluation, TermData[] suggestTerms)
	{
		// The evaluator is matched by reference against the proposer, and any other empire is
		// treated as the receiver.
		bool isProposer = empireWhichEvaluates == this.EmpireWhichProposes;
		AIContractEvaluation contractEvaluation = new AIContractEvaluation();
		contractEvaluation.SetEvaluation(empireWhichEvaluates.Index, optionIndex, evaluation, evaluationAnnotation, evaluatedTerms);
		if (isProposer)
		{
			this.EmpireWhichProposesAIEvaluation = contractEvaluation;
		}
		else
		{
			this.EmpireWhichReceivesAIEvaluation = contractEvaluation;
		}
		// The evaluation event fires before any suggestion is handled. When suggestTerms is null,
		// the empire's earlier suggestion is kept and OnAISuggestTermsEnded does not fire.
		if (this.OnAIEvaluationReceived != null)
		{
			this.OnAIEvaluationReceived(this, new AIContractEvaluationReceivedEventArgs(contractEvaluation));
		}
		if (suggestTerms == null)
		{
			return;
		}
		AISuggestTermsEvaluation suggestTermsEvaluation = new AISuggestTermsEvaluation();
		suggestTermsEvaluation.SetTermSuggestion(empireWhichEvaluates.Index, optionIndex, suggestTermsSucceed, suggestedTermsEvaluation, suggestTerms);
		if (isProposer)
		{
			this.EmpireWhichProposesAISuggestTermsEvaluation = suggestTermsEvaluation;
		}
		else
		{
			this.EmpireWhichReceivesAISuggestTermsEvaluation = suggestTermsEvaluation;
		}
		if (this.OnAISuggestTermsEnded != null)
		{
			this.OnAISuggestTermsEnded(this, new AISuggestTermsReceivedEventArgs(suggestTermsEvaluation));
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// The same call both writes and reads. Each empire is written as its index when resolved,
		// and as the stored index otherwise. AI evaluations and suggestions are not saved.
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.empireWhichInitiatedIndex = serializer.SerializeAttribute<int>("EmpireWhichInitiated", (this.EmpireWhichInitiated != null) ? this.EmpireWhichInitiated.Index : this.empireWhichInitiatedIndex);
		this.empireWhichProposesIndex = serializer.SerializeAttribute<int>("EmpireWhichProposes", (this.EmpireWhichProposes != null) ? this.EmpireWhichProposes.Index : this.empireWhichProposesIndex);
		this.empireWhichReceivesIndex = serializer.SerializeAttribute<int>("EmpireWhichReceives", (this.EmpireWhichReceives != null) ? this.EmpireWhichReceives.Index : this.empireWhichReceivesIndex);
		this.State = serializer.SerializeAttribute<DiplomaticContractState>("State", this.State);
		this.TurnAtTheBeginningOfTheState = serializer.SerializeAttribute<int>("TurnAtTheBeginningOfTheState", this.TurnAtTheBeginningOfTheState);
		this.ContractRevisionNumber = serializer.SerializeAttribute<int>("ContractRevisionNumber", this.ContractRevisionNumber);
		this.SelectedOptionIndex = serializer.SerializeAttribute<int>("SelectedOptionIndex", this.SelectedOptionIndex);
		this.EmpireWhichProposesEmpirePointInvestment = serializer.SerializeAttribute<float>("EmpireWhichProposesEmpirePointInvestment", this.EmpireWhichProposesEmpirePointInvestment);
		this.EmpireWhichReceivesEmpirePointInvestment = serializer.SerializeAttribute<float>("EmpireWhichReceivesEmpirePointInvestment", this.EmpireWhichReceivesEmpirePointInvestment);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The serializer may return a new list, so the read-only view is rebuilt over it.
		this.options = serializer.SerializeElement<DiplomaticOption>("Options", this.options, "Option");
		this.Options = this.options.AsReadOnly();
	}
}
