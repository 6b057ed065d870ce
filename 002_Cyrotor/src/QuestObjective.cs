/*
 * Serializable per-objective record of state, name, chosen outcome, progression, rank,
 * participation and AI hint. Version 2 adds the AIHint element. Older data keeps the hint created
 * by the constructor.
 */
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

[SerializationVersion(2u)]
public class QuestObjective : ISerializable
{
	public QuestState State
	{
		get;
		set;
	}

	public StaticString Name
	{
		get;
		set;
	}

	public StaticString ChosenOutcome
	{
		get;
		set;
	}

	public QuestProgressionRange Progression
	{
		get;
		set;
	}

	public int Rank
	{
		get;
		set;
	}

	public float Participation
	{
		get;
		set;
	}

	public QuestAIHint AIHint
	{
		get;
		set;
	}

	public QuestObjective()
	{
		Progression = new QuestProgressionRange();
		ChosenOutcome = StaticString.Empty;
		State = QuestState.NotStarted;
		// Rank and Participation start at -1 until assigned.
		Rank = -1;
		Participation = -1f;
		AIHint = new QuestAIHint();
	}

	public QuestObjective(QuestObjectiveDefinition objectiveDefinition)
		: this()
	{
		Name = objectiveDefinition.Name;
		if (objectiveDefinition.AIHint != null)
		{
			// The definition's hint is wrapped in a new QuestAIHint, or an empty one is used when
			// the definition has none.
			AIHint = new QuestAIHint(objectiveDefinition.AIHint);
		}
		else
		{
			AIHint = new QuestAIHint();
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		Name = serializer.SerializeAttribute("Name", Name);
		State = serializer.SerializeAttribute("State", State);
		Rank = serializer.SerializeAttribute("Rank", Rank);
		Participation = serializer.SerializeAttribute("Participation", Participation);
		ChosenOutcome = serializer.SerializeAttribute("ChosenOutcome", ChosenOutcome);
		// Keeps ChosenOutcome non-null after loading.
		if (ChosenOutcome == null)
		{
			ChosenOutcome = StaticString.Empty;
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		Progression = serializer.SerializeElement("Progression", Progression);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 2)
		{
			AIHint = serializer.SerializeElement("AIHint", AIHint);
		}
	}
}
