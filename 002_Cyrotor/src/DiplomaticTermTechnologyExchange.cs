/*
 * Represents a diplomatic term that gives a technology researched by the providing empire to the
 * receiving empire. The technology is held as a TechnologyDefinition and persisted by name, then
 * looked up again in the ScienceConstructibleElement database on unpacking or element
 * serialization. Applying the term completes the technology if it waits in the receiver's research
 * queue and otherwise unlocks it, then refreshes node visibility. PressureEffectAsGift evaluates a
 * registry formula in a context shared by all instances and scales the result by the provider's
 * diplomatic pressure toward the receiver.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public class DiplomaticTermTechnologyExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	// Methods
	public DiplomaticTermTechnologyExchange(DiplomaticTermTechnologyExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, TechnologyDefinition technologyDefinition) : base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.TechnologyDefinition = technologyDefinition;
	}

	protected DiplomaticTermTechnologyExchange()
	{
	}

	public override bool CheckTermDataValidity()
	{
		if (!base.CheckTermDataValidity())
		{
			return false;
		}
		// A null definition makes the term invalid, as happens after an Unpack whose element was
		// not a TechnologyDefinition.
		if (this.TechnologyDefinition == null)
		{
			return false;
		}
		return true;
	}

	public override bool Equals(DiplomaticTerm other)
	{
		if (!base.Equals(other))
		{
			return false;
		}
		DiplomaticTermTechnologyExchange diplomaticTermTechnologyExchange = other as DiplomaticTermTechnologyExchange;
		// Once the base comparison passes, terms match only when both hold technologies with the
		// same Name, and a term that is not a technology exchange is unequal.
		return !(diplomaticTermTechnologyExchange == null) && !(this.TechnologyDefinition.Name != diplomaticTermTechnologyExchange.TechnologyDefinition.Name);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		Game.Assert(this.TechnologyDefinition != null && !StaticString.IsNullOrEmpty(this.TechnologyDefinition.Name));
		writer.Write(this.TechnologyDefinition.Name);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Reads the name written by Pack, which follows the base fields, so the order must match
		// Pack.
		StaticString name = reader.ReadString();
		IDatabase<ScienceConstructibleElement> database = Databases.GetDatabase<ScienceConstructibleElement>(false);
		Game.AssertNotNull(database);
		ScienceConstructibleElement scienceConstructibleElement = null;
		// When the name is missing from the database, the error is logged and the property is left
		// as it was.
		if (!database.TryGetValue(name, out scienceConstructibleElement))
		{
			Game.LogError("Could not found technology '{0}' in database.", new object[]{name});
			return;
		}
		// The as-cast sets the property to null when the element exists but is of another kind,
		// and CheckTermDataValidity then reports the term as invalid.
		this.TechnologyDefinition = (scienceConstructibleElement as TechnologyDefinition);
		if (this.TechnologyDefinition == null)
		{
			Game.LogError("Element '{0}' is not of type TechnologyDefinition.", new object[]{name});
			return;
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The wrapper pairs the current definition with the database, and the element of the
		// wrapper the serializer returns replaces the property.
		DatabaseElementSerializer<ScienceConstructibleElement> element = new DatabaseElementSerializer<ScienceConstructibleElement>(this.TechnologyDefinition, Databases.GetDatabase<ScienceConstructibleElement>(false));
		element = serializer.SerializeElement<DatabaseElementSerializer<ScienceConstructibleElement>>("TechnologyDefinition", element);
		this.TechnologyDefinition = (element.Element as TechnologyDefinition);
		Game.AssertNotNull(this.TechnologyDefinition);
	}

	public override string ToString()
	{
		return string.Format("{0} TechnologyDefinition: {1}", base.ToString(), this.TechnologyDefinition.Name);
	}

	/// <summary>
	/// This is an explicit interface implementation, so it is reached only through an
	/// IDiplomaticTermManagement reference.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects(IDiplomaticContract diplomaticContract, IDiplomaticOption diplomaticOption)
	{
		DiplomaticTermTechnologyExchangeDefinition diplomaticTermTechnologyExchangeDefinition = this.Definition as DiplomaticTermTechnologyExchangeDefinition;
		Game.AssertNotNull(diplomaticTermTechnologyExchangeDefinition);
		Game.AssertNotNull(this.EmpireWhichProvides != null && this.EmpireWhichReceives != null);
		DepartmentOfScience providerScience = this.EmpireWhichProvides.GetAgency<DepartmentOfScience>();
		DepartmentOfScience receiverScience = this.EmpireWhichReceives.GetAgency<DepartmentOfScience>();
		Game.Assert(providerScience != null && receiverScience != null);
		if (this.TechnologyDefinition == null)
		{
			Game.LogError("Cannot apply term DiplomaticTermTechnologyExchange. TechnologyDefinition is null.", new object[0]);
			return;
		}
		// The provider must still hold the technology as researched at apply time; otherwise
		// nothing is granted and an error is logged.
		ScienceConstructibleElement.State technologyState = providerScience.GetTechnologyState(this.TechnologyDefinition);
		if (technologyState != ScienceConstructibleElement.State.Researched)
		{
			Game.LogError("Cannot apply term DiplomaticTermTechnologyExchange. '{0}' is not researched.", new object[]{this.TechnologyDefinition.Name});
			return;
		}
		// If the technology is in the receiver's research queue, its pending research is completed
		// rather than unlocked directly.
		if (receiverScience.ResearchQueue.Contains(this.TechnologyDefinition))
		{
			receiverScience.CompletePendingResearch(this.TechnologyDefinition);
		}
		else
		{
			receiverScience.UnlockTechnology(this.TechnologyDefinition, false, false, false, true, true, false);
		}
		INodesVisibilityManagementService nodesVisibilityManagementService = Services.GetService<INodesVisibilityManagementService>();
		Game.AssertNotNull(nodesVisibilityManagementService);
		// Runs after every successful grant, whichever of the two paths above was taken.
		nodesVisibilityManagementService.RefreshGameNodesVisibility();
	}

	// Properties
	public TechnologyDefinition TechnologyDefinition { get; private set; }

	public override float PressureEffectAsGift
	{
		get
		{
			// The formula is tokenized once per instance and cached. A tokenizing error is logged,
			// returns 0 and leaves the cache null, so the next read tries again.
			if (this.pressureEffectFormulaTokens == null)
			{
				// The registry value at this key is the formula text, with "100" passed as its
				// default.
				string formulaText = Runtime.Registry.GetValue<string>(new StaticString("Gameplay/Empire/Agencies/DepartmentOfForeignAffairs/DiplomaticTermTechnologyExchangePressureGain"), "100");
				try
				{
					this.pressureEffectFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formulaText);
				}
				catch (Exception ex)
				{
					Game.LogException(ex);
					return 0f;
				}
			}
			DepartmentOfScience departmentOfScience = this.EmpireWhichProvides.GetAgency<DepartmentOfScience>();
			Game.AssertNotNull(departmentOfScience);
			// The stage number defaults to 1 when the technology, its stage or its quadrant is
			// missing; otherwise it is the provider's current stage number in that quadrant.
			int currentStageNumber = 1;
			if (this.TechnologyDefinition != null && this.TechnologyDefinition.TechnologyStage != null && this.TechnologyDefinition.TechnologyStage.TechnologyQuadrant != null)
			{
				currentStageNumber = departmentOfScience.GetCurrentStageNumber(this.TechnologyDefinition.TechnologyStage.TechnologyQuadrant.Name);
			}
			float formulaResult = 0f;
			// The context is static and shared by every instance, so it is locked, cleared and
			// refilled before each execution.
			lock (interpreterContext)
			{
				interpreterContext.Clear();
				interpreterContext.Register(InterpreterContext.ContextName, this.EmpireWhichProvides.SimulationObject);
				interpreterContext.Register("TechnologyDefinitionStageNumber", (this.TechnologyDefinition != null && this.TechnologyDefinition.TechnologyStage != null) ? this.TechnologyDefinition.TechnologyStage.StageNumber : 1);
				interpreterContext.Register("CurrentTechnologyStageNumber", currentStageNumber);
				try
				{
					// If execution throws, the exception is logged and formulaResult stays 0,
					// which makes the whole gift effect 0.
					formulaResult = (float)Interpreter.Execute(this.pressureEffectFormulaTokens, interpreterContext);
				}
				catch (Exception executeException)
				{
					Game.LogException(executeException);
				}
			}
			DepartmentOfForeignAffairs departmentOfForeignAffairs = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(departmentOfForeignAffairs);
			float diplomaticPressureValueTowardEmpire = departmentOfForeignAffairs.GetDiplomaticPressureValueTowardEmpire(this.EmpireWhichReceives);
			// For example, a pressure of 2 toward the receiver and a formula result of 100 give
			// -200.
			return -diplomaticPressureValueTowardEmpire * formulaResult;
		}
	}

	// Fields
	private static InterpreterContext interpreterContext = new InterpreterContext();

	/// <summary>
	/// RPN tokens are cached per instance and stay null until the first successful tokenization.
	/// </summary>
	private object[] pressureEffectFormulaTokens;
}
