/*
 * Quest decorator that succeeds when a simple tutorial action is executed, optionally only a named
 * action. Initialize binds ActionName to the quest variable named by its VarName and fails if that
 * variable is missing. Execute reads the bound value as a string and compares it with the action
 * name the event carries.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_Tutorial_SimpleActionExecuted : QuestExecutionTreeDecorator_EmpireEvent<EventTutorial_SimpleActionExecuted>
{
	public QuestExecutionTreeDecorator_Tutorial_SimpleActionExecuted()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		ActionName = serializer.SerializeElement<QuestInputArgument>("ActionName", ActionName);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ActionName")]
	[DefaultValue(null)]
	public QuestInputArgument ActionName { get; set; }

	#region Quest Methods

	/// <summary>
	/// Base first, then the deserialized argument, which carries only VarName, is swapped for one
	/// bound to the variable. A null ActionName disables the filter.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}

		if (ActionName != null)
		{
			ActionName = new QuestInputArgument(ActionName.VarName, context.RetrieveQuestVariableByName(ActionName.VarName));
			if (!ActionName.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorial_SimpleActionExecuted e)
	{
		StaticString actionName = e.ActionName;
		// The event's action name is asserted to be non-empty.
		global::Game.Assert(!StaticString.IsNullOrEmpty(actionName));

		if (ActionName != null)
		{
			string actionNameInput = null;
			// A failed read is logged without returning, so actionNameInput stays null when it is
			// compared below.
			if (!ActionName.TryGetValue<string>(out actionNameInput))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TechnologyName!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});
			}
			// A mismatch keeps the node running until the named action is executed.
			if (actionName != actionNameInput)
				return QuestExecutionState.Running;
		}

		return QuestExecutionState.Success;
	}

	#endregion
}
