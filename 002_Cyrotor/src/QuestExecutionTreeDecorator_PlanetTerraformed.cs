/*
 * Quest tree node that waits for a planet-terraformed event and succeeds only when the terraformed
 * planet passes every configured filter. The optional inputs (a planet type tag, a gameplay type
 * tag and a planet GUID) are bound to quest variables by name in Initialize, which must run before
 * Execute reads them. A filter left null is skipped. Execute returns Running to keep waiting when
 * any filter rejects the event, and Success otherwise. When Output_Planet is set, the event's
 * planet is written to it before any filter runs, so the write also happens for planets that are
 * then rejected.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

public class QuestExecutionTreeDecorator_PlanetTerraformed : QuestExecutionTreeDecorator<EventPlanetTerraformed>
{
	public QuestExecutionTreeDecorator_PlanetTerraformed()
		: base()
	{
	}

	/// <summary>
	/// Writes or reads the four arguments after the base state. The element keys here are what
	/// SerializeElement matches on, so saving and loading must use the same keys.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.PlanetType = serializer.SerializeElement("PlanetType", this.PlanetType);
		this.PlanetGameplayType = serializer.SerializeElement("PlanetGameplayType", this.PlanetGameplayType);
		this.PlanetGUID = serializer.SerializeElement("PlanetGUID", this.PlanetGUID);
		this.OutputPlanet = serializer.SerializeElement("OutputPlanet", this.OutputPlanet);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetType")]
	[DefaultValue(null)]
	public QuestInputArgument PlanetType
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetGameplayType")]
	public QuestInputArgument PlanetGameplayType
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetGUID")]
	public QuestInputArgument PlanetGUID
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Planet")]
	public QuestOutputArgument OutputPlanet
	{
		get;
		set;
	}

	/// <summary>
	/// Each deserialized argument holds only a variable name and is replaced with one bound to the
	/// quest variable of that name. The first argument that fails to bind makes initialization
	/// fail, and the arguments after it are left unbound.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.PlanetType != null)
		{
			this.PlanetType = new QuestInputArgument(this.PlanetType.VarName, context.RetrieveQuestVariableByName(this.PlanetType.VarName));
			if (!this.PlanetType.IsValid)
			{
				return false;
			}
		}
		if (this.PlanetGameplayType != null)
		{
			this.PlanetGameplayType = new QuestInputArgument(this.PlanetGameplayType.VarName, context.RetrieveQuestVariableByName(this.PlanetGameplayType.VarName));
			if (!this.PlanetGameplayType.IsValid)
			{
				return false;
			}
		}
		if (this.PlanetGUID != null)
		{
			this.PlanetGUID = new QuestInputArgument(this.PlanetGUID.VarName, context.RetrieveQuestVariableByName(this.PlanetGUID.VarName));
			if (!this.PlanetGUID.IsValid)
			{
				return false;
			}
		}
		if (this.OutputPlanet != null)
		{
			this.OutputPlanet = new QuestOutputArgument(this.OutputPlanet.VarName, context.RetrieveQuestVariableByName(this.OutputPlanet.VarName));
			if (!this.OutputPlanet.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventPlanetTerraformed e)
	{
		Planet Planet = e.Planet;
		if (OutputPlanet != null)
		{
			OutputPlanet.OutputVariable.Object = Planet;
		}
		if (this.PlanetType != null)
		{
			string PlanetTypeString;
			if (!this.PlanetType.TryGetValue(out PlanetTypeString))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_PlanetType !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Planet type is matched as a tag on the planet's simulation object, not as a field. A
			// planet without the tag leaves the node Running until the next terraform event.
			if (!Planet.SimulationObject.Tags.Contains(PlanetTypeString))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.PlanetGameplayType != null)
		{
			string PlanetGameplayTypeString;
			if (!this.PlanetGameplayType.TryGetValue(out PlanetGameplayTypeString))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_PlanetGameplayType !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			if (!Planet.SimulationObject.Tags.Contains(PlanetGameplayTypeString))
			{
				return QuestExecutionState.Running;
			}
		}
		if (this.PlanetGUID != null)
		{
			UInt64 PlanetGUIDValue;
			if (!this.PlanetGUID.TryGetValue(out PlanetGUIDValue))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_PlanetGUID !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// The GUID filter needs an exact match. For example, an input of 42 against a planet
			// whose GUID is 43 returns Running.
			if (Planet.GUID != PlanetGUIDValue)
			{
				return QuestExecutionState.Running;
			}
		}
		return QuestExecutionState.Success;
	}
}
