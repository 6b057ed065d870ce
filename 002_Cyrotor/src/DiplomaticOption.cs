/*
 * Holds the ordered terms of one option inside a diplomatic contract and keeps that list
 * consistent as changes arrive. ApplyDiplomaticTermChange adds, replaces or removes a term by its
 * per-option Index, then prunes every term whose CanApplyTerm now fails against the owning
 * contract and this option. ApplyTerms later runs each term's effects. For gift contracts it first
 * moves diplomatic pressure, and it raises score events after each term. Terms is a read-only view
 * over the private list. After deserialization, LoadGame reattaches the contract and lets each
 * term resolve its empires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;

public class DiplomaticOption : IDiplomaticOptionManagement, Cyrotor.Serialization.ISerializable, IDiplomaticOption
{
	// Constructors
	public DiplomaticOption(DiplomaticContract diplomaticContract)
		: this()
	{
		// The stored contract is what the pruning passes hand to CanApplyTerm, and ApplyTerms
		// reads its IsGift flag.
		this.diplomaticContract = diplomaticContract;
	}

	public DiplomaticOption(DiplomaticContract diplomaticContract, int index)
		: this(diplomaticContract)
	{
		// Index is this option's number within its contract and is written as a serialized
		// attribute.
		this.Index = index;
	}

	/// <summary>
	/// The read-only view wraps this same list, so later Add and Remove calls on terms show through
	/// Terms without rebuilding it.
	/// </summary>
	private DiplomaticOption()
	{
		this.terms = new List<DiplomaticTerm>();
		this.Terms = this.terms.AsReadOnly();
	}

	// Clone
	public DiplomaticOption Clone(DiplomaticContract contractClone)
	{
		DiplomaticOption diplomaticOption = new DiplomaticOption();
		diplomaticOption.diplomaticContract = contractClone;
		diplomaticOption.Index = this.Index;
		// Copying the counter means terms added to the clone later never reuse an Index already
		// handed out in the original.
		diplomaticOption.diplomaticTermNextIndex = this.diplomaticTermNextIndex;
		diplomaticOption.terms = new List<DiplomaticTerm>(this.terms.Count);
		// The list was replaced, so the view is rebuilt here; left alone, Terms would still wrap
		// the empty list made by the constructor.
		diplomaticOption.Terms = diplomaticOption.terms.AsReadOnly();

		for (int i = 0; i < this.terms.Count; i++)
		{
			// Flat copy because items are unique.
			diplomaticOption.terms.Add(this.terms[i]);
		}
		return diplomaticOption;
	}

	// IDiplomaticManagement
	void IDiplomaticOptionManagement.RemoveTermAt(int index)
	{
		// This removes by list position, not by term Index, and unlike ApplyDiplomaticTermChange
		// it runs no pruning pass afterwards.
		if (index < 0 || index >= this.terms.Count)
		{
			throw new IndexOutOfRangeException("index");
		}

		this.terms.RemoveAt(index);
	}

	void IDiplomaticOptionManagement.ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange)
	{
		// An action other than Add, Refresh or Remove changes nothing here, but the pruning pass
		// below still runs.
		switch (diplomaticTermChange.Action)
		{
			case System.ComponentModel.CollectionChangeAction.Add:
				Game.Assert(diplomaticTermChange.Term != null);
				// Each added term takes the next counter value, for example 3, and the counter
				// then becomes 4. Removals never lower the counter, so an Index is not reissued.
				diplomaticTermChange.Term.Index = this.diplomaticTermNextIndex;
				this.terms.Add(diplomaticTermChange.Term);
				this.diplomaticTermNextIndex++;
				break;
			case System.ComponentModel.CollectionChangeAction.Refresh:
				Game.Assert(diplomaticTermChange.Term != null);
				Game.Assert(diplomaticTermChange.Index >= 0);

				// Refresh finds the slot by term Index rather than list position. The replacement
				// inherits that Index, so later Refresh or Remove calls still find it.
				int index = this.terms.FindIndex(0, term => term.Index == diplomaticTermChange.Index);
				if (index < 0)
				{
					// An unknown Index is only logged. No term is replaced, but the pruning pass
					// below still runs.
					Game.LogError("Can't find index for term {0}.", diplomaticTermChange.Index);
					break;
				}

				diplomaticTermChange.Term.Index = diplomaticTermChange.Index;
				this.terms[index] = diplomaticTermChange.Term;
				break;
			case System.ComponentModel.CollectionChangeAction.Remove:
				Game.Assert(diplomaticTermChange.Index >= 0);
				// Removes every term carrying that Index; if none match, the list is unchanged.
				this.terms.RemoveAll(term => term.Index == diplomaticTermChange.Index);
				break;
		}

		// Removing one term can make others inapplicable, since CanApplyTerm sees this option's
		// list. The scan therefore restarts from the first term after each removal and stops only
		// after a full pass removes nothing.
		bool termRemoved = true;
		while (termRemoved)
		{
			termRemoved = false;
			for (int i = 0; i < this.terms.Count; i++)
			{
				DiplomaticTerm diplomaticTerm = this.terms[i];
				if (!diplomaticTerm.CanApplyTerm(this.diplomaticContract, this))
				{
					this.terms.RemoveAt(i);
					termRemoved = true;
					break;
				}
			}
		}
	}

	void IDiplomaticOptionManagement.ApplyTerms(IDiplomaticContract diplomaticContract)
	{
		// Inapplicable terms are only reported here; they are still applied below.
		for (int i = 0; i < this.terms.Count; i++)
		{
			DiplomaticTerm diplomaticTerm = this.terms[i];
			if (diplomaticTerm.CanApplyTerm(diplomaticContract, this) == false)
			{
				Game.LogError("Term '{0}' is not applicable. It will be applied anyway.", diplomaticTerm.Definition.Name); //NON NLS
			}
		}

		// The gift test reads the stored contract, while pressure and effects use the contract
		// passed in. Pressure moves before any term effect runs.
		if (this.diplomaticContract.IsGift)
		{
			this.ApplyPressureFromGift(diplomaticContract);
		}

		for (int i = 0; i < this.terms.Count; i++)
		{
			IDiplomaticTermManagement diplomaticTerm = this.terms[i];
			diplomaticTerm.ApplyEffects(diplomaticContract, this);
			Cyrotor.Unity.Event.IEventService eventManager = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
			Game.AssertNotNull(eventManager);

			// A score event is raised for the providing side and for the receiving side, but only
			// when the definition names a provider for that side.
			if (!StaticString.IsNullOrEmpty(this.terms[i].Definition.ScoreProviderNameOnProvider))
			{
				eventManager.Notify(new ScoreProviderEvent(this.terms[i].EmpireWhichProvides, this.terms[i].Definition.ScoreProviderNameOnProvider));
			}

			if (!StaticString.IsNullOrEmpty(this.terms[i].Definition.ScoreProviderNameOnReceiver))
			{
				eventManager.Notify(new ScoreProviderEvent(this.terms[i].EmpireWhichReceives, this.terms[i].Definition.ScoreProviderNameOnReceiver));
			}
		}
	}

	/// <summary>
	/// Gift terms can only pay back negative pressure. With pressure -5 and gift values summing to
	/// 8, min(8, 5) = 5 moves. The proposer gains +5 toward the receiver, reaching 0, and the
	/// receiver gets -5 toward the proposer. A sum of 3 would move 3.
	/// </summary>
	private void ApplyPressureFromGift(IDiplomaticContract diplomaticContract)
	{
		var departmentOfForeignAffairs = diplomaticContract.EmpireWhichProposes.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);

		float diplomaticPressure = departmentOfForeignAffairs.GetDiplomaticPressureValueTowardEmpire(diplomaticContract.EmpireWhichReceives.Index);

		// The diplomatic action is a gift. We should apply the diplomatic pressure before applying the gift.
		if (diplomaticPressure >= 0f)
		{
			// You can only affect the pressure if it's negative.
			return;
		}

		// Where can we get back the diplomatic pressure?
		var receiverForeignAffairs = diplomaticContract.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(receiverForeignAffairs);

		float diplomaticPressureToChange = 0f;
		for (int i = 0; i < this.Terms.Count; i++)
		{
			diplomaticPressureToChange += this.Terms[i].PressureEffectAsGift;
		}
		// The cap keeps the proposer's pressure from being raised above zero.
		diplomaticPressureToChange = Math.Min(diplomaticPressureToChange, -diplomaticPressure);

		if (diplomaticPressureToChange <= 0f)
		{
			return;
		}

		departmentOfForeignAffairs.AddDiplomaticPressureValueTowardEmpire(diplomaticContract.EmpireWhichReceives.Index, diplomaticPressureToChange);
		receiverForeignAffairs.AddDiplomaticPressureValueTowardEmpire(diplomaticContract.EmpireWhichProposes.Index, -diplomaticPressureToChange);
	}

	// ISerializable
	public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		// The same call reads Index on load and writes it on save.
		this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
	}

	public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		// The list is replaced on load. Terms come back without empire references until LoadGame
		// runs.
		this.terms = serializer.SerializeElement<DiplomaticTerm>("DiplomaticTerms", this.terms, "DiplomaticTerm", Cyrotor.Serialization.SerializationOption.SerializeTypeName | Cyrotor.Serialization.SerializationOption.Required); //NON NLS
	}

	public int Index { get; private set;}

	public ReadOnlyCollection<DiplomaticTerm> Terms { get; private set; }

	// Private Methods
	private void CheckChanges()
	{
		// Uses the same restart-after-removal pruning as ApplyDiplomaticTermChange, then calls the
		// change hook.
		bool termRemoved = true;
		while (termRemoved)
		{
			termRemoved = false;
			for (int i = 0; i < this.terms.Count; i++)
			{
				DiplomaticTerm diplomaticTerm = this.terms[i];
				if (!diplomaticTerm.CanApplyTerm(this.diplomaticContract, this))
				{
					this.terms.RemoveAt(i);
					termRemoved = true;
					break;
				}
			}
		}

		this.OnDiplomaticOptionChange();
	}

	/// <summary>
	/// Must run after deserialization and before terms are used. Each term turns its stored empire
	/// indices into references and rebuilds its hash.
	/// </summary>
	public void LoadGame(global::Game game, DiplomaticContract contract)
	{
		this.diplomaticContract = contract;
		for (int i = 0; i < this.terms.Count; i++)
		{
			this.terms[i].LoadGame(game, contract, this);
		}
	}

	private void OnDiplomaticOptionChange()
	{
	}

	/// <summary>
	/// The result is Declaration only when every term's definition is Declaration. One Negotiation
	/// term makes the whole option Negotiation. An empty list throws.
	/// </summary>
	public DiplomaticTerm.PropositionMethod GetPropositionMethod()
	{
		Game.AssertNotNull(this.terms);

		if (this.terms.Count == 0)
		{
			throw new Exception("Impossible to find the contract option proposition method if there is no term in the option.");
		}

		bool declaration = true;
		for (int i = 0; i < this.terms.Count; i++)
		{
			DiplomaticTerm term = this.terms[i];
			Game.Assert(term != null && term.Definition != null);
			declaration &= term.Definition.PropositionMethod == DiplomaticTerm.PropositionMethod.Declaration;
		}

		return declaration ? DiplomaticTerm.PropositionMethod.Declaration : DiplomaticTerm.PropositionMethod.Negotiation;
	}

	private int diplomaticTermNextIndex;

	private List<DiplomaticTerm> terms;

	private DiplomaticContract diplomaticContract;
}
