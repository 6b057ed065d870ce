/*
 * Checks whether happiness reaches a minimum, either for one star system of an empire or, when no
 * system is given, for the empire itself. Execute resolves the empire and optionally a
 * StarSystemNode. It takes the happiness provider from the empire's DepartmentOfTheInterior when a
 * node is set, or uses the empire as a MajorEmpire. It compares that provider's HappinessValue
 * with MinimumAmount, read as an int or, failing that, as a float. Every path that does not pass
 * this comparison ends in Failure.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class QuestExecutionTreeCondition_HasHappiness : QuestExecutionTreeCondition
{
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.System = serializer.SerializeElement<QuestInputArgument>("System", this.System);
		this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	/// <summary>
	/// Optional input: a null value selects the empire-wide happiness.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
	[DefaultValue(null)]
	public QuestInputArgument System { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	public QuestInputArgument MinimumAmount { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		bool baseInitializationFailed = !base.Initialize(context);
		bool result;
		if (baseInitializationFailed)
		{
			result = false;
		}
		else
		{
			// A present System that does not resolve fails initialization; Empire and
			// MinimumAmount are resolved afterwards and must both be valid.
			if (this.System != null)
			{
				this.System = new QuestInputArgument(this.System.VarName, context.RetrieveQuestVariableByName(this.System.VarName));
				if (!this.System.IsValid)
				{
					return false;
				}
			}
			this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
			this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
			result = (this.Empire.IsValid && this.MinimumAmount.IsValid);
		}
		return result;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire = null;
		if (!this.Empire.TryGetValue<Empire>(out empire))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		// The null check on empire, not the result of TryGetValue, decides whether to continue; a
		// null empire falls through to Failure.
		if (empire != null)
		{
			StarSystemNode node = null;
			// A System that cannot be read as a StarSystemNode is logged and node stays null, so
			// the empire-wide value is used instead.
			if (this.System != null && !this.System.TryGetValue<StarSystemNode>(out node))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
			if (departmentOfTheInterior != null)
			{
				IHappinessProvider happinessProvider = null;
				if (node != null)
				{
					happinessProvider = departmentOfTheInterior.GetStarSystem(node.NodePosition, false);
				}
				else
				{
					// An empire that is not a MajorEmpire yields null here, and the node then
					// fails.
					happinessProvider = (empire as MajorEmpire);
				}
				if (happinessProvider != null)
				{
					float happinessValue = happinessProvider.HappinessValue;
					int intMinimum;
					// The minimum is tried as an int first, then as a float, and either way the
					// test is inclusive: happiness 49.5 against a minimum of 50 fails, while 50.0
					// passes.
					if (this.MinimumAmount.TryGetValue<int>(out intMinimum))
					{
						if (happinessValue >= intMinimum)
						{
							return QuestExecutionState.Success;
						}
					}
					else
					{
						float floatMinimum;
						if (this.MinimumAmount.TryGetValue<float>(out floatMinimum))
						{
							if (happinessValue >= floatMinimum)
							{
								return QuestExecutionState.Success;
							}
						}
						else
						{
							// A minimum readable as neither an int nor a float is logged and ends
							// in Failure.
							Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[]
							{
								context.QuestDefinition.Name,
								base.GetType().ToString()
							});
						}
					}
				}
			}
		}
		return QuestExecutionState.Failure;
	}
}
