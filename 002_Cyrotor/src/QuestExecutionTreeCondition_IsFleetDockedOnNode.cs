/*
 * Succeeds when at least one non-automated fleet is docked at any of a set of nodes. Optional
 * filters can restrict the match to one empire and to a single fleet identifier. Initialize binds
 * the required node list and the two optional filters to quest variables. Execute scans each
 * node's docked entities and stops at the first fleet that passes every filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Version 1 adds the Empire element, which SerializeElements handles only when the stored version
/// is at least 1.
/// </summary>
[SerializationVersion(1)]
public class QuestExecutionTreeCondition_IsFleetDockedOnNode : QuestExecutionTreeCondition
{
	public QuestExecutionTreeCondition_IsFleetDockedOnNode()
	{ } // QuestExecutionTreeCondition_IsFleetDockedOnNode()


	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUID")]
	[DefaultValue(null)]
	public QuestInputArgument FleetGUID { get; set; }
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
	[DefaultValue(null)]
	public QuestInputArgument Empire { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Systems")]
	public QuestInputArgument Systems { get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	} // SerializeAttributes()

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.FleetGUID = serializer.SerializeElement<QuestInputArgument>("FleetGUID", this.FleetGUID);
		// The node list is stored under the element name "Node", not under the property's own
		// name.
		this.Systems = serializer.SerializeElement<QuestInputArgument>("Node", this.Systems);
		var version = versionProvider.GetVersionNumber();
		if (version >= 1)
		{
			this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
		}
	} // SerializeElements()

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (base.Initialize(context) == false) return false;

		if (this.FleetGUID != null)
		{
			this.FleetGUID = new QuestInputArgument(this.FleetGUID.VarName, context.RetrieveQuestVariableByName(this.FleetGUID.VarName));
			if (this.FleetGUID.IsValid == false) return false;
		}

		if (this.Empire != null)
		{
			this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
			if (this.Empire.IsValid == false) return false;
		}

		this.Systems = new QuestInputArgument(this.Systems.VarName, context.RetrieveQuestVariableByName(this.Systems.VarName));
		return this.Systems.IsValid;
	} // Initialize()

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		IEnumerable<GameNode> systems = null;
		if (this.Systems.TryGetEnumerableValue<GameNode>(out systems) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Node !", context.QuestDefinition.Name, this.GetType().ToString());
			return QuestExecutionState.Failure;
		}

		// A fleetGUID of 0 means no identifier filter; it stays 0 when FleetGUID is not
		// configured.
		ulong fleetGUID = 0UL;
		if (this.FleetGUID != null && this.FleetGUID.TryGetValue<ulong>(out fleetGUID) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid FleetGUID !", context.QuestDefinition.Name, this.GetType().ToString());
		}

		// A null empire means fleets of any empire qualify.
		Empire empire = null;
		if (this.Empire != null && this.Empire.TryGetValue<Empire>(out empire) == false)
		{
			Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", context.QuestDefinition.Name, this.GetType().ToString());
		}

		foreach (GameNode system in systems)
		{
			for (int i = 0; i < system.DockedEntities.Count; i++)
			{
				Fleet fleet = system.DockedEntities[i];
				// Fleets tagged with the automated-fleet descriptor never satisfy the condition.
				if (fleet.SimulationObject.Tags.Contains(Fleet.AutomatedFleetDescriptorName)) continue;
				if (empire != null && fleet.Empire != empire) continue;
				if (fleetGUID != 0UL && fleet.GUID != (GameEntityGUID)fleetGUID) continue;
				// A fleet that reaches this line has passed all filters, so the first such fleet
				// ends the search.
				return QuestExecutionState.Success;
			}
		}
		return QuestExecutionState.Failure;
	} // Execute()
}
