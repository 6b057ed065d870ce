/*
 * Counts how many of an empire's fleets contain at least one ship matching optional hull, module
 * and role filters. It succeeds when that count lies within an inclusive minimum-to-maximum range.
 * Initialize resolves the required Empire input and the optional name inputs from quest variables.
 * Execute turns each present name input into a StaticString filter, then walks the fleets of the
 * empire's DepartmentOfDefense and their ships, heroes included. An empty filter matches every
 * ship.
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

public class QuestExecutionTreeCondition_HasFleets : QuestExecutionTreeCondition
{
	/// <summary>
	/// Sets the bounds to the full int range so that a bound left unset never limits the count;
	/// these match the DefaultValue attributes below.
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
	[DefaultValue(int.MinValue)]
	public int InputMinimum { get; set; }

	[XmlAttribute(AttributeName = "Maximum")]
	[DefaultValue(int.MaxValue)]
	public int InputMaximum { get; set; }

	/// <summary>
	/// Required input: Initialize reads its VarName without a null check and returns its validity.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	public QuestInputArgument Empire { get; set; }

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

	public override bool Initialize(IQuestInitializationContext context)
	{
		bool isBaseInvalid = !base.Initialize(context);
		bool result;
		if (isBaseInvalid)
		{
			result = false;
		}
		else
		{
			// The optional inputs are resolved before Empire, and the first present one that does
			// not resolve fails initialization.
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
			// Empire is resolved last, and once the optional inputs have passed it alone decides
			// the result.
			this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
			result = this.Empire.IsValid;
		}
		return result;
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		StaticString hullNameFilter = StaticString.Empty;
		StaticString moduleNameFilter = StaticString.Empty;
		StaticString roleNameFilter = StaticString.Empty;
		Empire empire = null;
		// Without a readable Empire the node logs and fails, and no fleet is inspected.
		bool hasNoEmpire = !this.Empire.TryGetValue<Empire>(out empire);
		QuestExecutionState result;
		if (hasNoEmpire)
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
			if (this.HullName != null)
			{
				string hullNameValue;
				// A name input that is not a string is logged and its filter stays empty, so that
				// criterion is dropped instead of failing the node.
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
					hullNameFilter = hullNameValue;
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
					moduleNameFilter = moduleNameValue;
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
					roleNameFilter = roleNameValue;
				}
			}
			int matchingFleetCount = 0;
			DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			// Each fleet adds at most one to the count, however many of its ships match.
			foreach (Fleet fleet in departmentOfDefense.EnumerableFleets)
			{
				bool hasMatchingShip = false;
				foreach (Ship ship in fleet.ShipsIncludingHero)
				{
					// Ships without a design are skipped, because hull and role are read from the
					// design.
					bool hasNoDesign = ship.ShipDesign == null;
					if (!hasNoDesign)
					{
						// Filters apply in the order hull, module, role, and each is bypassed when
						// empty. Hull and role compare names with Equals, while the module filter
						// looks the name up on the ship itself.
						bool isOtherHull = !StaticString.IsNullOrEmpty(hullNameFilter) && !ship.ShipDesign.Hull.Name.Equals(hullNameFilter);
						if (!isOtherHull)
						{
							bool lacksModule = !StaticString.IsNullOrEmpty(moduleNameFilter) && ship.GetModuleByName(moduleNameFilter) == null;
							if (!lacksModule)
							{
								bool isOtherRole = !StaticString.IsNullOrEmpty(roleNameFilter) && !ship.ShipDesign.Role.Name.Equals(roleNameFilter);
								if (!isOtherRole)
								{
									hasMatchingShip = true;
									// Stops scanning this fleet at its first matching ship.
									break;
								}
							}
						}
					}
				}
				if (hasMatchingShip)
				{
					matchingFleetCount++;
				}
			}
			// Both bounds are inclusive: with Minimum 2 and Maximum 3, counts of 2 and 3 succeed
			// while 1 or 4 fail. With the default bounds any count, including 0, succeeds.
			if (matchingFleetCount >= this.InputMinimum && matchingFleetCount <= this.InputMaximum)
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
