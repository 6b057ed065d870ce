/*
 * Quest decorator that succeeds when an election tutorial step is validated, optionally only for
 * one step number. Initialize binds StepNumber to its quest variable and fails if the variable is
 * missing. Execute reads the bound value as an int and compares it with the step carried by the
 * event.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class QuestExecutionTreeDecorator_Tutorial_ElectionStepValidated : QuestExecutionTreeDecorator_EmpireEvent<EventTutorial_ElectionStepValidated>
{
	public QuestExecutionTreeDecorator_Tutorial_ElectionStepValidated()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		StepNumber = serializer.SerializeElement<QuestInputArgument>("StepNumber", StepNumber);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_StepNumber")]
	[DefaultValue(null)]
	public QuestInputArgument StepNumber { get; set; }

	#region Quest Methods

	/// <summary>
	/// Base first, then the deserialized argument, which carries only VarName, is replaced by one
	/// bound to the context's variable. A null StepNumber means every step matches.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}

		if (StepNumber != null)
		{
			StepNumber = new QuestInputArgument(StepNumber.VarName, context.RetrieveQuestVariableByName(StepNumber.VarName));
			if (!StepNumber.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorial_ElectionStepValidated e)
	{
		int stepNumber = e.StepNumber;

		if (StepNumber != null)
		{
			int stepNumberInput;
			// A variable that cannot be read as an int is logged and treated as a mismatch, so the
			// node waits rather than succeeding.
			if (!StepNumber.TryGetValue<int>(out stepNumberInput))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_StepNumber!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});

				return QuestExecutionState.Running;
			}
			// Exact equality: an input of 3 matches only an event whose StepNumber is 3.
			if (stepNumber != stepNumberInput)
			{
				return QuestExecutionState.Running;
			}
		}

		return QuestExecutionState.Success;
	}

	#endregion
}
