/*
 * Quest action that starts a turn-based timer. It writes the current turn and a duration into an
 * output variable as a "turn:duration" string, and pushes a localization update so participants
 * see the duration. OnChoiceStart binds only the duration and pushes the same update, so the value
 * can be shown before Initialize binds both arguments and ApplyAction runs.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;

public class QuestExecutionTreeAction_StartTimer : QuestExecutionTreeAction
{
	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Duration")]
	public QuestInputArgument Duration { get; set; }

	[XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Timer")]
	public QuestOutputArgument Timer { get; set; }

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Duration = serializer.SerializeElement<QuestInputArgument>("Duration", this.Duration);
		this.Timer = serializer.SerializeElement<QuestOutputArgument>("Timer", this.Timer);
	}

	/// <summary>
	/// This method does not call the base method and does not bind Timer. Only Timer.VarName is
	/// used here, to name the localization variable.
	/// </summary>
	public override void OnChoiceStart(IQuestInitializationContext context)
	{
		this.Duration = new QuestInputArgument(this.Duration.VarName, context.RetrieveQuestVariableByName(this.Duration.VarName));
		int duration;
		if (this.Duration.IsValid && this.Duration.TryGetValue<int>(out duration))
		{
			this.UpdateTimerLocalization(context, duration);
		}
	}

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		// Both arguments are required and have no null check.
		this.Duration = new QuestInputArgument(this.Duration.VarName, context.RetrieveQuestVariableByName(this.Duration.VarName));
		this.Timer = new QuestOutputArgument(this.Timer.VarName, context.RetrieveQuestVariableByName(this.Timer.VarName));
		return this.Duration.IsValid && this.Timer.IsValid;
	}

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		// The duration may be stored as an int or a float. A float is truncated, so 2.7 becomes 2.
		int duration;
		if (!this.Duration.TryGetValue<int>(out duration))
		{
			float floatDuration;
			if (!this.Duration.TryGetValue<float>(out floatDuration))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Duration !", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType().ToString()
				});
			}
			duration = (int)floatDuration;
		}
		this.UpdateTimerLocalization(context, duration);
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		Diagnostics.AssertNotNull(endTurnService);
		// For example, on turn 12 with a duration of 5, the output variable holds "12:5".
		this.Timer.OutputVariable.Object = string.Format("{0}:{1}", endTurnService.Turn, duration);
		return QuestExecutionState.Success;
	}

	/// <summary>
	/// The update targets the current team's member indexes when there is a current team, and
	/// otherwise every participant's index. It sets the localization variable named by
	/// Timer.VarName to the duration as text.
	/// </summary>
	public void UpdateTimerLocalization(IQuestContext context, int duration)
	{
		int[] array;
		if (context.CurrentTeam != null)
		{
			array = context.CurrentTeam.MemberIndexes;
		}
		else
		{
			array = new int[context.Participants.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = context.Participants[i].Index;
			}
		}
		context.PushInstruction(new QuestInstruction_UpdateLocalizationVariable(array, this.Timer.VarName, duration.ToString()));
	}
}
