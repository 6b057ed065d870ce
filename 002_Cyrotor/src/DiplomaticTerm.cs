/*
 * One clause of a diplomatic option. It is built from a foreign-affairs database definition, three
 * empires (proposing, providing, receiving) and an Index assigned by the owning option. Equals
 * compares the definition name and the three empire indices, while GetHashCode returns a value
 * cached at construction or in LoadGame. Pack and Unpack carry a term in binary and resolve names
 * and empire indices at once against the running game. SerializeAttributes and SerializeElements
 * keep only indices, which LoadGame turns back into Empire references. CanApplyTerm joins the
 * database prerequisites with the option checks in CanApply, and ApplyEffects pushes ability
 * changes to the two empires' foreign affairs departments.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DiplomaticTerm : IDiplomaticTermManagement, Cyrotor.Serialization.ISerializable, IEquatable<DiplomaticTerm>
{
	/// <summary>
	/// ApplyAbilityChanges has cases for ProviderOnly, ReceiverOnly and Symmetrical;
	/// ProviderToReceiver matches none of them there, so that step applies nothing for it.
	/// </summary>
	public enum ApplicationMethod
	{
		ReceiverOnly,
		ProviderOnly,
		Symmetrical,
		ProviderToReceiver
	}

	public enum PropositionMethod
	{
		Declaration,
		Negotiation
	}

	// Constructors
	public DiplomaticTerm(DiplomaticTermDefinition definition, global::Empire empireWhichProposes, global::Empire empireWhichProvides, global::Empire empireWhichReceives)
		: this()
	{
		this.Definition = definition;
		this.EmpireWhichProposes = empireWhichProposes;
		this.EmpireWhichProvides = empireWhichProvides;
		this.EmpireWhichReceives = empireWhichReceives;
		// The anonymous type's hash combines the hashes of the four objects. It is computed once,
		// and LoadGame rebuilds it with the same member names so equal inputs give the same value.
		this.hashCode = new { definition, empireWhichProposes, empireWhichProvides, empireWhichReceives }.GetHashCode();
	}

	/// <summary>
	/// These hold -1 until SerializeAttributes reads stored values; LoadGame indexes the game's
	/// empire array with them.
	/// </summary>
	private int empireWhichProposesIndex = -1;

	private int empireWhichProvidesIndex = -1;

	private int empireWhichReceivesIndex = -1;

	protected DiplomaticTerm()
	{
		// -1 means the owning option has not assigned an Index yet.
		this.Index = -1;
	}

	// Public Methods
	protected virtual IEnumerable<Cyrotor.AI.Common.DataStructure.CostSnapshot> GetCostsForEmpireWhichProvides()
	{
		// A null cost list yields nothing. Amounts at or below float.Epsilon are skipped, so zero
		// and negative costs never appear, while 2.5 would give one snapshot.
		if (this.DiplomaticCosts == null)
		{
			yield break;
		}

		for (int i = 0; i < this.DiplomaticCosts.Length; i++)
		{
			IDiplomaticCost cost = this.DiplomaticCosts[i];
			float amount = cost.GetValueFor(this.EmpireWhichProvides, this);
			if (amount <= float.Epsilon)
			{
				continue;
			}

			yield return new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, amount, true, true);
		}
	}

	protected virtual IEnumerable<Cyrotor.AI.Common.DataStructure.CostSnapshot> GetCostsForEmpireWhichReceives()
	{
		// Same filtering as the provider side, but each cost is valued for the receiving empire.
		if (this.DiplomaticCosts == null)
		{
			yield break;
		}

		for (int i = 0; i < this.DiplomaticCosts.Length; i++)
		{
			IDiplomaticCost cost = this.DiplomaticCosts[i];
			float amount = cost.GetValueFor(this.EmpireWhichReceives, this);
			if (amount <= float.Epsilon)
			{
				continue;
			}

			yield return new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, amount, true, true);
		}
	}

	#region IReader/IWriter

	/// <summary>
	/// The write order is definition name, the three empire indices, Index, then the cached hash.
	/// Unpack reads in exactly this order, so both must change together.
	/// </summary>
	public virtual void Pack(System.IO.BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}

		Game.Assert(this.Definition != null && !StaticString.IsNullOrEmpty(this.Definition.Name));
		writer.Write(this.Definition.Name.ToString());

		Game.Assert(this.EmpireWhichProposes != null && this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		writer.Write(this.EmpireWhichProposes.Index);
		writer.Write(this.EmpireWhichProvides.Index);
		writer.Write(this.EmpireWhichReceives.Index);
		writer.Write(this.Index);
		writer.Write(this.hashCode);
	}

	public virtual void Unpack(System.IO.BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}

		StaticString name = reader.ReadString();

		IDatabase<ForeignAffairsConstructibleElement> foreignAffairsConstructibleElementDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
		Game.Assert(foreignAffairsConstructibleElementDatabase != null);
		ForeignAffairsConstructibleElement foreignAffairsConstructibleElement;
		// An unknown name is only logged and reading goes on. A definition that is not a
		// DiplomaticTermDefinition also leaves Definition null through the cast.
		if (!foreignAffairsConstructibleElementDatabase.TryGetValue(name, out foreignAffairsConstructibleElement))
		{
			Game.LogError("Can't retrieve diplomatic term definition {0} in database.", name);
		}
		this.Definition = foreignAffairsConstructibleElement as DiplomaticTermDefinition;
		Game.Assert(this.Definition != null);

		int empireWhichProposesIndex = reader.ReadInt32();
		int empireWhichProvidesIndex = reader.ReadInt32();
		int empireWhichReceivesIndex = reader.ReadInt32();

		// Empire indices resolve against the current game's empire array, so unpacking needs a
		// running game.
		var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		global::Game game = gameService.Game as global::Game;
		Empire[] empires = game.Empires;
		Game.Assert(empireWhichProposesIndex >= 0 && empireWhichProposesIndex < empires.Length);
		this.EmpireWhichProposes = empires[empireWhichProposesIndex];

		Game.Assert(empireWhichProvidesIndex >= 0 && empireWhichProvidesIndex < empires.Length);
		this.EmpireWhichProvides = empires[empireWhichProvidesIndex];

		Game.Assert(empireWhichReceivesIndex >= 0 && empireWhichReceivesIndex < empires.Length);
		this.EmpireWhichReceives = empires[empireWhichReceivesIndex];

		this.Index = reader.ReadInt32();
		// The hash is taken from the stream rather than recomputed from the resolved objects.
		this.hashCode = reader.ReadInt32();
	}

	#endregion

	/// <summary>
	/// Gets the amount of diplomatic pressure the provider will get if this diplomatic action can be considered as a gift.
	/// </summary>
	public virtual float PressureEffectAsGift
	{
		// The base term contributes nothing. DiplomaticOption sums this value over all its terms
		// to decide how much negative pressure a gift pays back.
		get
		{
			return 0f;
		}
	}

	// IDiplomaticTermManagement
	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		// The base term's only effect is ability changes; subclasses can override the virtual
		// members it depends on.
		this.ApplyAbilityChanges(diplomaticContract, diplomaticOption);
	}

	protected void ApplyAbilityChanges(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		Game.Assert(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);

		IForeignAffairsManagement foreignAffairsProvides = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		IForeignAffairsManagement foreignAffairsReceiver = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		Game.Assert(foreignAffairsProvides != null && foreignAffairsReceiver != null);

		Game.Assert(this.Definition != null);
		if (this.Definition.DiplomaticAbilityChanges != null)
		{
			var provider = new PrerequisiteContext(this.EmpireWhichProvides.SimulationObject);
			var receiver = new PrerequisiteContext(this.EmpireWhichReceives.SimulationObject);

			for (int i = 0; i < this.Definition.DiplomaticAbilityChanges.Length; i++)
			{
				DiplomaticAbilityChange diplomaticAbilityChange = this.Definition.DiplomaticAbilityChanges[i];
				// ProviderOnly has the receiver's department apply the change toward the provider,
				// using the provider's context. ReceiverOnly mirrors this, and Symmetrical does
				// both.
				switch (this.Definition.ApplicationMethod)
				{
					case ApplicationMethod.ProviderOnly:
						foreignAffairsReceiver.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichProvides, diplomaticAbilityChange, provider);
						break;
					case ApplicationMethod.ReceiverOnly:
						foreignAffairsProvides.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichReceives, diplomaticAbilityChange, receiver);
						break;
					case ApplicationMethod.Symmetrical:
						foreignAffairsProvides.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichReceives, diplomaticAbilityChange, receiver);
						foreignAffairsReceiver.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichProvides, diplomaticAbilityChange, provider);
						break;
				}
			}
		}
	}

	// ISerializable
	public virtual void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		// When empire references are set, their indices are written. During a load the references
		// are still null, so the stored field is passed and the value read ends up in the field.
		this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
		this.empireWhichProposesIndex = serializer.SerializeAttribute<int>("EmpireWhichProposes", this.EmpireWhichProposes != null ? this.EmpireWhichProposes.Index : this.empireWhichProposesIndex); //NON NLS
		this.empireWhichProvidesIndex = serializer.SerializeAttribute<int>("EmpireWhichProvides", this.EmpireWhichProvides != null ? this.EmpireWhichProvides.Index : this.empireWhichProvidesIndex); //NON NLS
		this.empireWhichReceivesIndex = serializer.SerializeAttribute<int>("EmpireWhichReceives", this.EmpireWhichReceives != null ? this.EmpireWhichReceives.Index : this.empireWhichReceivesIndex); //NON NLS
	}

	public virtual void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		// The definition is saved as a database reference and looked up again on load. The as cast
		// leaves it null if the element has another type.
		Cyrotor.Serialization.DatabaseElementSerializer<ForeignAffairsConstructibleElement> definitionElementSerializer = new Cyrotor.Serialization.DatabaseElementSerializer<ForeignAffairsConstructibleElement>(this.Definition, Cyrotor.Unity.Framework.Databases.GetDatabase<ForeignAffairsConstructibleElement>(false));
		definitionElementSerializer = serializer.SerializeElement<Cyrotor.Serialization.DatabaseElementSerializer<ForeignAffairsConstructibleElement>>("Definition", definitionElementSerializer); //NON NLS
		this.Definition = definitionElementSerializer.Element as DiplomaticTermDefinition;

		Game.AssertNotNull(this.Definition);
	}

	public virtual IDiplomaticCost[] DiplomaticCosts
	{
		get
		{
			// Reads through Definition, so it requires a definition to be set.
			return this.Definition.DiplomaticCosts;
		}
	}

	public DiplomaticTermDefinition Definition { get; private set; }

	public StaticString Category { get { return this.Definition.Category; } }

	public Empire EmpireWhichProposes { get; private set; }

	public Empire EmpireWhichProvides { get; private set; }

	public Empire EmpireWhichReceives { get; private set; }

	public int Index { get; set; }

	// Other Methods
	public virtual void LoadGame(global::Game game, IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		Game.AssertNotNull(game.Empires);
		// Relies on SerializeAttributes having filled the index fields with positions inside
		// game.Empires.
		this.EmpireWhichProposes = game.Empires[this.empireWhichProposesIndex];
		this.EmpireWhichProvides = game.Empires[this.empireWhichProvidesIndex];
		this.EmpireWhichReceives = game.Empires[this.empireWhichReceivesIndex];
		Game.Assert(this.Definition != null && this.EmpireWhichProposes != null && this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		this.hashCode = new { definition = this.Definition, empireWhichProposes = this.EmpireWhichProposes, empireWhichProvides = this.EmpireWhichProvides, empireWhichReceives = this.EmpireWhichReceives }.GetHashCode();
	}

	public virtual bool CanApplyTerm(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, params string[] flags)
	{
		// Database prerequisites run first with the given flags, and only then the option-level
		// checks in CanApply.
		if (!DepartmentOfForeignAffairs.CheckDiplomaticTermPrerequisites(this.Definition, diplomaticContract, diplomaticOption, this.EmpireWhichProposes, this.EmpireWhichProvides, this.EmpireWhichReceives, flags))
		{
			return false;
		}

		return CanApply(diplomaticContract, diplomaticOption);
	}

	public virtual bool CanApply(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption, List<FailureInfo> failureInfos = null)
	{
		Game.AssertNotNull(diplomaticOption.Terms);
		// Term empty if this is actual diplomatic action check
		// Otherwise, this is notifying sets to option
		if (diplomaticOption.Terms.Count > 0)
		{
			Game.AssertNotNull(this.Definition);

			// The option's overall method must equal this term's own; a Negotiation term offered
			// to an all-Declaration option is discarded.
			DiplomaticTerm.PropositionMethod propositionMethod = diplomaticOption.GetPropositionMethod();
			if (propositionMethod != this.Definition.PropositionMethod)
			{
				FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
				return false;
			}

			Game.AssertNotNull(diplomaticContract);
			// In a Declaration option the term must already be in the list; Contains compares with
			// Equals.
			if (propositionMethod == DiplomaticTerm.PropositionMethod.Declaration && !diplomaticOption.Terms.Contains(this))
			{
				FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
				return false;
			}
		}

		// Skips the entry with this term's own Index and rejects any other entry that Equals this
		// one, which keeps duplicates out of an option.
		for (int i = 0; i < diplomaticOption.Terms.Count; i++)
		{
			DiplomaticTerm diplomaticTerm = diplomaticOption.Terms[i];
			if (diplomaticTerm.Index == this.Index)
			{
				continue;
			}

			if (diplomaticTerm.Equals(this))
			{
				FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A term is valid only when its definition and all three empires are set.
	/// </summary>
	public virtual bool CheckTermDataValidity()
	{
		if (this.Definition == null)
		{
			return false;
		}

		if (this.EmpireWhichProposes == null || this.EmpireWhichProvides == null || this.EmpireWhichReceives == null)
		{
			return false;
		}

		return true;
	}

	// IEquatable<DiplomaticTerm>
	public override bool Equals(object obj)
	{
		if (!(obj is DiplomaticTerm))
		{
			return false;
		}

		return this.Equals((DiplomaticTerm)obj);
	}

	/// <summary>
	/// Index plays no part, so two terms at different positions with the same definition name and
	/// empire indices are equal.
	/// </summary>
	public virtual bool Equals(DiplomaticTerm other)
	{
		if (other == null)
		{
			return false;
		}

		Game.Assert(this.Definition != null && other.Definition != null);
		if (this.Definition.Name != other.Definition.Name)
		{
			return false;
		}

		Game.Assert(this.EmpireWhichProposes != null && other.EmpireWhichProposes != null);
		if (this.EmpireWhichProposes.Index != other.EmpireWhichProposes.Index)
		{
			return false;
		}

		Game.Assert(this.EmpireWhichProvides != null && other.EmpireWhichProvides != null);
		if (this.EmpireWhichProvides.Index != other.EmpireWhichProvides.Index)
		{
			return false;
		}

		Game.Assert(this.EmpireWhichReceives != null && other.EmpireWhichReceives != null);
		if (this.EmpireWhichReceives.Index != other.EmpireWhichReceives.Index)
		{
			return false;
		}

		return true;
	}

	private int hashCode;

	public override int GetHashCode()
	{
		// Returns the cached value, which does not change if the definition or empires are later
		// replaced.
		return this.hashCode;
	}

	public override string ToString()
	{
		// A missing empire prints as -1, but Definition must be set.
		return string.Format("{0} Proposer: {1} Provider: {2} Receiver: {3}", this.Definition.Name, this.EmpireWhichProposes != null ? this.EmpireWhichProposes.Index : -1, this.EmpireWhichProvides != null ? this.EmpireWhichProvides.Index : -1, this.EmpireWhichReceives != null ? this.EmpireWhichReceives.Index : -1);
	}
}
