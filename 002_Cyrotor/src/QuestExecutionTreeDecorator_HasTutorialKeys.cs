/*
 * A tutorial-only decorator that compares the keys from each tutorial-keys-changed event with its
 * configured Keys, in the direction chosen by Composition, and succeeds when the comparison holds.
 * After deserialization it adds its keys to the owning tutorial definition's RequiredTutorialKeys.
 * If the quest is not a tutorial or no keys are set, it logs an error instead.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;
using System.Xml.Serialization;

public class QuestExecutionTreeDecorator_HasTutorialKeys : QuestExecutionTreeDecorator<EventTutorialKeysChanged>
{
	public QuestExecutionTreeDecorator_HasTutorialKeys()
	{
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Keys = serializer.SerializeElement<TutorialKey>("Keys", this.Keys);
		this.Composition = serializer.SerializeElement<TagsComposition>("Composition", this.Composition);
	}

	[XmlElement("Key")]
	public TutorialKey[] Keys { get; set; }

	[XmlAttribute]
	public TagsComposition Composition { get; set; }

	public override bool Initialize(IQuestInitializationContext context)
	{
		if (!base.Initialize(context))
		{
			return false;
		}
		return true;
	}

	public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition)
	{
		base.PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);

		// For a non-tutorial quest it logs and returns, so the keys are never registered.
		TutorialDefinition questTutorialDefinition = questDefinition as TutorialDefinition;
		if (questTutorialDefinition == null)
		{
			Data.LogError("QuestDefinition '{0}' uses a tutorial-only decorator!", questDefinition.Name);
			return;
		}

		// Missing keys are only logged; Execute still runs later with a null Keys array.
		if (this.Keys == null)
		{
			Data.LogError("[Quests] in quest {0}, step {1}, a {2} node should provide at least one Key!", questDefinition.Name, stepDefinition.Name, base.GetType());
		}
		else
		{
			questTutorialDefinition.RequiredTutorialKeys.AddRange(this.Keys);
		}
	}

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorialKeysChanged e)
	{
		var modifiedKeys = e.GetKeys();
		bool success = false;
		// The two cases pass the same two arrays to CompareKeys in opposite order. Any other
		// Composition value leaves success false, so the node stays Running.
		switch (this.Composition)
		{
			case TagsComposition.InputKeysIncludedInTutorialKeys:
				success = TutorialKey.CompareKeys(modifiedKeys, this.Keys);
				break;

			case TagsComposition.TutorialKeysIncludedInInputKeys:
				success = TutorialKey.CompareKeys(this.Keys, modifiedKeys);
				break;
		}

		if (success)
		{
			return QuestExecutionState.Success;
		}
		return QuestExecutionState.Running;
	}

	/// <summary>
	/// Serialized as an XML attribute. Value 0 is the default when the attribute is absent.
	/// </summary>
	public enum TagsComposition
	{
		InputKeysIncludedInTutorialKeys = 0,
		TutorialKeysIncludedInInputKeys = 1
	}
}
