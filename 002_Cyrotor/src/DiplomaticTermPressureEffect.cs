/*
 * A term that carries a diplomatic pressure effect definition. It keeps both the definition object
 * and its name, and only the name is packed, serialized and compared. After a load, the object is
 * looked up again by name from the database the first time it is read. When the term is applied,
 * and its effect definition is a Turns variant, it passes itself to the proposer's foreign affairs
 * department.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class DiplomaticTermPressureEffect : DiplomaticTerm, IDiplomaticTermManagement, IDiplomaticPressureEffectProvider
{
	/// <summary>
	/// The name is what gets saved. The object is a cache that the property getter fills from the
	/// database.
	/// </summary>
	private StaticString diplomaticPressureEffectDefinitionName;
	private DiplomaticPressureEffectDefinition diplomaticPressureEffectDefinition;

	public DiplomaticTermPressureEffect(DiplomaticTermPressureEffectDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.DiplomaticPressureEffectDefinition = definition.DiplomaticPressureEffectDefinition;
	}

	protected DiplomaticTermPressureEffect()
	{ }

	/// <summary>
	/// When the cached object is null and a name is present, the getter looks the name up in the
	/// database and stores the result in the field. When the lookup fails it logs an error, and a
	/// later read tries again while the field is still null.
	/// </summary>
	public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
	{
		get
		{
			if (this.diplomaticPressureEffectDefinition == null && !StaticString.IsNullOrEmpty(this.diplomaticPressureEffectDefinitionName))
			{
				IDatabase<DiplomaticPressureEffectDefinition> database = Databases.GetDatabase<DiplomaticPressureEffectDefinition>(false);
				Game.AssertNotNull(database);
				if (!database.TryGetValue(this.diplomaticPressureEffectDefinitionName, out this.diplomaticPressureEffectDefinition))
				{
					Game.LogError("Could not retrieve DiplomaticPressureEffectDefinition '{0}'", new object[]
					{
						this.diplomaticPressureEffectDefinitionName
					});
				}
			}
			return this.diplomaticPressureEffectDefinition;
		}
		// Keeps the name in step with the object. Setting null clears the object but leaves the
		// old name in place.
		private set
		{
			this.diplomaticPressureEffectDefinition = value;
			if (value != null)
			{
				this.diplomaticPressureEffectDefinitionName = value.Name;
			}
		}
	}

	/// <summary>
	/// Two pressure effect terms are equal when they share an effect definition name.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		var diplomaticTermPressureEffect = other as DiplomaticTermPressureEffect;
		if (diplomaticTermPressureEffect == null)
		{
			return false;
		}
		return diplomaticTermPressureEffect.diplomaticPressureEffectDefinitionName == this.diplomaticPressureEffectDefinitionName;
	}

	/// <summary>
	/// Only the name goes into the packed data, and the object is looked up again after Unpack.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)this.diplomaticPressureEffectDefinitionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.diplomaticPressureEffectDefinitionName = (StaticString)reader.ReadString();
	}

	public override string ToString()
	{
		return string.Format("{0} DiplomaticPressureEffectDefinition: {1} ", base.ToString(), this.diplomaticPressureEffectDefinitionName);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.diplomaticPressureEffectDefinitionName = serializer.SerializeAttribute<StaticString>("DiplomaticPressureEffectDefinition", this.diplomaticPressureEffectDefinitionName);
	}

	/// <summary>
	/// Any definition that is missing or is not a Turns variant is refused with an error that names
	/// the term's definition, and nothing is applied.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		if (this.DiplomaticPressureEffectDefinition == null || !(this.DiplomaticPressureEffectDefinition is DiplomaticPressureEffectDefinition_Turns))
		{
			Data.LogError("Cannot apply {0} {1} as its definition is not a DiplomaticPressureEffectDefinition_Turns", new object[]
			{
				base.GetType(),
				this.Definition.Name
			});
			return;
		}

		// The proposer's department applies the effect, receiving this term as the provider
		// together with the proposer and the receiver.
		DepartmentOfForeignAffairs proposerForeignAffairs = diplomaticContract.EmpireWhichProposes.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(proposerForeignAffairs);
		proposerForeignAffairs.ApplyDiplomaticPressureEffect(this, new object[]
		{
			diplomaticContract.EmpireWhichProposes,
			diplomaticContract.EmpireWhichReceives
		});
	}
}
