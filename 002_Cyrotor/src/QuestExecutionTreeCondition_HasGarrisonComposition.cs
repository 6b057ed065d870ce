/*
 * Counts ships across a set of garrisons that match optional hull, module, role and tag filters,
 * and fails when fewer than a required number match. Initialize resolves the optional filter
 * inputs first, then the required Garrisons and MinimumAmount inputs, all from quest variables by
 * name. Execute reads the garrison collection and the minimum, and turns each present filter input
 * into a StaticString. It then checks every ship of every garrison, heroes included, against all
 * non-empty filters. Every matching ship adds one, so a single garrison can contribute several.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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

public class QuestExecutionTreeCondition_HasGarrisonComposition : QuestExecutionTreeCondition
{
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Garrisons = serializer.SerializeElement<QuestInputArgument>("Garrisons", this.Garrisons);
		this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
		this.HullName = serializer.SerializeElement<QuestInputArgument>("HullName", this.HullName);
		this.ModuleName = serializer.SerializeElement<QuestInputArgument>("ModuleName", this.ModuleName);
		this.RoleName = serializer.SerializeElement<QuestInputArgument>("RoleName", this.RoleName);
		this.InputRequiredTag = serializer.SerializeElement<QuestInputArgument>("InputRequiredTag", this.InputRequiredTag);
	}

	/// <summary>
	/// Required input: Execute reads it as a collection of Garrison values.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Garrisons")]
	public QuestInputArgument Garrisons { get; set; }

	/// <summary>
	/// Required input: Execute reads it as an int.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	public QuestInputArgument MinimumAmount { get; set; }

	/// <summary>
	/// Optional filters: a null value means the criterion is not applied.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName")]
	[DefaultValue(null)]
	public QuestInputArgument HullName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName")]
	[DefaultValue(null)]
	public QuestInputArgument ModuleName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RoleName")]
	[DefaultValue(null)]
	public QuestInputArgument RoleName { get; set; }

	/// <summary>
	/// Optional tag filter, matched against the tags of each ship's simulation object.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RequiredTag")]
	[DefaultValue(null)]
	public QuestInputArgument InputRequiredTag { get; set; }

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
			// Each present optional input that fails to resolve fails initialization at once,
			// before the required inputs are touched.
			if (this.HullName != null)
			{
				this.HullName = new QuestInputArgument(this.HullName.VarName, context.RetrieveQuestVariableByName(this.HullName.VarName));
				if (!this.HullName.IsValid)
				{
					return false;
				}
			}
			if (this.ModuleName != null)
			{
				this.ModuleName = new QuestInputArgument(this.ModuleName.VarName, context.RetrieveQuestVariableByName(this.ModuleName.VarName));
				if (!this.ModuleName.IsValid)
				{
					return false;
				}
			}
			if (this.RoleName != null)
			{
				this.RoleName = new QuestInputArgument(this.RoleName.VarName, context.RetrieveQuestVariableByName(this.RoleName.VarName));
				if (!this.RoleName.IsValid)
				{
					return false;
				}
			}
			if (this.InputRequiredTag != null)
			{
				this.InputRequiredTag = new QuestInputArgument(this.InputRequiredTag.VarName, context.RetrieveQuestVariableByName(this.InputRequiredTag.VarName));
				if (!this.InputRequiredTag.IsValid)
				{
					return false;
				}
			}
			// Both required inputs are resolved here without null checks, and both must be valid.
			this.Garrisons = new QuestInputArgument(this.Garrisons.VarName, context.RetrieveQuestVariableByName(this.Garrisons.VarName));
			this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
			result = (this.Garrisons.IsValid && this.MinimumAmount.IsValid);
		}
		return result;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Garrison> inputGarrisons;
		// A failed read is only logged; execution continues, and the null check further down
		// decides what happens.
		if (!this.Garrisons.TryGetEnumerableValue<Garrison>(out inputGarrisons))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has invalid garrisons !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		int requiredAmount;
		// A minimum that cannot be read as an int is logged, and execution still continues.
		if (!this.MinimumAmount.TryGetValue<int>(out requiredAmount))
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		StaticString hullFilter = StaticString.Empty;
		StaticString moduleFilter = StaticString.Empty;
		StaticString roleFilter = StaticString.Empty;
		StaticString tagFilter = StaticString.Empty;
		if (this.HullName != null)
		{
			string hullNameValue;
			// A filter input that is not a string is logged and its filter stays empty, dropping
			// that criterion instead of failing the node.
			if (!this.HullName.TryGetValue<string>(out hullNameValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hull name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			else
			{
				hullFilter = hullNameValue;
			}
		}
		if (this.ModuleName != null)
		{
			string moduleNameValue;
			if (!this.ModuleName.TryGetValue<string>(out moduleNameValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			else
			{
				moduleFilter = moduleNameValue;
			}
		}
		if (this.RoleName != null)
		{
			string roleNameValue;
			if (!this.RoleName.TryGetValue<string>(out roleNameValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid role name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			else
			{
				roleFilter = roleNameValue;
			}
		}
		if (this.InputRequiredTag != null)
		{
			string tagValue;
			if (!this.InputRequiredTag.TryGetValue<string>(out tagValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid tag !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			else
			{
				tagFilter = tagValue;
			}
		}
		// With no garrison collection nothing is counted, and the node returns Success.
		if (inputGarrisons != null)
		{
			int matchingShipCount = 0;
			foreach (Garrison garrison in inputGarrisons)
			{
				foreach (Ship ship in garrison.ShipsIncludingHero)
				{
					// Ships without a design are skipped, because hull and role come from the
					// design.
					bool hasNoDesign = ship.ShipDesign == null;
					if (!hasNoDesign)
					{
						// Checks run hull, module, role, then tag. Each is bypassed when its
						// filter is empty, and a ship must pass every non-empty one to be counted.
						bool hullMismatch = !StaticString.IsNullOrEmpty(hullFilter) && !ship.ShipDesign.Hull.Name.Equals(hullFilter);
						if (!hullMismatch)
						{
							bool moduleMissing = !StaticString.IsNullOrEmpty(moduleFilter) && ship.GetModuleByName(moduleFilter) == null;
							if (!moduleMissing)
							{
								bool roleMismatch = !StaticString.IsNullOrEmpty(roleFilter) && !ship.ShipDesign.Role.Name.Equals(roleFilter);
								if (!roleMismatch)
								{
									// The tag is looked up in the ship's SimulationObject tags,
									// not in its design.
									bool tagMissing = !StaticString.IsNullOrEmpty(tagFilter) && !ship.SimulationObject.Tags.Contains(tagFilter);
									if (!tagMissing)
									{
										matchingShipCount++;
									}
								}
							}
						}
					}
				}
			}
			// Example: with a minimum of 4 and garrisons holding 2 and 1 matching ships, 3 < 4
			// gives Failure, while exactly 4 would succeed.
			if (matchingShipCount < requiredAmount)
			{
				return QuestExecutionState.Failure;
			}
		}
		return QuestExecutionState.Success;
	}
}
