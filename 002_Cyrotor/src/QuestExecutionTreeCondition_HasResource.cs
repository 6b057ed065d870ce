/*
 * A quest condition node that reads a resource's stock at a location and succeeds when the stock
 * lies within optional inclusive minimum and maximum bounds. The location resolves to an
 * ICostResolutionContext, which supplies both the empire and the simulation object that holds the
 * stock. That empire's DepartmentOfTheTreasury performs the read. Initialize rebinds each declared
 * input from its quest variable. In Execute, an unreadable optional input is logged and the
 * default is kept, while an unreadable location or stock ends the check with Failure.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Simulation;

public class QuestExecutionTreeCondition_HasResource : QuestExecutionTreeCondition
{
	/// <summary>
	/// Required: Initialize rebinds it without a null check, and its validity is the result of
	/// Initialize once the optional inputs pass.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
	public QuestInputArgument InputLocation { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ResourceName")]
	[DefaultValue(null)]
	public QuestInputArgument ResourceName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Minimum")]
	[DefaultValue(null)]
	public QuestInputArgument MinimumAmount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Maximum")]
	[DefaultValue(null)]
	public QuestInputArgument MaximumAmount { get; set; }

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputLocation = serializer.SerializeElement<QuestInputArgument>("InputLocation", this.InputLocation);
		this.ResourceName = serializer.SerializeElement<QuestInputArgument>("ResourceName", this.ResourceName);
		this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
		this.MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", this.MaximumAmount);
	}

	public QuestExecutionTreeCondition_HasResource()
	{
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false)
		{
			return false;
		}
		InputLocation = new QuestInputArgument(InputLocation.VarName, context.RetrieveQuestVariableByName(InputLocation.VarName));
		// The name and the bounds are optional: each is checked only when declared, and a declared
		// one that fails to resolve fails initialization.
		if (ResourceName != null)
		{
			ResourceName = new QuestInputArgument(ResourceName.VarName, context.RetrieveQuestVariableByName(ResourceName.VarName));
			if (!ResourceName.IsValid)
			{
				return false;
			}
		}
		if (MinimumAmount != null)
		{
			MinimumAmount = new QuestInputArgument(MinimumAmount.VarName, context.RetrieveQuestVariableByName(MinimumAmount.VarName));
			if (!MinimumAmount.IsValid)
			{
				return false;
			}
		}
		if (MaximumAmount != null)
		{
			MaximumAmount = new QuestInputArgument(MaximumAmount.VarName, context.RetrieveQuestVariableByName(MaximumAmount.VarName));
			if (!MaximumAmount.IsValid)
			{
				return false;
			}
		}
		return InputLocation.IsValid;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		// This default resource is used when ResourceName is absent or cannot be read as a string.
		String resource = "Luxury1";

		// -1 means "no bound", so a bound configured as exactly -1 is also ignored.
		int minAmount = -1;
		int maxAmount = -1;

		ICostResolutionContext location = null;
		if (!this.InputLocation.TryGetValue(out location))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
			return QuestExecutionState.Failure;
		}
		if (ResourceName != null)
		{
			string name;
			if (ResourceName.TryGetValue(out name))
			{
				resource = name;
			}
			else
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_ResourceName !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
			}
		}
		if (MinimumAmount != null)
		{
			int minValue;
			if (MinimumAmount.TryGetValue(out minValue))
			{
				minAmount = minValue;
			}
			else
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MinimumAmount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
			}
		}
		if (MaximumAmount != null)
		{
			int maxValue;
			if (MaximumAmount.TryGetValue(out maxValue))
			{
				maxAmount = maxValue;
			}
			else
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_MaximumAmount !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
			}
		}
		// The empire comes from the location context, not from a separate input.
		DepartmentOfTheTreasury departmentOfTheTreasury = location.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		float stock = 0f;
		// If the treasury cannot report the stock, the error is logged with the resource and the
		// object, and the node fails.
		if (!departmentOfTheTreasury.TryGetResourceStockValue(location.StockLocationSimulationObject, resource, out stock, false))
		{
			Game.LogError("Could not retrieve stock value of '{0}' in {1}", new object[]
			{
				resource,
				location.StockLocationSimulationObject
			});
			return QuestExecutionState.Failure;
		}
		// Both bounds are inclusive, and the float stock is compared against the int bounds. For
		// example, with bounds 10 and 20, stocks of 10 and 20 succeed, while 9.5 and 20.5 fail.
		if (minAmount != -1 && stock < minAmount)
		{
			return QuestExecutionState.Failure;
		}
		if (maxAmount != -1 && stock > maxAmount)
		{
			return QuestExecutionState.Failure;
		}
		return QuestExecutionState.Success;
	}
}
