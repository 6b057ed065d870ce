/*
 * Succeeds when an empire has at least a required number of trade routes and at least a required
 * number of available external subsidiaries. Both conditions must hold together. Initialize binds
 * the required empire argument and the two optional thresholds to quest variables. Execute
 * compares those thresholds with counts taken from the empire's commerce department.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class QuestExecutionTreeCondition_HasTradeRoutes : QuestExecutionTreeCondition
{
	public QuestExecutionTreeCondition_HasTradeRoutes()
	{ } // QuestExecutionTreeCondition_HasTradeRoutes()

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }
	/// <summary>
	/// Optional; when absent, the route threshold used in Execute stays 0.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TradeRouteAmount")]
	[DefaultValue(null)]
	public QuestInputArgument TradeRouteAmount { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ExternalSubsidiariesAmount")]
	[DefaultValue(null)]
	public QuestInputArgument ExternalSubsidiariesAmount { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.TradeRouteAmount = serializer.SerializeElement<QuestInputArgument>("TradeRouteAmount", this.TradeRouteAmount);
		this.ExternalSubsidiariesAmount = serializer.SerializeElement<QuestInputArgument>("ExternalSubsidiariesAmount", this.ExternalSubsidiariesAmount);
	} // SerializeElements()

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false) return false;

		// The empire argument is bound first, but its validity is checked only at the end. An
		// invalid optional threshold therefore returns false before the empire is checked.
		this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));

		if (this.TradeRouteAmount != null)
		{
			this.TradeRouteAmount = new QuestInputArgument(this.TradeRouteAmount.VarName, context.RetrieveQuestVariableByName(this.TradeRouteAmount.VarName));
			if (TradeRouteAmount.IsValid == false) return false;
		}

		if (ExternalSubsidiariesAmount != null)
		{
			this.ExternalSubsidiariesAmount = new QuestInputArgument(this.ExternalSubsidiariesAmount.VarName, context.RetrieveQuestVariableByName(this.ExternalSubsidiariesAmount.VarName));
			if (ExternalSubsidiariesAmount.IsValid == false) return false;
		}

		return this.Empire.IsValid;
	} // Initialize()

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		// Thresholds default to 0, so one that is not configured is met by any count of zero or
		// more.
		int tradeRouteAmount = 0;
		int externalSubsidiariesAmount = 0;

		if (this.Empire.TryGetValue<Empire>(out empire) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Empire !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		if (this.TradeRouteAmount != null && this.TradeRouteAmount.TryGetValue<int>(out tradeRouteAmount) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TradeRouteAmount !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		if (this.ExternalSubsidiariesAmount != null && this.ExternalSubsidiariesAmount.TryGetValue<int>(out externalSubsidiariesAmount) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ExternalSubsidiariesAmount !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		var DepartmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
		Game.AssertNotNull(DepartmentOfCommerce);

		// Routes are summed across every trading company; for example, companies with 2 and 3
		// routes give 5.
		int numTradeRoutes = 0;
		for (int i = 0; i < DepartmentOfCommerce.TradingCompanies.Count; i++)
		{
			TradingCompany tradingCompany = DepartmentOfCommerce.TradingCompanies[i];
			numTradeRoutes += tradingCompany.TradingRoutesCount;
		}

		// Subsidiaries come from GetAvailableExternalSubsidiaries, separately from the per-company
		// route counts above.
		int numExternalSubsidiaries = DepartmentOfCommerce.GetAvailableExternalSubsidiaries().Count;
		// Both comparisons are inclusive, so 5 routes against a threshold of 5 passes.
		if (numTradeRoutes >= tradeRouteAmount && numExternalSubsidiaries >= externalSubsidiariesAmount)
		{
			return QuestExecutionState.Success;
		}
		return QuestExecutionState.Failure;
	} // Execute()
} // QuestExecutionTreeCondition_HasTradeRoutes
