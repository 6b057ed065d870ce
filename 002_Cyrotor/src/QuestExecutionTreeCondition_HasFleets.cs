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

/// <summary>
/// Counts the empire's fleets that hold at least one ship matching every given hull, module and
/// role filter. Succeeds when that count lies in the inclusive range Minimum..Maximum.
/// </summary>
public class QuestExecutionTreeCondition_HasFleets : QuestExecutionTreeCondition
{
	/// <summary>
	/// int.MinValue and int.MaxValue leave both bounds open and equal the DefaultValue attributes
	/// of the two properties.
	/// </summary>
	public QuestExecutionTreeCondition_HasFleets()
	{
		this.InputMaximum = int.MaxValue;
		this.InputMinimum = int.MinValue;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.InputMinimum = serializer.SerializeElement<int>("InputMinimum", this.InputMinimum);
		this.InputMaximum = serializer.SerializeElement<int>("InputMaximum", this.InputMaximum);
		this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		this.HullName = serializer.SerializeElement<QuestInputArgument>("HullName", this.HullName);
		this.ModuleName = serializer.SerializeElement<QuestInputArgument>("ModuleName", this.ModuleName);
		this.RoleName = serializer.SerializeElement<QuestInputArgument>("RoleName", this.RoleName);
	}

	[XmlAttribute(AttributeName = "Minimum")]
	[DefaultValue(-2147483648)]
	public int InputMinimum { get; set; }

	[XmlAttribute(AttributeName = "Maximum")]
	[DefaultValue(2147483647)]
	public int InputMaximum { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_HullName")]
	[DefaultValue(null)]
	public QuestInputArgument HullName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ModuleName")]
	[DefaultValue(null)]
	public QuestInputArgument ModuleName { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_RoleName")]
	[DefaultValue(null)]
	public QuestInputArgument RoleName { get; set; }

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
			// Empire is required and is dereferenced without a null check. Its validity decides
			// the result only after the optional names have resolved.
			this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
			result = this.Empire.IsValid;
		}
		return result;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		// An empty name means no filter on that property.
		StaticString staticString = StaticString.Empty;
		StaticString staticString2 = StaticString.Empty;
		StaticString staticString3 = StaticString.Empty;
		Empire empire = null;
		bool flag = !this.Empire.TryGetValue<Empire>(out empire);
		QuestExecutionState result;
		if (flag)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType().ToString()
			});
			result = QuestExecutionState.Failure;
		}
		else
		{
			bool flag2 = this.HullName != null;
			if (flag2)
			{
				string text;
				bool flag3 = !this.HullName.TryGetValue<string>(out text);
				if (flag3)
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
			bool flag4 = this.ModuleName != null;
			if (flag4)
			{
				string text2;
				bool flag5 = !this.ModuleName.TryGetValue<string>(out text2);
				if (flag5)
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
			bool flag6 = this.RoleName != null;
			if (flag6)
			{
				string text3;
				bool flag7 = !this.RoleName.TryGetValue<string>(out text3);
				if (flag7)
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
			int num = 0;
			DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
			foreach (Fleet fleet in agency.EnumerableFleets)
			{
				bool flag8 = false;
				// Hero ships count too. A ship without a design never matches, whatever filters
				// are set.
				foreach (Ship ship in fleet.ShipsIncludingHero)
				{
					bool flag9 = ship.ShipDesign == null;
					if (!flag9)
					{
						bool flag10 = !StaticString.IsNullOrEmpty(staticString) && !ship.ShipDesign.Hull.Name.Equals(staticString);
						if (!flag10)
						{
							bool flag11 = !StaticString.IsNullOrEmpty(staticString2) && ship.GetModuleByName(staticString2) == null;
							if (!flag11)
							{
								bool flag12 = !StaticString.IsNullOrEmpty(staticString3) && !ship.ShipDesign.Role.Name.Equals(staticString3);
								if (!flag12)
								{
									// Stopping at the first match counts each fleet once, however
									// many of its ships qualify.
									flag8 = true;
									break;
								}
							}
						}
					}
				}
				bool flag13 = flag8;
				if (flag13)
				{
					num++;
				}
			}
			// Example: Minimum 2 and Maximum 4 succeed with 2, 3 or 4 matching fleets. With both
			// bounds at their defaults any count, including zero, succeeds.
			bool flag14 = num >= this.InputMinimum && num <= this.InputMaximum;
			if (flag14)
			{
				result = QuestExecutionState.Success;
			}
			else
			{
				result = QuestExecutionState.Failure;
			}
		}
		return result;
	}
}
