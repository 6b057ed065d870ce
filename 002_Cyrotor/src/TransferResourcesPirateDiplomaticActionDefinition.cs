/*
 * Specializes the pirate diplomatic action to move one named resource either to or from the
 * pirate, as set by GiveToPirate. The amount comes from AmountFormula, tokenized on first use and
 * evaluated by GetAmount. GetAmount uses the base class's shared interpreter context under the
 * same lock. PostDeserialization reports definitions that lack a formula; for those, GetAmount
 * returns 0.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using Cyrotor.Xna.Simulation;


[XmlRoot("TransferResourcesPirateDiplomaticAction")]
[XmlType("TransferResourcesPirateDiplomaticAction")]
public class TransferResourcesPirateDiplomaticActionDefinition : PirateDiplomaticActionDefinition
{
	/// <summary>
	/// Cache for the tokenized AmountFormula, filled on first read of AmountTokens.
	/// </summary>
	private object[] amountTokens;


	public TransferResourcesPirateDiplomaticActionDefinition()
	{
	}

	[XmlAttribute]
	public bool GiveToPirate
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString ResourceName
	{
		get;
		private set;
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

	[XmlElement]
	public string AmountFormula
	{
		get;
		set;
	}

	[XmlIgnore]
	public object[] AmountTokens
	{
		get
		{
			// Tokenizes once. If tokenizing throws, the exception is logged and the cache stays
			// null, so every later read retries.
			if (!string.IsNullOrEmpty(this.AmountFormula) && this.amountTokens == null)
			{
				try
				{
					this.amountTokens = Interpreter.TokenizeToReversePolishNotation(this.AmountFormula);
				}
				catch (Exception ex)
				{
					Data.LogException(ex);
				}
			}
			return this.amountTokens;
		}
	}

	[XmlElement("TemporaryEffect")]
	public XmlNamedReference TemporaryEffectReference
	{
		get;
		set;
	}

	public float GetAmount(Empire empire, PirateEmpire pirateEmpire)
	{
		float result = 0f;
		// Returns 0 with no formula or when execution throws.
		if (this.AmountTokens == null)
		{
			return result;
		}
		lock (this.interpreterContext)
		{
			// Binds Empire, PirateEmpire and Relation, but not RelationPoints, so the amount
			// formula cannot refer to it.
			this.interpreterContext.Register("Empire", empire.SimulationObject);
			this.interpreterContext.Register("PirateEmpire", pirateEmpire.SimulationObject);
			DepartmentOfForeignAffairs departmentOfForeignAffairs = pirateEmpire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(departmentOfForeignAffairs);
			Cyrotor.Unity.Simulation.SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(empire.Index);
			Game.AssertNotNull(diplomaticEmpireSimulationObject);
			this.interpreterContext.Register("Relation", diplomaticEmpireSimulationObject.SimulationObject);
			try
			{
				result = (float)Interpreter.Execute(this.AmountTokens, this.interpreterContext);
			}
			catch (Exception e)
			{
				Game.LogError("An exception was raised when executing the Amount formula of {0}", new object[]
				{
					this.Name
				});
				Game.LogException(e);
			}
			// Cleared outside the try/catch so a failed run leaves the shared context empty.
			this.interpreterContext.Clear();
		}
		return result;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		return new TransferResourcesPirateDiplomaticAction(entityActionID, this, initiator.GetEmpire());
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// A missing formula is only logged; the definition still loads, and its amount evaluates
		// to 0.
		if (StaticString.IsNullOrEmpty(this.AmountFormula))
		{
			Data.LogError("{0} {1} has no AmountFormula", new object[]
			{
				base.GetType(),
				this.Name
			});
		}
	}
}
