/*
 * Repeats a sequence controller's children until they have succeeded a set number of times,
 * counting completed passes in LoopNumber.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using UnityEngine;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestExecutionTreeController_Loop : QuestExecutionTreeController_Sequence
{
	public QuestExecutionTreeController_Loop()
	{
		LoopCount = 1;
	}

	#region IXmlSerializable

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		// LoopNumber is runtime progress. XmlSerializer skips it, but SerializeAttributes stores
		// it alongside LoopCount.
		LoopNumber = serializer.SerializeAttribute<int>("LoopNumber", this.LoopNumber);
		LoopCount = serializer.SerializeAttribute<int>("LoopCount", this.LoopCount);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		InputCount = serializer.SerializeElement<QuestInputArgument>("InputCount", this.InputCount);
	}

	#endregion

	#region Serialized fields

	/// <summary>
	/// XmlSerializer reads this from "Count", while SerializeAttributes uses "LoopCount".
	/// </summary>
	[XmlAttribute("Count")]
	[DefaultValue(1)]
	public int LoopCount
	{
		get;
		set;
	}

	[XmlElement(ElementName = "Input_Count", Type = typeof(QuestInputArgument))]
	[DefaultValue(null)]
	public QuestInputArgument InputCount
	{
		get;
		set;
	}

	#endregion

	[XmlIgnore]
	public int LoopNumber { get; protected set; }

	#region IQuestContextInitializer members

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}

		if (InputCount != null)
		{
			// Replaces the parsed argument with one bound to the quest variable of the same name;
			// an unresolved variable fails initialization.
			this.InputCount = new QuestInputArgument(this.InputCount.VarName, context.RetrieveQuestVariableByName(this.InputCount.VarName));
			if (!this.InputCount.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	#endregion

	#region IExecutableNode implementation

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		QuestExecutionState state = base.Execute(context, e);

		if (state == QuestExecutionState.Success)
		{
			this.LoopNumber++;
			int number = this.LoopCount;

			if (InputCount != null)
			{
				int countFromInput;
				// If the variable does not hold an int, the error is logged and LoopCount is used
				// instead.
				if (!InputCount.TryGetValue<int>(out countFromInput))
				{
					Quest.LogError(
						"[Quests] in quest {0} objective {1}, a {2} node has an Input_Count which is not an int, but a {3}.",
						context.QuestDefinition.Name,
						context.CurrentObjective.Name,
						this.GetType(),
						InputCount.GetValue().GetType());
				}
				else
				{
					number = countFromInput;
				}
			}

			// A negative count means no practical limit. With -1, the loop continues until
			// LoopNumber reaches int.MaxValue.
			if (number < 0)
			{
				number = int.MaxValue;
			}

			if (this.LoopNumber >= number)
			{
				state = QuestExecutionState.Success;
			}
			else
			{
				// base.Reset restarts the sequence but, unlike this class's Reset, keeps
				// LoopNumber. The next pass runs at once with no event, recursing while each pass
				// succeeds immediately. With count 3 and instantly successful children, passes 1,
				// 2 and 3 run, then Success.
				base.Reset();
				state = this.Execute(context, null);
			}
		}

		return state;
	}

	public override void Reset()
	{
		base.Reset();
		this.LoopNumber = 0;
	}

	#endregion
}
