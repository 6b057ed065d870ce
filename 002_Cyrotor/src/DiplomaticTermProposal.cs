/*
 * A proposal term wraps another diplomatic term: the providing empire offers to sign a treaty with
 * a chosen third empire. The treaty is picked from the allowed treaties of the proposal
 * definition. Initialize looks up those treaty names in the constructible-element database, takes
 * the current game from the game service, and rebuilds the wrapped term through ChangeEmpire from
 * ChosenEmpireIndex. Only that index is stored by SerializeAttributes and Pack, so Unpack and
 * LoadGame run Initialize again. ChangeEmpire builds the wrapped term with the provider as both
 * proposer and provider, and it wraps each of the term's costs. CanApplyTerm and ApplyEffects both
 * pass through to that wrapped term.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class DiplomaticTermProposal : DiplomaticTerm, IDiplomaticTermManagement
{
	public DiplomaticTermProposal(DiplomaticTermProposalDefinition proposalDefinition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(proposalDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		// -1 means no empire is chosen. The index must be set before Initialize runs, because
		// Initialize reads it to decide whether to build a wrapped term.
		this.ChosenEmpireIndex = -1;
		this.Initialize();
	}

	/// <summary>
	/// Leaves the treaty list and the game unset until Unpack or LoadGame runs Initialize.
	/// </summary>
	protected DiplomaticTermProposal()
	{
	}

	/// <summary>
	/// Used by Clone. It reuses a treaty array and game that are already resolved instead of
	/// calling Initialize. ChosenEmpireIndex stays at its default of 0 until Clone calls
	/// ChangeEmpire.
	/// </summary>
	private DiplomaticTermProposal(DiplomaticTermProposalDefinition proposalDefinition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, Game game, DiplomaticTermDefinition[] availableDiplomaticTermDefinition) : base(proposalDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.game = game;
		this.availableDiplomaticTermDefinition = availableDiplomaticTermDefinition;
	}

	public DiplomaticTerm ProposedTerm { get; private set; }

	public int ChosenEmpireIndex { get; private set; }

	/// <summary>
	/// Looks up the empire by its index in game.Empires. A negative index gives null.
	/// </summary>
	public Empire ChosenEmpire
	{
		get
		{
			if (this.ChosenEmpireIndex < 0)
			{
				return null;
			}
			return this.game.Empires[this.ChosenEmpireIndex];
		}
	}

	/// <summary>
	/// Holds the wrapped costs built by ChangeEmpire. The array starts empty and becomes null when
	/// no treaty fits the chosen empire.
	/// </summary>
	public override IDiplomaticCost[] DiplomaticCosts
	{
		get
		{
			return this.diplomaticCosts;
		}
	}

	public override void LoadGame(Game game, IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		base.LoadGame(game, diplomaticContract, diplomaticOption);
		this.game = game;
		// Initialize builds the wrapped term with no contract or option. This second ChangeEmpire
		// repeats the choice so that the prerequisites are checked against the loaded contract and
		// option.
		this.Initialize();
		this.ChangeEmpire(diplomaticContract, diplomaticOption, this.ChosenEmpire);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Only the index is persisted. The wrapped term and its costs are derived again after
		// loading.
		this.ChosenEmpireIndex = serializer.SerializeAttribute<int>("ChosenEmpireIndex", this.ChosenEmpireIndex);
	}

	public override bool Equals(DiplomaticTerm other)
	{
		DiplomaticTermProposal diplomaticTermProposal = other as DiplomaticTermProposal;
		// Two proposals match when they share the provider, the chosen empire index and the
		// definition. The receiver and the wrapped term are not compared.
		return !(diplomaticTermProposal == null) && diplomaticTermProposal.EmpireWhichProvides == this.EmpireWhichProvides && diplomaticTermProposal.ChosenEmpireIndex == this.ChosenEmpireIndex && diplomaticTermProposal.Definition == this.Definition;
	}

	public override bool CanApplyTerm(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, params string[] flags)
	{
		if (!base.CanApplyTerm(diplomaticContract, diplomaticOption, flags))
		{
			return false;
		}
		// If an empire index is set but no wrapped term exists, ChangeEmpire is retried with this
		// contract and option. If no treaty fits, it clears the index and the term stays null.
		if (this.ProposedTerm == null && this.ChosenEmpireIndex != -1)
		{
			this.ChangeEmpire(diplomaticContract, diplomaticOption, this.game.Empires[this.ChosenEmpireIndex]);
		}
		if (this.ProposedTerm == null)
		{
			return false;
		}
		// Checks the wrapped term's prerequisites with the wrapped term's own empires: the
		// provider as proposer and provider, and the third empire as receiver.
		if (!DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(this.ProposedTerm.Definition, diplomaticContract, diplomaticOption, this.ProposedTerm.EmpireWhichProposes, this.ProposedTerm.EmpireWhichProvides, this.ProposedTerm.EmpireWhichReceives, flags, null))
		{
			return false;
		}
		return true;
	}

	public override bool CheckTermDataValidity()
	{
		// A missing wrapped term does not make the data invalid; only an existing one is checked.
		return base.CheckTermDataValidity() && (this.ProposedTerm == null || this.ProposedTerm.CheckTermDataValidity());
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Mirrors SerializeAttributes: only the base data and the chosen index are written.
		writer.Write(this.ChosenEmpireIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ChosenEmpireIndex = reader.ReadInt32();
		// Rebuilds the treaty list, the game and the wrapped term from the index just read.
		this.Initialize();
	}

	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		// Without a wrapped term the proposal has no effect and sends no event. Otherwise the
		// wrapped treaty's effects run first, and then the signed event names the chosen empire.
		if (this.ProposedTerm != null)
		{
			((IDiplomaticTermManagement)this.ProposedTerm).ApplyEffects(diplomaticContract, diplomaticOption);
			Cyrotor.Unity.Framework.Services.GetService<IEventService>().Notify(new EventDiplomaticTermProposalSigned(this.ChosenEmpire, this));
		}
	}

	/// <summary>
	/// Scans the provider's relations for third empires that both sides know and that some allowed
	/// treaty fits, and returns whether any exists. With a null list it returns true at the first
	/// match. With a list it adds each matching empire once, because break leaves only the treaty
	/// loop, and it keeps scanning.
	/// </summary>
	public bool TryGetValidEmpires(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, ref List<Empire> empires)
	{
		DepartmentOfForeignAffairs providerForeignAffairs = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		DepartmentOfForeignAffairs receiverForeignAffairs = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		Game.Assert(providerForeignAffairs != null && receiverForeignAffairs != null);
		bool found = false;
		for (int i = 0; i < providerForeignAffairs.DiplomaticRelations.Count; i++)
		{
			// Skips relations that are missing, have no state, or are Unknown or Dead from the
			// provider's side.
			if (providerForeignAffairs.DiplomaticRelations[i] != null && providerForeignAffairs.DiplomaticRelations[i].State != null && !(providerForeignAffairs.DiplomaticRelations[i].State.Name == DiplomaticRelationState.Names.Major.Unknown) && !(providerForeignAffairs.DiplomaticRelations[i].State.Name == DiplomaticRelationState.Names.Major.Dead))
			{
				Empire empire = this.game.Empires[providerForeignAffairs.DiplomaticRelations[i].OtherEmpireIndex];
				// The provider and the receiver can never be the third party.
				if (this.EmpireWhichProvides.Index != empire.Index && this.EmpireWhichReceives.Index != empire.Index)
				{
					DiplomaticRelation diplomaticRelation = receiverForeignAffairs.GetDiplomaticRelation(empire);
					// The receiver must also have a relation with this empire, and that relation
					// must be neither Unknown nor Dead.
					if (diplomaticRelation != null && diplomaticRelation.State != null && !(receiverForeignAffairs.GetDiplomaticRelation(empire).State.Name == DiplomaticRelationState.Names.Major.Unknown))
					{
						if (!(receiverForeignAffairs.GetDiplomaticRelation(empire).State.Name == DiplomaticRelationState.Names.Major.Dead))
						{
							for (int j = 0; j < this.availableDiplomaticTermDefinition.Length; j++)
							{
								if (this.availableDiplomaticTermDefinition[j] != null)
								{
									// Uses the same test as ChangeEmpire: the provider as proposer
									// and provider, the candidate as receiver, and no flags.
									if (DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(this.availableDiplomaticTermDefinition[j], diplomaticContract, diplomaticOption, this.EmpireWhichProvides, this.EmpireWhichProvides, empire, null, null))
									{
										found = true;
										if (empires != null)
										{
											empires.Add(empire);
											break;
										}
										return true;
									}
								}
							}
						}
					}
				}
			}
		}
		return found;
	}

	public void ChangeEmpire(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, Empire chosenEmpire)
	{
		DiplomaticTermDefinition diplomaticTermDefinition = null;
		// Empires that are not major empires, including null, get no treaty, and that clears the
		// proposal below.
		if (chosenEmpire is MajorEmpire)
		{
			for (int i = 0; i < this.availableDiplomaticTermDefinition.Length; i++)
			{
				if (this.availableDiplomaticTermDefinition[i] != null)
				{
					// The first allowed treaty, in definition order, that passes is chosen. For
					// example, with allowed treaties [A, B] and only B's prerequisites met, B is
					// proposed.
					if (DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(this.availableDiplomaticTermDefinition[i], diplomaticContract, diplomaticOption, this.EmpireWhichProvides, this.EmpireWhichProvides, chosenEmpire, null, null))
					{
						diplomaticTermDefinition = this.availableDiplomaticTermDefinition[i];
						break;
					}
				}
			}
		}
		if (diplomaticTermDefinition != null)
		{
			// Relation-state treaties need their own term type. Any other definition gets a plain
			// DiplomaticTerm.
			if (diplomaticTermDefinition is DiplomaticTermDiplomaticRelationStateDefinition)
			{
				this.ProposedTerm = new DiplomaticTermDiplomaticRelationState((DiplomaticTermDiplomaticRelationStateDefinition)diplomaticTermDefinition, this.EmpireWhichProvides, this.EmpireWhichProvides, chosenEmpire);
			}
			else
			{
				this.ProposedTerm = new DiplomaticTerm(diplomaticTermDefinition, this.EmpireWhichProvides, this.EmpireWhichProvides, chosenEmpire);
			}
			if (this.ProposedTerm == null)
			{
				Game.LogError("Could not generate a term from '{0}'.", new object[]
				{
					diplomaticTermDefinition.Name
				});
				return;
			}
			// The index is set only after a term exists.
			this.ChosenEmpireIndex = chosenEmpire.Index;
			// Each wrapped cost maps one to one to a cost of the inner term. If the inner term has
			// no cost array, diplomaticCosts keeps its earlier value.
			if (this.ProposedTerm.DiplomaticCosts != null)
			{
				this.diplomaticCosts = new IDiplomaticCost[this.ProposedTerm.DiplomaticCosts.Length];
				for (int j = 0; j < this.diplomaticCosts.Length; j++)
				{
					this.diplomaticCosts[j] = new DiplomaticCostProposal(this.ProposedTerm.DiplomaticCosts[j]);
				}
			}
		}
		else
		{
			// When no treaty fits, the proposal resets to its empty state.
			this.ProposedTerm = null;
			this.ChosenEmpireIndex = -1;
			this.diplomaticCosts = null;
		}
	}

	public DiplomaticTermProposal Clone()
	{
		// The clone shares the definition, empires, game and treaty array, but it gets a wrapped
		// term of its own.
		DiplomaticTermProposal diplomaticTermProposal = new DiplomaticTermProposal(this.Definition as DiplomaticTermProposalDefinition, this.EmpireWhichProposes, this.EmpireWhichProvides, this.EmpireWhichReceives, this.game, this.availableDiplomaticTermDefinition);
		// No contract or option is passed, so prerequisites are checked without them.
		diplomaticTermProposal.ChangeEmpire(null, null, this.ChosenEmpire);
		return diplomaticTermProposal;
	}

	public override string ToString()
	{
		return base.ToString() + " ProposedTerm: " + ((this.ProposedTerm != null) ? (string)this.ProposedTerm.Definition.Name : "null");
	}

	private void Initialize()
	{
		DiplomaticTermProposalDefinition diplomaticTermProposalDefinition = this.Definition as DiplomaticTermProposalDefinition;
		this.availableDiplomaticTermDefinition = new DiplomaticTermDefinition[diplomaticTermProposalDefinition.AllowedTreaties.Length];
		IDatabase<ForeignAffairsConstructibleElement> database = Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
		for (int i = 0; i < this.availableDiplomaticTermDefinition.Length; i++)
		{
			ForeignAffairsConstructibleElement foreignAffairsConstructibleElement;
			// A name that is missing from the database, or that does not name a term definition,
			// leaves a null slot. ChangeEmpire and TryGetValidEmpires skip null slots.
			if (!database.TryGetValue(diplomaticTermProposalDefinition.AllowedTreaties[i].Name, out foreignAffairsConstructibleElement) || !(foreignAffairsConstructibleElement is DiplomaticTermDefinition))
			{
				Game.LogWarning("You tried to build a proposal with a non DiplomaticTermDefinition", new object[0]);
			}
			else
			{
				this.availableDiplomaticTermDefinition[i] = (DiplomaticTermDefinition)foreignAffairsConstructibleElement;
			}
		}
		// The game from the service replaces any game set earlier.
		IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		this.game = (gameService.Game as Game);
		// Rebuilds the wrapped term from a saved index, or clears it when there is none.
		if (this.ChosenEmpireIndex >= 0)
		{
			this.ChangeEmpire(null, null, this.game.Empires[this.ChosenEmpireIndex]);
		}
		else
		{
			this.ChangeEmpire(null, null, null);
		}
	}

	private DiplomaticTermDefinition[] availableDiplomaticTermDefinition;

	private Game game;

	private IDiplomaticCost[] diplomaticCosts = new IDiplomaticCost[0];
}
