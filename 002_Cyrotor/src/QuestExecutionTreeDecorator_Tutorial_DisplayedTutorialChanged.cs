/*
 * Quest decorator that succeeds when the displayed tutorial changes, optionally only when it
 * changes to a named tutorial. Initialize must bind TutorialName to the quest variable named by
 * its VarName before Execute reads it, and fails if no such variable exists. Execute compares the
 * name of the event's quest with the bound string.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_Tutorial_DisplayedTutorialChanged : QuestExecutionTreeDecorator_EmpireEvent<EventTutorial_DisplayedTutorialChanged>
{
	public QuestExecutionTreeDecorator_Tutorial_DisplayedTutorialChanged()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		TutorialName = serializer.SerializeElement<QuestInputArgument>("TutorialName", TutorialName);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TutorialName")]
	[DefaultValue(null)]
	public QuestInputArgument TutorialName { get; set; }

	#region Quest Methods

	/// <summary>
	/// Base first, then the deserialized argument, which carries only VarName, is replaced by one
	/// holding the looked-up variable. A null TutorialName is left alone and disables the filter.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}

		if (TutorialName != null)
		{
			TutorialName = new QuestInputArgument(TutorialName.VarName, context.RetrieveQuestVariableByName(TutorialName.VarName));
			if (!TutorialName.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorial_DisplayedTutorialChanged e)
	{
		// The event's quest name is asserted to be non-empty before any comparison.
		StaticString name = e.Quest.Name;
		global::Game.Assert(!StaticString.IsNullOrEmpty(name));

		if (TutorialName != null)
		{
			string tutorialName = null;
			// If the variable does not hold a string, the error is logged and tutorialName stays
			// null for the comparison below.
			if (!TutorialName.TryGetValue<string>(out tutorialName))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid TutorialName!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});
			}
			// Any difference from the input keeps the node running until a matching tutorial is
			// displayed.
			if (name != tutorialName)
				return QuestExecutionState.Running;
		}

		return QuestExecutionState.Success;
	}

	#endregion
}
