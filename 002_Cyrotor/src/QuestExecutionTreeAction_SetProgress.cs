/*
 * A quest tree action that feeds a value into the current objective's progression range, passing
 * IsIncrement through to the range. When the triggering event implements IEmpireEvent, the value
 * goes to that empire's slot. Otherwise the range's current progress is set. The objective is
 * marked dirty only when the range reports a change.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_SetProgress : QuestExecutionTreeAction
{
	[XmlAttribute(AttributeName = "IsIncrement")]
	[DefaultValue(false)]
	public bool		IsIncrement			{ get; set; }

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Value")]
	public QuestInputArgument	Value		{ get; set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		IsIncrement = serializer.SerializeAttribute("IsIncrement", IsIncrement);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		
		Value = serializer.SerializeElement("Value", Value);
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
			return false;

		// Value is required, so an unbound variable makes Initialize fail.
		Value = new QuestInputArgument(Value.VarName, context.RetrieveQuestVariableByName(Value.VarName));

		if (!Value.IsValid)
			return false;

		return true;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		if (Value != null)
		{
			float progression = 0f;
			
			// A failed read is only logged. The progression stays 0f and is still passed on to the
			// range below.
			if (!Value.TryGetValue(out progression))
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid descriptor name !", context.QuestDefinition.Name, GetType().ToString());

			QuestProgressionRange range = context.CurrentObjective.Progression;
			IEmpireEvent onEmpireEvent = e as IEmpireEvent;
			if (range.IsValid)
			{
				// An empire event routes the value by index. For example, an event for empire 3
				// calls SetProgressForEmpire with index 3.
				if (onEmpireEvent != null)
				{
					if (range.SetProgressForEmpire(progression, onEmpireEvent.Empire.Index, IsIncrement))
						context.CurrentObjective.ProgressionDirty = true;
				}
				else
				{
					if (range.SetCurrentProgress(progression, IsIncrement))
						context.CurrentObjective.ProgressionDirty = true;
				}
			}
			else
			{
				// An objective without a valid range only gets a warning, and the action still
				// returns Success.
				Quest.LogWarning("[Quests] in quest {0} objective {1}, a {2} is trying to increment progression, but the objective has no progression defined!", context.QuestDefinition.Name, context.CurrentObjective.Name, GetType().ToString());
			}
		}

		return QuestExecutionState.Success;
	}
}
