/*
 * Quest tree node that waits for a probe-launched event from a major empire, optionally only for
 * the fleet held in Input_Fleet, and then succeeds. An event is ignored with Running if its empire
 * is not a MajorEmpire, or if its fleet is missing or differs from the argument, so the node keeps
 * waiting. On success the launching fleet and its GUID are written to Output_Fleet and
 * Output_FleetGUID when those are set. Initialize must bind the arguments to quest variables
 * before Execute reads them.
 */
using System;
using System.ComponentModel;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Cyrotor;
using Cyrotor.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

public class QuestExecutionTreeDecorator_ProbeLaunched : QuestExecutionTreeDecorator_EmpireEvent<EventProbeLaunched>
{
	public QuestExecutionTreeDecorator_ProbeLaunched()
		: base()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Fleet = serializer.SerializeElement("Fleet", this.Fleet);
		this.OutputFleet = serializer.SerializeElement("OutputFleet", this.OutputFleet);
		this.OutputFleetGUID = serializer.SerializeElement("OutputFleetGUID", this.OutputFleetGUID);
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleet")]
	public QuestInputArgument Fleet
	{
		get;
		set;
	}

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Fleet")]
	[DefaultValue(null)]
	public QuestOutputArgument OutputFleet
	{
		get;
		set;
	}

	[DefaultValue(null)]
	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_FleetGUID")]
	public QuestOutputArgument OutputFleetGUID
	{
		get;
		set;
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		if (this.Fleet != null)
		{
			this.Fleet = new QuestInputArgument(this.Fleet.VarName, context.RetrieveQuestVariableByName(this.Fleet.VarName));
			if (!this.Fleet.IsValid)
			{
				return false;
			}
		}
		if (this.OutputFleet != null)
		{
			this.OutputFleet = new QuestOutputArgument(this.OutputFleet.VarName, context.RetrieveQuestVariableByName(this.OutputFleet.VarName));
			if (!this.OutputFleet.IsValid)
			{
				return false;
			}
		}
		if (this.OutputFleetGUID != null)
		{
			this.OutputFleetGUID = new QuestOutputArgument(this.OutputFleetGUID.VarName, context.RetrieveQuestVariableByName(this.OutputFleetGUID.VarName));
			if (!this.OutputFleetGUID.IsValid)
			{
				return false;
			}
		}
		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventProbeLaunched e)
	{
		// The as-cast yields null for any other empire type, which is how events from non-major
		// empires are ignored.
		MajorEmpire MajorEmpire = e.Empire as MajorEmpire;
		if (MajorEmpire == null)
		{
			return QuestExecutionState.Running;
		}
		Fleet fleet = e.Fleet;
		GameNode gameNode = e.GameNode;
		Game.AssertNotNull(gameNode);
		if (this.Fleet != null)
		{
			Fleet fleetArgument = null;
			if (!this.Fleet.TryGetValue(out fleetArgument))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleet !", new object[2]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			// Fleets are matched by reference, not by GUID. When a fleet filter is set, a null
			// event fleet never matches.
			if (fleet == null || fleetArgument != fleet)
			{
				return QuestExecutionState.Running;
			}
		}
		// IsValid is checked again here, although Initialize already returns false for an invalid
		// output.
		if (this.OutputFleet != null && this.OutputFleet.IsValid)
		{
			this.OutputFleet.OutputVariable.Object = fleet;
		}
		if (this.OutputFleetGUID != null && this.OutputFleetGUID.IsValid)
		{
			this.OutputFleetGUID.OutputVariable.Object = fleet.GUID;
		}
		return QuestExecutionState.Success;
	}
}
