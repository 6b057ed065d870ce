/*
 * Quest decorator that succeeds when a major empire's fleet selection contains a given fleet, a
 * fleet with a given GUID, or both. Initialize binds the two optional arguments to quest variables
 * and fails if either is missing. Execute ignores events from non-major empires. It then requires
 * each configured argument to find a match in the event's fleet array, so both must match when
 * both are set.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class QuestExecutionTreeDecorator_Tutorial_FleetsSelected : QuestExecutionTreeDecorator_EmpireEvent<EventTutorial_FleetsSelected>
{
	public QuestExecutionTreeDecorator_Tutorial_FleetsSelected()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Fleet = serializer.SerializeElement<QuestInputArgument>("Fleet", this.Fleet);
		// FleetGUID is stored under the element name SystemType, so saved data uses that name for
		// it.
		FleetGUID = serializer.SerializeElement<QuestInputArgument>("SystemType", FleetGUID);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Fleet")]
	[DefaultValue(null)]
	public QuestInputArgument Fleet { get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_FleetGUID")]
	[DefaultValue(null)]
	public QuestInputArgument FleetGUID { get; set; }

	#region Quest Methods

	/// <summary>
	/// Base first, then each non-null argument is rebound by VarName. The first missing variable
	/// returns false.
	/// </summary>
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

		if (FleetGUID != null)
		{
			FleetGUID = new QuestInputArgument(FleetGUID.VarName, context.RetrieveQuestVariableByName(FleetGUID.VarName));
			if (!FleetGUID.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorial_FleetsSelected e)
	{
		MajorEmpire majorEmpire = e.Empire as MajorEmpire;
		if (majorEmpire == null)
		{
			return QuestExecutionState.Running;
		}

		// The fleets selected in this event; both filters search this whole array.
		Fleet[] fleets = e.Fleets;

		if (this.Fleet != null)
		{
			Fleet targetFleet = null;
			// On a failed read the error is logged and the search below still runs, with
			// targetFleet left as null.
			if (!this.Fleet.TryGetValue<Fleet>(out targetFleet))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleet !", new object[]
						{
							context.QuestDefinition.Name,
							GetType().ToString()
						});
			}

			// Reference match: the selection must contain the same Fleet object as the input.
			if (!Array.Exists(fleets, fleet => fleet == targetFleet))
			{
				return QuestExecutionState.Running;
			}
		}

		if (FleetGUID != null)
		{
			ulong fleetGUID;
			if (!FleetGUID.TryGetValue<ulong>(out fleetGUID))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid fleet GUID !", new object[]
						{
							context.QuestDefinition.Name,
							GetType().ToString()
						});
			}

			// Matches when any selected fleet's GUID equals the input. For example, an input of 42
			// succeeds if one of the selected fleets has GUID 42.
			if (!Array.Exists(fleets, fleet => fleet.GUID == fleetGUID))
			{
				return QuestExecutionState.Running;
			}
		}

		return QuestExecutionState.Success;
	}

	#endregion
}
