/*
 * Diplomatic cost whose value comes from a formula text, tokenized into reverse Polish notation
 * whenever it is set and run by the Interpreter against a context of named variables. GetValueFor
 * registers the empires taking part, plus the resource amount for exchanges, then GetValue adds
 * relation variables and runs the formula, all while holding a lock on that context so concurrent
 * evaluations of the same instance cannot mix their variables. A positive result is adjusted by a
 * per-empire reduction property and clamped at zero.
 */
#region

using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public class DiplomaticCustomCost : IDiplomaticCost, IBinarySerializable
{
	/// <summary>
	/// Tokens for the current formula, rebuilt by the XmlSerializableInterperterValue setter;
	/// GetValue executes these.
	/// </summary>
	private object[] interpreterTokens;

	/// <summary>
	/// Source text of the formula, returned for serialization and cloning and quoted in the
	/// invalid-result warning.
	/// </summary>
	private string initialValue = string.Empty;

	/// <summary>
	/// Per-instance variable context shared by every evaluation; it is also the lock object that
	/// keeps variable registration and execution together.
	/// </summary>
	private InterpreterContext interpreterContext = new InterpreterContext();

	public DiplomaticCustomCost()
	{

	}

	/// <summary>
	/// Setting the formula through the property re-tokenizes it, and the clone gets its own fresh
	/// context.
	/// </summary>
	private DiplomaticCustomCost(DiplomaticCostResponsible responsible, StaticString resourceName, string xmlSerializableInterperterValue)
	{
		this.Responsible = responsible;
		this.ResourceName = resourceName;
		this.XmlSerializableInterperterValue = xmlSerializableInterperterValue;
	}

	#region IDiplomaticCost Members

	[XmlIgnore]
	public StaticString ResourceName { get; private set; }

	[XmlAttribute("Responsible")]
	public DiplomaticCostResponsible Responsible { get; set; }

	[XmlText]
	public string XmlSerializableInterperterValue
	{
		get
		{
			return this.initialValue;
		}
		set
		{
			// Text and tokens are updated together, so the tokens always match the formula that is
			// serialized.
			this.initialValue = value;
			this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	[XmlAttribute("ResourceName")]
	public string XmlSerializableResourceName
	{
		get
		{
			return this.ResourceName;
		}
		set
		{
			this.ResourceName = value;
		}
	}

	public IDiplomaticCost Clone()
	{
		return new DiplomaticCustomCost(this.Responsible, this.ResourceName, this.XmlSerializableInterperterValue);
	}

	/// <summary>
	/// Mirrors Serialize: responsible byte, resource name, then formula text, which is tokenized on
	/// assignment.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		this.Responsible = (DiplomaticCostResponsible)reader.ReadByte();
		this.XmlSerializableResourceName = reader.ReadString();
		this.XmlSerializableInterperterValue = reader.ReadString();
	}

	/// <summary>
	/// Registers relation variables and runs the formula inside the context lock; C# locks are
	/// re-entrant, so GetValueFor can call this while already holding it.
	/// </summary>
	public virtual float GetValue(DiplomaticRelation diplomaticRelation)
	{
		Game.Assert(!(this.interpreterContext == null));		

		object result = null;
		lock (this.interpreterContext)
		{
            // With a relation, Relation, RelationDuration and one 0/1 flag per major relation
            // state are registered; without one, the duration and all flags are 0 and Relation is
            // not registered.
            if (diplomaticRelation != null)
            {
                DepartmentOfForeignAffairs departmentOfForeignAffairs = diplomaticRelation.GetOwnerEmpire().GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(departmentOfForeignAffairs);
                SimulationObject diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(diplomaticRelation.OtherEmpireIndex);
                this.interpreterContext.Register(new StaticString("Relation"), diplomaticEmpireSimulationObject);
                this.interpreterContext.Register(new StaticString("RelationDuration"), diplomaticRelation.RelationDuration);
                // Each flag is 1 only when the relation's state name equals that major state.
                this.interpreterContext.Register(new StaticString("IsHotWar"), (float)((diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.HotWar) ? 0 : 1));
                this.interpreterContext.Register(new StaticString("IsWar"), (float)((diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.War) ? 0 : 1));
                this.interpreterContext.Register(new StaticString("IsTruce"), (float)((diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.Truce) ? 0 : 1));
                this.interpreterContext.Register(new StaticString("IsColdWar"), (float)((diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.ColdWar) ? 0 : 1));
                this.interpreterContext.Register(new StaticString("IsPeace"), (float)((diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.Peace) ? 0 : 1));
                this.interpreterContext.Register(new StaticString("IsAlliance"), (float)((diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.Alliance) ? 0 : 1));
                this.interpreterContext.Register(new StaticString("IsTeam"), (float)((diplomaticRelation.State.Name != DiplomaticRelationState.Names.Major.Team) ? 0 : 1));
            }
            else
            {
                this.interpreterContext.Register(new StaticString("RelationDuration"), 0);
                this.interpreterContext.Register(new StaticString("IsHotWar"), (float)0);
                this.interpreterContext.Register(new StaticString("IsWar"), (float)0);
                this.interpreterContext.Register(new StaticString("IsTruce"), (float)0);
                this.interpreterContext.Register(new StaticString("IsColdWar"), (float)0);
                this.interpreterContext.Register(new StaticString("IsPeace"), (float)0);
                this.interpreterContext.Register(new StaticString("IsAlliance"), (float)0);
                this.interpreterContext.Register(new StaticString("IsTeam"), (float)0);
            }
			result = Interpreter.Execute(this.interpreterTokens, this.interpreterContext);
		}

		float f;
		// A string result is parsed with invariant culture, so "12.5" becomes 12.5f whatever the
		// machine's locale.
		if (result is string && float.TryParse((string)result, NumberStyles.Any, CultureInfo.InvariantCulture, out f))
		{
			result = f;
		}

		// Only a boxed float passes; null or any other type, including other numeric types, is
		// logged with the formula text and yields 0.
		if (result == null || !(result is float))
		{
			Game.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", this.initialValue, result == null ? "null" : result.ToString());
			return 0;
		}

		return (float)result;
	}

	/// <summary>
	/// Registers ReferenceEmpire, EmpireWhichProposes and EmpireWhichReceives, plus ResourceAmount
	/// for resource exchange terms, then evaluates only when the reference empire is the party
	/// Responsible names; otherwise the value is 0.
	/// </summary>
	public float GetValueFor(Empire referenceEmpire, DiplomaticTerm diplomaticTerm)
	{
		if (referenceEmpire == null)
		{
			throw new ArgumentNullException("referenceEmpire");
		}

		if (diplomaticTerm == null)
		{
			throw new ArgumentNullException("diplomaticTerm");
		}

		// Register variables; the lock is held until GetValue has run the formula on them.
		var departmentOfScience = referenceEmpire.GetAgency<DepartmentOfScience>();
		Game.Assert(departmentOfScience != null);
		Game.Assert(this.interpreterContext != null);
		lock (this.interpreterContext)
		{
			this.interpreterContext.Register(new StaticString("ReferenceEmpire"), referenceEmpire.SimulationObject);
			if (diplomaticTerm.EmpireWhichProposes != null)
			{
				this.interpreterContext.Register(new StaticString("EmpireWhichProposes"), diplomaticTerm.EmpireWhichProposes.SimulationObject);
			}

			if (diplomaticTerm.EmpireWhichReceives != null)
			{
				this.interpreterContext.Register(new StaticString("EmpireWhichReceives"), diplomaticTerm.EmpireWhichReceives.SimulationObject);
			}

            DiplomaticTermResourceExchange resourceExchangeTerm = (diplomaticTerm as DiplomaticTermResourceExchange);
            if (resourceExchangeTerm != null)
            {
                this.interpreterContext.Register(new StaticString("ResourceAmount"), resourceExchangeTerm.Amount);
            }

			Game.Assert(diplomaticTerm.EmpireWhichProposes != null && diplomaticTerm.EmpireWhichProvides != null && diplomaticTerm.EmpireWhichReceives != null);
			// The counterpart is the receiver when the reference empire provides, otherwise the
			// provider; its relation feeds GetValue and its index picks the reduction property.
			var otherEmpire = (referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index) ? diplomaticTerm.EmpireWhichReceives : diplomaticTerm.EmpireWhichProvides;

			var departmentOfForeignAffairs = referenceEmpire.GetAgency<DepartmentOfForeignAffairs>();
			Game.Assert(departmentOfForeignAffairs != null);
			var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
			float value = 0f;
			if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProposes && referenceEmpire.Index == diplomaticTerm.EmpireWhichProposes.Index)
			{
				value = GetValue(diplomaticRelation);
			}
			else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides && referenceEmpire.Index == diplomaticTerm.EmpireWhichProvides.Index)
			{
				value = GetValue(diplomaticRelation);
			}
			else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichReceives && referenceEmpire.Index == diplomaticTerm.EmpireWhichReceives.Index)
			{
				value = GetValue(diplomaticRelation);
			}

            // The reduction scales a positive value by the reference empire's property for the
            // counterpart: with value 100 and property -0.2 the result is 100 + (-20) = 80; with
            // -1.5 it would be -50, which the clamp turns into 0.
            if (value > 0)
            {
                // Diplomatic cost reduction from empire
                StaticString empireReductionBonus = DepartmentOfForeignAffairs.DiplomaticCostReductionFromEmpirePropertyNames[otherEmpire.Index];
                float empireReductionValue = value * referenceEmpire.GetPropertyValue(empireReductionBonus);
                value += empireReductionValue;
            }

			return Math.Max(0f, value);
		}
	}

	/// <summary>
	/// Same evaluation as the term overload, for callers holding the empires rather than a term; no
	/// ResourceAmount is registered and the relation is looked up before the lock is taken.
	/// </summary>
	public float GetValueFor(Empire referenceEmpire, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		if (referenceEmpire == null)
		{
			throw new ArgumentNullException("referenceEmpire");
		}

		var otherEmpire = (referenceEmpire.Index == empireWhichProvides.Index) ? empireWhichReceives : empireWhichProvides;

		var departmentOfForeignAffairs = referenceEmpire.GetAgency<DepartmentOfForeignAffairs>();
		var diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);

		var departmentOfScience = referenceEmpire.GetAgency<DepartmentOfScience>();
		Game.Assert(departmentOfScience != null);
		Game.Assert(this.interpreterContext != null);
		lock (this.interpreterContext)
		{
			this.interpreterContext.Register(new StaticString("ReferenceEmpire"), referenceEmpire.SimulationObject);
			if (empireWhichProposes != null)
			{
				this.interpreterContext.Register(new StaticString("EmpireWhichProposes"), empireWhichProposes.SimulationObject);
			}

			if (empireWhichReceives != null)
			{
				this.interpreterContext.Register(new StaticString("EmpireWhichReceives"), empireWhichReceives.SimulationObject);
			}

			float value = 0f;
			if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProposes && referenceEmpire.Index == empireWhichProposes.Index)
			{
				value = GetValue(diplomaticRelation);
			}
			else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichProvides && referenceEmpire.Index == empireWhichProvides.Index)
			{
				value = GetValue(diplomaticRelation);
			}
			else if (this.Responsible == DiplomaticCostResponsible.EmpireWhichReceives && referenceEmpire.Index == empireWhichReceives.Index)
			{
				value = GetValue(diplomaticRelation);
			}

            if (value > 0)
            {
                // Diplomatic cost reduction from empire
                StaticString empireReductionBonus = DepartmentOfForeignAffairs.DiplomaticCostReductionFromEmpirePropertyNames[otherEmpire.Index];
                float empireReductionValue = value * referenceEmpire.GetPropertyValue(empireReductionBonus);
                value += empireReductionValue;
            }

			return Math.Max(0f, value);
		}
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write((byte)this.Responsible);
		// Field order must match Deserialize: responsible byte, resource name, formula text.
		Game.Assert(!string.IsNullOrEmpty(this.XmlSerializableResourceName));
		writer.Write(this.XmlSerializableResourceName);
		writer.Write(this.XmlSerializableInterperterValue);
	}

	#endregion
}
