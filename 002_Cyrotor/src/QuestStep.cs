/*
 * Holds the saved state of one quest step: name, progress states, choice indexes, rewards,
 * objective sets and logs. Built from a QuestStepDefinition, it starts NotStarted and, when the
 * definition has a choice, preselects the objective set of the default choice. Scalars are
 * serialized as attributes and collections as elements; the action log and start-action preview
 * are stored only on session saves. AvailableChoiceCount is read only from version 1 data, and
 * older data derives it from ChoicesAvailability.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;

[SerializationVersion(1u)]
public class QuestStep : ISerializable
{
	public StaticString Name { get; set; }

	public QuestState State { get; set; }

	public QuestStepState StepState { get; set; }

	public int DefaultChoiceIndex { get; set; }

	public int ChosenObjectiveSetIndex { get; set; }

	public bool[] ChoicesAvailability { get; set; }

	public int AvailableChoiceCount { get; set; }

	/// <summary>
	/// True only when exactly one choice is available; zero available choices is not a forced
	/// choice.
	/// </summary>
	public bool ForcedChoice
	{
		get
		{
			return AvailableChoiceCount == 1;
		}
	}

	public List<QuestActionDescription> ActionLog { get; private set; }

	public List<QuestReward> Rewards { get; set; }

	public QuestObjectiveSet[] ObjectiveSets { get; private set; }

	public List<QuestActionDescription> StartActionsPreview { get; private set; }

	public QuestStep()
	{
	}

	public QuestStep(QuestStepDefinition stepDefinition)
	{
		Game.AssertNotNull(stepDefinition);
		Name = stepDefinition.Name;
		State = QuestState.NotStarted;
		StepState = QuestStepState.NotStarted;
		Rewards = new List<QuestReward>();
		StartActionsPreview = new List<QuestActionDescription>();
		ChoicesAvailability = null;
		if (stepDefinition.Choice != null)
		{
			DefaultChoiceIndex = stepDefinition.Choice.DefaultChoiceIndex;
			// Maps the default choice to its objective set: a default choice 1 whose item points
			// at set 2 gives 2.
			ChosenObjectiveSetIndex = stepDefinition.Choice.ChoiceItems[DefaultChoiceIndex].ObjectiveSetIndex;
		}
		else
		{
			// -1 marks a step without a choice, which is what HasChoice tests.
			DefaultChoiceIndex = -1;
			ChosenObjectiveSetIndex = 0;
		}
		ObjectiveSets = new QuestObjectiveSet[stepDefinition.ObjectiveSets.Length];
		for (int i = 0; i < stepDefinition.ObjectiveSets.Length; i++)
		{
			ObjectiveSets[i] = new QuestObjectiveSet(stepDefinition.ObjectiveSets[i]);
		}
		ActionLog = new List<QuestActionDescription>();
		StartActionsPreview = new List<QuestActionDescription>();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		Name = serializer.SerializeAttribute("Name", Name);
		State = serializer.SerializeAttribute("State", State);
		StepState = serializer.SerializeAttribute("StepState", StepState);
		// Saved under the key "ChoiceIndex" although it holds an objective set index; changing the
		// key would stop existing saves from loading this value.
		ChosenObjectiveSetIndex = serializer.SerializeAttribute("ChoiceIndex", ChosenObjectiveSetIndex);
		DefaultChoiceIndex = serializer.SerializeAttribute("DefaultChoiceIndex", DefaultChoiceIndex);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		Rewards = serializer.SerializeElement("Rewards", Rewards);
		ChoicesAvailability = serializer.SerializeElement("ChoicesAvailability", ChoicesAvailability);
		ActionLog = serializer.SerializeElement("ActionLog", ActionLog, SerializationOption.SerializeTypeName | SerializationOption.StoreOnlyOnSessionSaving);
		ObjectiveSets = serializer.SerializeElement("ObjectiveSets", ObjectiveSets);
		StartActionsPreview = serializer.SerializeElement("StartActionsPreview", StartActionsPreview, SerializationOption.SerializeTypeName | SerializationOption.StoreOnlyOnSessionSaving);
		if (versionProvider.GetVersionNumber() >= 1)
		{
			AvailableChoiceCount = serializer.SerializeElement("AvailableChoiceCount", AvailableChoiceCount);
		}
		else if (ChoicesAvailability != null)
		{
			// Pre-version-1 data counts every entry in ChoicesAvailability as available.
			AvailableChoiceCount = ChoicesAvailability.Length;
		}
		else
		{
			AvailableChoiceCount = 0;
		}
	}

	public QuestObjective GetObjectiveByName(StaticString objectiveName)
	{
		QuestObjective questObjective = null;
		// Returns the first match, searching sets in array order.
		for (int i = 0; i < ObjectiveSets.Length; i++)
		{
			questObjective = ObjectiveSets[i].GetObjectiveByName(objectiveName);
			if (questObjective != null)
			{
				return questObjective;
			}
		}
		return null;
	}

	public QuestObjectiveSet GetOwnObjectiveSet()
	{
		// Only a negative index yields null; any other index goes straight to the array.
		if (ChosenObjectiveSetIndex >= 0)
		{
			return ObjectiveSets[ChosenObjectiveSetIndex];
		}
		return null;
	}

	public bool HasChoice()
	{
		return DefaultChoiceIndex != -1;
	}

	public bool IsInChoice()
	{
		// True both while waiting for a choice and after it is validated.
		return StepState == QuestStepState.WaitingForChoice || StepState == QuestStepState.ChoiceValidated;
	}

	public bool IsWaitingForUserChoice()
	{
		return StepState == QuestStepState.WaitingForChoice;
	}
}
