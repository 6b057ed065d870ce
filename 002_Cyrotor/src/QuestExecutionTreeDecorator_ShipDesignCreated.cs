/*
 * Watches ship-design-created events and succeeds only when the new design meets every configured
 * filter: a hull name, a module name present in some slot, and a module category present in some
 * slot. Initialize must bind each configured argument to its quest variable before Execute reads
 * it, and an argument left null skips its filter. The first filter that fails returns Running.
 */
#define UNITY_ASSERTIONS

using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_ShipDesignCreated : QuestExecutionTreeDecorator<EventShipDesignCreated>
{
	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName")]
	public QuestInputArgument InputHullName
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName")]
	public QuestInputArgument InputModuleName
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleType")]
	[DefaultValue(null)]
	public QuestInputArgument InputModuleType
	{
		get;
		set;
	}

	public QuestExecutionTreeDecorator_ShipDesignCreated()
	{
	}

	/// <summary>
	/// Each argument is reassigned from the serializer under its property name; no version check
	/// applies here.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputHullName = serializer.SerializeElement<QuestInputArgument>("InputHullName", this.InputHullName);
		this.InputModuleName = serializer.SerializeElement<QuestInputArgument>("InputModuleName", this.InputModuleName);
		this.InputModuleType = serializer.SerializeElement<QuestInputArgument>("InputModuleType", this.InputModuleType);
	}

	/// <summary>
	/// Base initialization runs first; each non-null argument is then rebuilt from the quest
	/// variable named by its VarName, and the first invalid one returns false.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.InputHullName != null)
		{
			this.InputHullName = new QuestInputArgument(this.InputHullName.VarName, context.RetrieveQuestVariableByName(this.InputHullName.VarName));
			if (!this.InputHullName.IsValid)
			{
				return false;
			}
		}
		if (this.InputModuleName != null)
		{
			this.InputModuleName = new QuestInputArgument(this.InputModuleName.VarName, context.RetrieveQuestVariableByName(this.InputModuleName.VarName));
			if (!this.InputModuleName.IsValid)
			{
				return false;
			}
		}
		if (this.InputModuleType != null)
		{
			this.InputModuleType = new QuestInputArgument(this.InputModuleType.VarName, context.RetrieveQuestVariableByName(this.InputModuleType.VarName));
			if (!this.InputModuleType.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventShipDesignCreated e)
	{
		ShipDesign shipDesign = e.ShipDesign;
		Game.AssertNotNull(shipDesign);
		if (this.InputHullName != null)
		{
			string hullName = null;
			if (!this.InputHullName.TryGetValue<string>(out hullName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input hull name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!shipDesign.Hull.Name.Equals(hullName))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputModuleName != null)
		{
			string moduleName = null;
			if (!this.InputModuleName.TryGetValue<string>(out moduleName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input module name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Linear scan over the layout's slots, skipping empty ones (null ModuleDefinition); a
			// single slot whose module name equals the input is enough. For slots [empty, Laser,
			// Shield] and input Shield, slot 0 is skipped, slot 1 misses, and slot 2 sets
			// hasModule and ends the loop.
			bool hasModule = false;
			for (int i = 0; i < shipDesign.Layout.Slots.Count; i++)
			{
				ModuleDefinition moduleDefinition = shipDesign.Layout.Slots[i].ModuleDefinition;
				if (moduleDefinition != null && moduleDefinition.Name == moduleName)
				{
					hasModule = true;
					break;
				}
			}
			if (!hasModule)
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.InputModuleType != null)
		{
			string moduleType = null;
			if (!this.InputModuleType.TryGetValue<string>(out moduleType))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid input module type !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			bool hasModuleType = false;
			for (int j = 0; j < shipDesign.Layout.Slots.Count; j++)
			{
				ModuleDefinition slotModuleDefinition = shipDesign.Layout.Slots[j].ModuleDefinition;
				if (slotModuleDefinition != null)
				{
					// The category is compared as the text returned by ToString(), so the input
					// must equal that string exactly, including case.
					string categoryName = slotModuleDefinition.Category.ToString();
					if (categoryName == moduleType)
					{
						hasModuleType = true;
						break;
					}
				}
			}
			if (!hasModuleType)
			{
				return QuestExecutionState.Running;
			}
		}
		// Reached only when all configured filters matched; with none configured, every new design
		// succeeds.
		return QuestExecutionState.Success;
	}
}
