/*
 * Defines a diplomatic action between a major empire and the pirate empire, loaded from XML and
 * needing no context. Availability is decided in CheckInitiator: after the base check it finds the
 * pirate empire through IPiratesManagementService and runs CheckDiplomacyPrerequisites. That
 * method first requires the IsKnown ability, then runs the simple diplomatic prerequisites and the
 * interpreted pirate prerequisites. Two formula paths bind Empire and PirateEmpire to interpreter
 * variables: the lazily tokenized relation-points formula, and the cost variables. The two
 * interpreter contexts are shared by every caller of one definition, so they are always filled,
 * used and cleared under a lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xna.Simulation;


[XmlRoot("PirateDiplomaticAction")]
[XmlType("PirateDiplomaticAction")]
public class PirateDiplomaticActionDefinition : EmpireActionDefinition
{
	/// <summary>
	/// Cache for the tokenized RelationPointsGainFormula, filled on first read of
	/// RelationPointsGainTokens.
	/// </summary>
	private object[] relationPointsGainTokens;

	/// <summary>
	/// Shared with subclasses (TransferResources locks the same object in GetAmount), so each
	/// formula run holds the lock from registration through Clear.
	/// </summary>
	protected InterpreterContext interpreterContext = new InterpreterContext();
	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

	public PirateDiplomaticActionDefinition()
	{
	}


	public override bool ActionOverTime
	{
		get
		{
			return false;
		}
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return false;
		}
	}

	public override bool IsContextNeeded
	{
		get
		{
			return false;
		}
	}


	/// <summary>
	/// Each element name maps to a concrete Prerequisite type, so the XML chooses between path and
	/// interpreter checks per entry.
	/// </summary>
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PiratePathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "PirateInterpreterPrerequisite")]
	public Prerequisite[] PiratePrerequisites
	{
		get;
		set;
	}

	[XmlIgnore]
	public ISimpleDiplomaticPrerequisite[] DiplomaticPrerequisites
	{
		get;
		set;
	}

	/// <summary>
	/// The serializer needs concrete element types, so this object[] mirrors
	/// DiplomaticPrerequisites. On read, a null array stays null. An element that does not
	/// implement ISimpleDiplomaticPrerequisite makes Cast throw when the array is materialized.
	/// </summary>
	[XmlElement(Type = typeof(SimpleDiplomaticMetaPrerequisite), ElementName = "DiplomaticMetaPrerequisite")]
	[XmlElement(Type = typeof(DiplomaticRelationStatePrerequisite), ElementName = "DiplomaticRelationStatePrerequisite")]
	[XmlElement(Type = typeof(DiplomaticAbilityPrerequisite), ElementName = "DiplomaticAbilityPrerequisite")]
	public object[] XmlSerializableDiplomaticPrerequisiteElements { get { return this.DiplomaticPrerequisites; } set { this.DiplomaticPrerequisites = value?.Cast<ISimpleDiplomaticPrerequisite>().ToArray(); } }

	[XmlElement("PopulationEvent")]
	public XmlNamedReference[] PopulationEvents
	{
		get;
		set;
	}

	[XmlElement]
	public XmlNamedReference ScoreProvider
	{
		get;
		set;
	}

	[XmlElement]
	public string RelationPointsGainFormula
	{
		get;
		set;
	}

	[XmlIgnore]
	public object[] RelationPointsGainTokens
	{
		get
		{
			// Tokenizes only once. If tokenizing throws, the exception is logged and the cache
			// stays null, so every later read retries and logs again. An empty formula yields
			// null.
			if (!string.IsNullOrEmpty(this.RelationPointsGainFormula) && this.relationPointsGainTokens == null)
			{
				try
				{
					this.relationPointsGainTokens = Interpreter.TokenizeToReversePolishNotation(this.RelationPointsGainFormula);
				}
				catch (Exception ex)
				{
					Data.LogException(ex);
				}
			}
			return this.relationPointsGainTokens;
		}
	}

	[XmlIgnore]
	public StaticString IncrementProperty
	{
		get;
		private set;
	}

	/// <summary>
	/// Relies on the implicit conversions between string and StaticString to expose
	/// IncrementProperty as an XML attribute.
	/// </summary>
	[XmlAttribute("IncrementProperty")]
	public string XmlSerializableIncrementProperty
	{
		get
		{
			return this.IncrementProperty;
		}
		set
		{
			this.IncrementProperty = value;
		}
	}


	public float GetRelationPointsGain(Empire empire, PirateEmpire pirateEmpire)
	{
		// Returns 0 when there is no usable formula or when executing it throws.
		float result = 0f;
		if (this.RelationPointsGainTokens == null)
		{
			return result;
		}
		lock (this.interpreterContext)
		{
			// The formula can read Empire, PirateEmpire, Relation (the pirate's per-empire
			// diplomatic object) and RelationPoints. RelationPoints comes from the pirate side's
			// PirateDiplomaticRelation toward the empire.
			this.interpreterContext.Register("Empire", empire.SimulationObject);
			this.interpreterContext.Register("PirateEmpire", pirateEmpire.SimulationObject);
			DepartmentOfForeignAffairs departmentOfForeignAffairs = pirateEmpire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(departmentOfForeignAffairs);
			SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(empire.Index);
			Game.AssertNotNull(diplomaticEmpireSimulationObject);
			this.interpreterContext.Register("Relation", diplomaticEmpireSimulationObject.SimulationObject);
			PirateDiplomaticRelation pirateDiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire) as PirateDiplomaticRelation;
			Game.AssertNotNull(pirateDiplomaticRelation);
			this.interpreterContext.Register("RelationPoints", pirateDiplomaticRelation.RelationPoints);
			try
			{
				result = (float)Interpreter.Execute(this.RelationPointsGainTokens, this.interpreterContext);
			}
			catch (Exception e)
			{
				Game.LogError("An exception was raised when executing the RelationPointsGain formula of {0}", new object[]
				{
					this.Name
				});
				Game.LogException(e);
			}
			// Sits after the try/catch so a failing formula still leaves the shared context empty
			// for the next caller.
			this.interpreterContext.Clear();
		}
		return result;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		return new PirateDiplomaticAction(entityActionID, this, initiator.GetEmpire());
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// IsContextNeeded is false, so no context is ever built.
		return null;
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfo = null)
	{
		if (!base.CheckInitiator(initiator, failureInfo))
		{
			return false;
		}
		Empire empire = initiator.GetEmpire();
		Game.AssertNotNull(empire);
		// The pirate empire is a single instance held by the management service.
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManagementService);
		PirateEmpire pirateEmpire = piratesManagementService.PirateEmpire;
		Game.AssertNotNull(pirateEmpire);
		return this.CheckDiplomacyPrerequisites(empire, pirateEmpire, failureInfo);
	}

	protected override KeyValuePair<StaticString, object>[] BuildCostInterpreterVariables(IEntityActionInitiator initiator, EntityActionContext context)
	{
		Empire empire = initiator.GetEmpire();
		Game.AssertNotNull(empire);
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManagementService);
		PirateEmpire pirateEmpire = piratesManagementService.PirateEmpire;
		Game.AssertNotNull(pirateEmpire);
		// Unlike GetRelationPointsGain, RelationPoints here comes from the management service and
		// not from the pirate's diplomatic relation.
		float relationPoints = piratesManagementService.GetRelationPoints(empire);
		return new KeyValuePair<StaticString, object>[]
		{
			new KeyValuePair<StaticString, object>("Empire", empire.SimulationObject),
			new KeyValuePair<StaticString, object>("PirateEmpire", pirateEmpire.SimulationObject),
			new KeyValuePair<StaticString, object>("RelationPoints", relationPoints)
		};
	}

	private bool CheckDiplomacyPrerequisites(Empire empire, Empire otherEmpire, List<FailureInfo> failureInfos = null)
	{
		MajorEmpire majorEmpire = empire as MajorEmpire;
		PirateEmpire pirateEmpire = otherEmpire as PirateEmpire;
		if (majorEmpire == null || pirateEmpire == null)
		{
			// Only a major empire paired with the pirate empire is accepted; any other pairing
			// throws.
			throw new ArgumentException("Empire");
		}
		bool hasFailed = false;
		// An empire that does not know the pirates fails here without adding any failure flag.
		if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(majorEmpire, pirateEmpire, DiplomaticAbilityDefinition.Names.IsKnown))
		{
			return false;
		}
		if (this.DiplomaticPrerequisites != null)
		{
			// The loop does not stop at the first failure, so failureInfos collects the flags of
			// every failing prerequisite.
			for (int i = 0; i < this.DiplomaticPrerequisites.Length; i++)
			{
				if (!this.DiplomaticPrerequisites[i].Check(empire, otherEmpire))
				{
					FailureInfo.AddFlags(this.DiplomaticPrerequisites[i].Flags, failureInfos, null);
					hasFailed = true;
				}
			}
		}
		if (this.PiratePrerequisites != null)
		{
			lock (this.prerequisiteContext)
			{
				// The default context object is the pirate empire, so prerequisite paths resolve
				// from the pirate side.
				this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, pirateEmpire.SimulationObject);
				this.prerequisiteContext.InterpreterContext.Register("Empire", empire.SimulationObject);
				this.prerequisiteContext.InterpreterContext.Register("PirateEmpire", pirateEmpire.SimulationObject);
				DepartmentOfForeignAffairs departmentOfForeignAffairs = pirateEmpire.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull(departmentOfForeignAffairs);
				PirateDiplomaticRelation pirateDiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire) as PirateDiplomaticRelation;
				Game.AssertNotNull(pirateDiplomaticRelation);
				this.prerequisiteContext.InterpreterContext.Register("RelationPoints", pirateDiplomaticRelation.RelationPoints);
				hasFailed |= !this.CheckPrerequisites(this.prerequisiteContext, this.PiratePrerequisites, failureInfos);
				// Clearing the variables and the simulation object keeps this call's bindings out
				// of the next check.
				this.prerequisiteContext.InterpreterContext.Clear();
				this.prerequisiteContext.SimulationObject = null;
			}
		}
		return !hasFailed;
	}
}
