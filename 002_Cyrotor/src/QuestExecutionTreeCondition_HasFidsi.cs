/*
 * Checks whether a location produces at least a required amount of each of five resources, so a
 * quest tree can branch on the result. Initialize resolves the Location argument from quest
 * variables by name, along with any of the optional Food, Industry, Dust, Science and Influence
 * arguments. Execute then reads Location as an empire, a colonized star system, a colonized planet
 * or a planet, in that order. It passes each resource argument, with the simulation property that
 * matches that kind, to CheckResourceAmount. The first resource below its requirement ends the
 * check with Failure, and a resource left null adds no requirement.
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

public class QuestExecutionTreeCondition_HasFidsi : QuestExecutionTreeCondition
{
	/// <summary>
	/// Adds no attributes of its own, because every input of this condition is written as an
	/// element below.
	/// </summary>
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Each input is handed to the serializer under the given element name and replaced by the
		// value the serializer returns.
		this.Location = serializer.SerializeElement<QuestInputArgument>("Location", this.Location);
		this.Food = serializer.SerializeElement<QuestInputArgument>("Food", this.Food);
		this.Industry = serializer.SerializeElement<QuestInputArgument>("Industry", this.Industry);
		this.Dust = serializer.SerializeElement<QuestInputArgument>("Dust", this.Dust);
		this.Science = serializer.SerializeElement<QuestInputArgument>("Science", this.Science);
		this.Influence = serializer.SerializeElement<QuestInputArgument>("Influence", this.Influence);
	}

	/// <summary>
	/// Required input: Initialize reads its VarName without a null check, and its validity is what
	/// Initialize finally returns.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
	public QuestInputArgument Location { get; set; }

	/// <summary>
	/// Optional resource inputs: a null value means the resource is not checked, both in Initialize
	/// and in CheckResourceAmount.
	/// </summary>
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Food")]
	[DefaultValue(null)]
	public QuestInputArgument Food { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Industry")]
	[DefaultValue(null)]
	public QuestInputArgument Industry { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Dust")]
	[DefaultValue(null)]
	public QuestInputArgument Dust { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Science")]
	[DefaultValue(null)]
	public QuestInputArgument Science { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Influence")]
	[DefaultValue(null)]
	public QuestInputArgument Influence { get; set; }

	/// <summary>
	/// Replaces each input with a new QuestInputArgument built from the quest variable its VarName
	/// names, so Execute works on resolved values instead of serialized names.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		// A failed base initialization ends here, before any input is resolved.
		if (!base.Initialize(context))
		{
			return false;
		}
		// Location is resolved first, but its validity is only tested in the final return, after
		// all optional inputs have passed.
		this.Location = new QuestInputArgument(this.Location.VarName, context.RetrieveQuestVariableByName(this.Location.VarName));
		// An optional input that is present but does not resolve to a valid argument fails
		// initialization at once, and the inputs after it are left unresolved.
		if (this.Food != null)
		{
			this.Food = new QuestInputArgument(this.Food.VarName, context.RetrieveQuestVariableByName(this.Food.VarName));
			if (!this.Food.IsValid)
			{
				return false;
			}
		}
		if (this.Industry != null)
		{
			this.Industry = new QuestInputArgument(this.Industry.VarName, context.RetrieveQuestVariableByName(this.Industry.VarName));
			if (!this.Industry.IsValid)
			{
				return false;
			}
		}
		if (this.Dust != null)
		{
			this.Dust = new QuestInputArgument(this.Dust.VarName, context.RetrieveQuestVariableByName(this.Dust.VarName));
			if (!this.Dust.IsValid)
			{
				return false;
			}
		}
		if (this.Science != null)
		{
			this.Science = new QuestInputArgument(this.Science.VarName, context.RetrieveQuestVariableByName(this.Science.VarName));
			if (!this.Science.IsValid)
			{
				return false;
			}
		}
		if (this.Influence != null)
		{
			this.Influence = new QuestInputArgument(this.Influence.VarName, context.RetrieveQuestVariableByName(this.Influence.VarName));
			if (!this.Influence.IsValid)
			{
				return false;
			}
		}
		return this.Location.IsValid;
	}

	/// <summary>
	/// Tries each location kind in a fixed order and runs the five checks against the property
	/// names of the first kind that matches. Each kind has its own property set: for example, a
	/// Planet is checked against the raw planet values, while a ColonizedPlanet uses the non-raw
	/// ones.
	/// </summary>
	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		Empire empire;
		if (this.Location.TryGetValue<Empire>(out empire))
		{
			// Checks run Food, Industry, Dust, Science, then Influence; the first unmet one
			// returns Failure and the later ones are not evaluated.
			if (!this.CheckResourceAmount(context, this.Food, empire, SimulationProperties.Empire.NetEmpireGrowth))
			{
				return QuestExecutionState.Failure;
			}
			if (!this.CheckResourceAmount(context, this.Industry, empire, SimulationProperties.Empire.NetEmpireProduction))
			{
				return QuestExecutionState.Failure;
			}
			if (!this.CheckResourceAmount(context, this.Dust, empire, SimulationProperties.Empire.NetEmpireMoney))
			{
				return QuestExecutionState.Failure;
			}
			if (!this.CheckResourceAmount(context, this.Science, empire, SimulationProperties.Empire.NetEmpireResearch))
			{
				return QuestExecutionState.Failure;
			}
			if (!this.CheckResourceAmount(context, this.Influence, empire, SimulationProperties.Empire.NetEmpireEmpirePoint))
			{
				return QuestExecutionState.Failure;
			}
		}
		else
		{
			ColonizedStarSystem colonizedStarSystem;
			if (this.Location.TryGetValue<ColonizedStarSystem>(out colonizedStarSystem))
			{
				if (!this.CheckResourceAmount(context, this.Food, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemGrowth))
				{
					return QuestExecutionState.Failure;
				}
				if (!this.CheckResourceAmount(context, this.Industry, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemProduction))
				{
					return QuestExecutionState.Failure;
				}
				if (!this.CheckResourceAmount(context, this.Dust, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemMoney))
				{
					return QuestExecutionState.Failure;
				}
				if (!this.CheckResourceAmount(context, this.Science, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemResearch))
				{
					return QuestExecutionState.Failure;
				}
				if (!this.CheckResourceAmount(context, this.Influence, colonizedStarSystem, SimulationProperties.StarSystem.NetSystemEmpirePoint))
				{
					return QuestExecutionState.Failure;
				}
			}
			else
			{
				ColonizedPlanet colonizedPlanet;
				if (this.Location.TryGetValue<ColonizedPlanet>(out colonizedPlanet))
				{
					if (!this.CheckResourceAmount(context, this.Food, colonizedPlanet, SimulationProperties.Planet.PlanetFood))
					{
						return QuestExecutionState.Failure;
					}
					if (!this.CheckResourceAmount(context, this.Industry, colonizedPlanet, SimulationProperties.Planet.PlanetIndustry))
					{
						return QuestExecutionState.Failure;
					}
					if (!this.CheckResourceAmount(context, this.Dust, colonizedPlanet, SimulationProperties.Planet.PlanetDust))
					{
						return QuestExecutionState.Failure;
					}
					if (!this.CheckResourceAmount(context, this.Science, colonizedPlanet, SimulationProperties.Planet.PlanetScience))
					{
						return QuestExecutionState.Failure;
					}
					if (!this.CheckResourceAmount(context, this.Influence, colonizedPlanet, SimulationProperties.Planet.PlanetPrestige))
					{
						return QuestExecutionState.Failure;
					}
				}
				else
				{
					Planet planet;
					if (this.Location.TryGetValue<Planet>(out planet))
					{
						if (!this.CheckResourceAmount(context, this.Food, planet, SimulationProperties.Planet.PlanetRawFood))
						{
							return QuestExecutionState.Failure;
						}
						if (!this.CheckResourceAmount(context, this.Industry, planet, SimulationProperties.Planet.PlanetRawIndustry))
						{
							return QuestExecutionState.Failure;
						}
						if (!this.CheckResourceAmount(context, this.Dust, planet, SimulationProperties.Planet.PlanetRawDust))
						{
							return QuestExecutionState.Failure;
						}
						if (!this.CheckResourceAmount(context, this.Science, planet, SimulationProperties.Planet.PlanetRawScience))
						{
							return QuestExecutionState.Failure;
						}
						if (!this.CheckResourceAmount(context, this.Influence, planet, SimulationProperties.Planet.PlanetRawPrestige))
						{
							return QuestExecutionState.Failure;
						}
					}
					else
					{
						// A location of none of the four kinds is only logged, and control then
						// reaches the final return.
						Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. Location can be an empire, a colonized system, a colonized planet, or a planet.", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType().ToString()
						});
					}
				}
			}
		}
		// Reached when every present requirement is met, or after the invalid-location log above.
		return QuestExecutionState.Success;
	}

	/// <summary>
	/// Returns false only when amountVariable is present, holds an int, and that int exceeds the
	/// object's current value of resourcePropertyName; a null argument or a non-int value passes.
	/// </summary>
	private bool CheckResourceAmount(IQuestExecutionContext context, QuestInputArgument amountVariable, SimulationObject simObject, StaticString resourcePropertyName)
	{
		if (amountVariable != null)
		{
			int amount;
			// A value that cannot be read as an int is logged together with the property name and
			// counts as met.
			if (!amountVariable.TryGetValue<int>(out amount))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid {2} amount !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString(),
					resourcePropertyName
				});
			}
			else
			{
				// Only strictly greater fails, so an equal value passes: amount 5 against a value
				// of 5 returns true, while amount 10 against 9.5 returns false.
				if (amount > simObject.GetPropertyValue(resourcePropertyName))
				{
					return false;
				}
			}
		}
		return true;
	}
}
