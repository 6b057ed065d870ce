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

/// <summary>
/// Counts ships, not garrisons. Every ship across all given garrisons that matches each set hull,
/// module, role and tag filter adds one, and the condition succeeds when the total reaches
/// MinimumAmount.
/// </summary>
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

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Garrisons")]
	public QuestInputArgument Garrisons { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
	public QuestInputArgument MinimumAmount { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName")]
	[DefaultValue(null)]
	public QuestInputArgument HullName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName")]
	[DefaultValue(null)]
	public QuestInputArgument ModuleName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RoleName")]
	[DefaultValue(null)]
	public QuestInputArgument RoleName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RequiredTag")]
	[DefaultValue(null)]
	public QuestInputArgument InputRequiredTag { get; set; }

	/// <summary>
	/// Garrisons and MinimumAmount are required and dereferenced without a null check. The optional
	/// filters are rebound first, and any that is given but fails to resolve ends initialization
	/// early.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		bool flag = !base.Initialize(context);
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			bool flag2 = this.HullName != null;
			if (flag2)
			{
				this.HullName = new QuestInputArgument(this.HullName.VarName, context.RetrieveQuestVariableByName(this.HullName.VarName));
				bool flag3 = !this.HullName.IsValid;
				if (flag3)
				{
					return false;
				}
			}
			bool flag4 = this.ModuleName != null;
			if (flag4)
			{
				this.ModuleName = new QuestInputArgument(this.ModuleName.VarName, context.RetrieveQuestVariableByName(this.ModuleName.VarName));
				bool flag5 = !this.ModuleName.IsValid;
				if (flag5)
				{
					return false;
				}
			}
			bool flag6 = this.RoleName != null;
			if (flag6)
			{
				this.RoleName = new QuestInputArgument(this.RoleName.VarName, context.RetrieveQuestVariableByName(this.RoleName.VarName));
				bool flag7 = !this.RoleName.IsValid;
				if (flag7)
				{
					return false;
				}
			}
			bool flag8 = this.InputRequiredTag != null;
			if (flag8)
			{
				this.InputRequiredTag = new QuestInputArgument(this.InputRequiredTag.VarName, context.RetrieveQuestVariableByName(this.InputRequiredTag.VarName));
				bool flag9 = !this.InputRequiredTag.IsValid;
				if (flag9)
				{
					return false;
				}
			}
			this.Garrisons = new QuestInputArgument(this.Garrisons.VarName, context.RetrieveQuestVariableByName(this.Garrisons.VarName));
			this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
			result = (this.Garrisons.IsValid && this.MinimumAmount.IsValid);
		}
		return result;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<Garrison> enumerable;
		bool flag = !this.Garrisons.TryGetEnumerableValue<Garrison>(out enumerable);
		if (flag)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has invalid garrisons !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		int num;
		bool flag2 = !this.MinimumAmount.TryGetValue<int>(out num);
		if (flag2)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
		}
		// Filters left empty match every ship.
		StaticString staticString = StaticString.Empty;
		StaticString staticString2 = StaticString.Empty;
		StaticString staticString3 = StaticString.Empty;
		StaticString staticString4 = StaticString.Empty;
		bool flag3 = this.HullName != null;
		if (flag3)
		{
			string text;
			bool flag4 = !this.HullName.TryGetValue<string>(out text);
			if (flag4)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid hull name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			else
			{
				staticString = text;
			}
		}
		bool flag5 = this.ModuleName != null;
		if (flag5)
		{
			string text2;
			bool flag6 = !this.ModuleName.TryGetValue<string>(out text2);
			if (flag6)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid module name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			else
			{
				staticString2 = text2;
			}
		}
		bool flag7 = this.RoleName != null;
		if (flag7)
		{
			string text3;
			bool flag8 = !this.RoleName.TryGetValue<string>(out text3);
			if (flag8)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid role name !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			else
			{
				staticString3 = text3;
			}
		}
		bool flag9 = this.InputRequiredTag != null;
		if (flag9)
		{
			string text4;
			bool flag10 = !this.InputRequiredTag.TryGetValue<string>(out text4);
			if (flag10)
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid tag !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			else
			{
				staticString4 = text4;
			}
		}
		bool flag11 = enumerable != null;
		if (flag11)
		{
			int num2 = 0;
			foreach (Garrison garrison in enumerable)
			{
				// Hero ships are included. Ships without a design are never counted.
				foreach (Ship ship in garrison.ShipsIncludingHero)
				{
					bool flag12 = ship.ShipDesign == null;
					if (!flag12)
					{
						bool flag13 = !StaticString.IsNullOrEmpty(staticString) && !ship.ShipDesign.Hull.Name.Equals(staticString);
						if (!flag13)
						{
							bool flag14 = !StaticString.IsNullOrEmpty(staticString2) && ship.GetModuleByName(staticString2) == null;
							if (!flag14)
							{
								bool flag15 = !StaticString.IsNullOrEmpty(staticString3) && !ship.ShipDesign.Role.Name.Equals(staticString3);
								if (!flag15)
								{
									// The tag is looked up on the ship's simulation object, not on
									// its design.
									bool flag16 = !StaticString.IsNullOrEmpty(staticString4) && !ship.SimulationObject.Tags.Contains(staticString4);
									if (!flag16)
									{
										num2++;
									}
								}
							}
						}
					}
				}
			}
			// Example: garrisons holding 3 and 2 matching ships give 5, which meets a minimum of 5
			// but fails a minimum of 6.
			bool flag17 = num2 < num;
			if (flag17)
			{
				return QuestExecutionState.Failure;
			}
		}
		return QuestExecutionState.Success;
	}
}
