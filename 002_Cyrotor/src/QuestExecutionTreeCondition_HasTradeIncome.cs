/*
 * Checks whether an empire's trading companies earn at least a given amount of a named resource,
 * read as a property value from each company. Initialize binds the three required arguments to
 * their quest variables. Execute reads those arguments and then queries the empire's commerce
 * department. With SummedAmount off, the test passes on the first company that meets the threshold
 * on its own. With it on, all companies' incomes are added and the total is compared once.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class QuestExecutionTreeCondition_HasTradeIncome : QuestExecutionTreeCondition
{
	public QuestExecutionTreeCondition_HasTradeIncome()
	{
		this.SummedAmount = false;
	} // QuestExecutionTreeCondition_HasTradeIncome()

	/// <summary>
	/// Chooses between the per-company and combined income rules applied in Execute.
	/// </summary>
	[XmlAttribute(AttributeName = "SummedAmount")]
	public bool SummedAmount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ResourceName")]
	public QuestInputArgument ResourceName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	public QuestInputArgument MinimumAmount { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.SummedAmount = serializer.SerializeAttribute<bool>("SummedAmount", this.SummedAmount);
	} // SerializeAttributes()

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.ResourceName = serializer.SerializeElement<QuestInputArgument>("ResourceName", this.ResourceName);
		this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
	} // SerializeElements()

	/// <summary>
	/// All three arguments are required: none is null-checked before being rebound, and the result
	/// is true only when each one is valid.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false) return false;

		this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
		this.ResourceName = new QuestInputArgument(this.ResourceName.VarName, context.RetrieveQuestVariableByName(this.ResourceName.VarName));
		this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));

		return this.Empire.IsValid && this.ResourceName.IsValid && this.MinimumAmount.IsValid;
	} // Initialize()

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		if (this.Empire.TryGetValue<Empire>(out empire) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}
		string incomeResourceName = null;
		if (this.ResourceName.TryGetValue<string>(out incomeResourceName) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ResourceName !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}
		int minimumAmount = 0;
		if (this.MinimumAmount.TryGetValue<int>(out minimumAmount) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumAmount !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}
		var departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
		Game.AssertNotNull(departmentOfCommerce);
		float totalIncome = 0f;
		// Example: incomes of 4 and 7 with a minimum of 10 fail per company but succeed when
		// summed, since 11 is at least 10. With no trading companies the loop does nothing, so
		// only summed mode can succeed, and only when the minimum is 0 or less.
		for (int i = 0; i < departmentOfCommerce.TradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = departmentOfCommerce.TradingCompanies[i];
			// The resource name is converted to StaticString to look up the company property that
			// holds that income.
			float income = tradingCompany.GetPropertyValue((StaticString)incomeResourceName);
			// minimumAmount is converted to float for this comparison.
			if (SummedAmount == false && income >= minimumAmount)
			{
				return QuestExecutionState.Success;
			}
			totalIncome += income;
		}
		// In per-company mode this point is reached only when no company met the threshold, so
		// that mode then fails.
		if (SummedAmount == true && totalIncome >= minimumAmount)
		{
			return QuestExecutionState.Success;
		}
		return QuestExecutionState.Failure;
	} // Execute()
} // QuestExecutionTreeCondition_HasTradeIncome
