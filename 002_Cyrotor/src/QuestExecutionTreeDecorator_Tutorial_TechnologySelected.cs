/*
 * Quest decorator that succeeds when a technology is selected in the tutorial, optionally only a
 * named technology. Initialize must bind TechnologyName to its quest variable before Execute runs,
 * and returns false if the variable cannot be found. Execute reads the bound value as a string and
 * compares it with the event's technology name.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class QuestExecutionTreeDecorator_Tutorial_TechnologySelected : QuestExecutionTreeDecorator_EmpireEvent<EventTutorial_TechnologySelected>
{
	public QuestExecutionTreeDecorator_Tutorial_TechnologySelected()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		TechnologyName = serializer.SerializeElement<QuestInputArgument>("TechnologyName", TechnologyName);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_TechnologyName")]
	[DefaultValue(null)]
	public QuestInputArgument TechnologyName { get; set; }

	#region Quest Methods

	/// <summary>
	/// Base first, then the argument is rebuilt around the context's variable of the same VarName.
	/// A null TechnologyName means any technology matches.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}

		if (TechnologyName != null)
		{
			TechnologyName = new QuestInputArgument(TechnologyName.VarName, context.RetrieveQuestVariableByName(TechnologyName.VarName));
			if (!TechnologyName.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorial_TechnologySelected e)
	{
		StaticString technologyName = e.TechnologyName;
		// The event's technology name is asserted to be non-empty.
		global::Game.Assert(!StaticString.IsNullOrEmpty(technologyName));

		if (TechnologyName != null)
		{
			string technologyNameInput = null;
			// On a failed read the error is logged and technologyNameInput stays null for the
			// comparison below.
			if (!TechnologyName.TryGetValue<string>(out technologyNameInput))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_TechnologyName!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});
			}
			// Any other technology keeps the node running.
			if (technologyName != technologyNameInput)
				return QuestExecutionState.Running;
		}

		return QuestExecutionState.Success;
	}

	#endregion
}
