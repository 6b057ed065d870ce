/*
 * Quest decorator that succeeds when an ingredient is picked for a recipe in the tutorial,
 * optionally only when it is a named resource. Initialize binds ResourceName to the quest variable
 * named by its VarName and fails if none exists. Execute reads that variable as a string and
 * compares it with the event's resource name.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class QuestExecutionTreeDecorator_Tutorial_IngredientSelectedForRecipe : QuestExecutionTreeDecorator_EmpireEvent<EventTutorial_IngredientSelectedForRecipe>
{
	public QuestExecutionTreeDecorator_Tutorial_IngredientSelectedForRecipe()
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		ResourceName = serializer.SerializeElement<QuestInputArgument>("ResourceName", ResourceName);
	}

	[XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ResourceName")]
	[DefaultValue(null)]
	public QuestInputArgument ResourceName { get; set; }

	#region Quest Methods

	/// <summary>
	/// Base first, then the argument is rebound. A null ResourceName stays unbound and lets any
	/// resource match.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}

		if (ResourceName != null)
		{
			ResourceName = new QuestInputArgument(ResourceName.VarName, context.RetrieveQuestVariableByName(ResourceName.VarName));
			if (!ResourceName.IsValid)
			{
				return false;
			}
		}

		return true;
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorial_IngredientSelectedForRecipe e)
	{
		StaticString resourceName = e.ResourceName;
		// The event must carry a non-empty resource name.
		Game.Assert(!StaticString.IsNullOrEmpty(resourceName));

		if (ResourceName != null)
		{
			string resourceNameInput = null;
			// A failed string read is logged but does not return early; resourceNameInput then
			// stays null for the comparison.
			if (!ResourceName.TryGetValue<string>(out resourceNameInput))
			{
				Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid ResourceName!", new object[]
				{
					context.QuestDefinition.Name,
					GetType().ToString()
				});
			}
			// Any difference from the input keeps the node running until a matching ingredient is
			// selected.
			if (resourceName != resourceNameInput)
				return QuestExecutionState.Running;
		}

		return QuestExecutionState.Success;
	}

	#endregion
}
