/*
 * A term that gives the proposer and the receiver each a faction pact effect chosen from the other
 * empire. The term keeps its definition name and uses it for equality, binary packing and
 * attribute serialization.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class DiplomaticTermFactionPact : DiplomaticTerm, IDiplomaticTermManagement
{
	/// <summary>
	/// Set from definition.Name in the constructor, and restored by Unpack or SerializeAttributes
	/// when a term is rebuilt without a definition.
	/// </summary>
	private StaticString factionPactDefinitionName;

	public DiplomaticTermFactionPact(DiplomaticTermFactionPactDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.factionPactDefinitionName = definition.Name;
	}

	protected DiplomaticTermFactionPact()
	{ }

	public DiplomaticTermFactionPactDefinition FactionPactDefinition
	{
		get
		{
			return this.Definition as DiplomaticTermFactionPactDefinition;
		}
	}

	/// <summary>
	/// Two faction pact terms are equal when they share a definition name. A term of any other type
	/// gives false.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		var diplomaticTermFactionPact = other as DiplomaticTermFactionPact;
		if (diplomaticTermFactionPact == null)
		{
			return false;
		}
		return diplomaticTermFactionPact.factionPactDefinitionName == this.factionPactDefinitionName;
	}

	/// <summary>
	/// Writes the base data first and the name after it, and Unpack has to read them back in the
	/// same order.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)this.factionPactDefinitionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.factionPactDefinitionName = (StaticString)reader.ReadString();
	}

	public override string ToString()
	{
		return string.Format("{0} DiplomaticTermFactionPactDefinition: {1} ", base.ToString(), this.factionPactDefinitionName);
	}

	/// <summary>
	/// Saves or loads the name under the DiplomaticFactionPactDefinition attribute, after the base
	/// attributes.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.factionPactDefinitionName = serializer.SerializeAttribute<StaticString>("DiplomaticFactionPactDefinition", this.factionPactDefinitionName);
	}

	/// <summary>
	/// The sides come from the contract's proposer and receiver, not from EmpireWhichProvides and
	/// EmpireWhichReceives. The effect is applied once in each direction.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		this.ApplyAbilityChanges(diplomaticContract, diplomaticOption);
		this.ApplyFactionPactEffect(diplomaticContract.EmpireWhichProposes, diplomaticContract.EmpireWhichReceives);
		this.ApplyFactionPactEffect(diplomaticContract.EmpireWhichReceives, diplomaticContract.EmpireWhichProposes);
	}

	/// <summary>
	/// The effect added to empire is picked from otherEmpire. When there is no matching effect
	/// definition, an error naming the other empire's major population affinity is logged and
	/// nothing is added.
	/// </summary>
	private void ApplyFactionPactEffect(Empire empire, Empire otherEmpire)
	{
		IDatabase<DiplomaticFactionPactEffectDefinition> database = Databases.GetDatabase<DiplomaticFactionPactEffectDefinition>(false);
		Game.AssertNotNull(database);
		DiplomaticFactionPactEffectDefinition factionPactEffectDefinitionFromEmpire = DepartmentOfForeignAffairs.GetFactionPactEffectDefinitionFromEmpire(otherEmpire);
		if (factionPactEffectDefinitionFromEmpire != null)
		{
			DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(departmentOfForeignAffairs);
			departmentOfForeignAffairs.AddFactionPactEffect(new DiplomaticFactionPactEffect(factionPactEffectDefinitionFromEmpire, otherEmpire));
			return;
		}
		Game.LogError("[Diplo] There is no DiplomaticFactionPactEffectDefinition for population affinity {0}", new object[]
		{
			otherEmpire.Faction.MajorPopulationAffinity.Affinity
		});
	}
}
