/*
 * Quest instructions are small commands, and each one changes one part of a Quest when Execute
 * runs. Each can be moved in two ways: as raw binary through Pack and Unpack, or through the named
 * attribute and element serializers. The base class holds the target empire indexes and the
 * NotDelayed flag. Every subclass calls the base first in each of these methods, so base fields
 * always lead the binary stream. The stream carries no field names, so Unpack must read the fields
 * back in exactly the order Pack wrote them.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

/// <summary>
/// Base Quest instruction. Directly derive from <code>ISerializable</code> to express that it's a valid
/// data and that we need to execute it in a reliable fashion.
/// </summary>
public class QuestInstruction : ISerializable
{
    /// <summary>
    /// Every instruction starts as NotDelayed. The protected setters let only this class and its
    /// subclasses change the flag or the index array afterwards.
    /// </summary>
    protected QuestInstruction(int[] empireIndexes)
    {
        this.EmpireIndexes = empireIndexes;
        this.NotDelayed = true;
    }

	/// <summary>
	/// The attribute serializer stores this flag under the name IsInstant, so data files use that
	/// key and not the property name.
	/// </summary>
	public bool NotDelayed
	{
		get;
		protected set;
	}

    /// <summary>
    /// The constructor keeps the caller's array object itself, so later changes the caller makes to
    /// that array show through here.
    /// </summary>
    public int[] EmpireIndexes
    {
        get;
        protected set;
    }

	/// <summary>
	/// Writes NotDelayed, then the index count, then each index as a 32-bit int. For indexes {0, 3}
	/// the stream holds a bool, 2, 0, 3, and Unpack reads that same sequence.
	/// </summary>
	public virtual void Pack(System.IO.BinaryWriter writer)
	{
		writer.Write(this.NotDelayed);
		writer.Write(this.EmpireIndexes.Length);
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			writer.Write(this.EmpireIndexes[i]);
		}
	}

	public virtual void Unpack(System.IO.BinaryReader reader)
	{
		NotDelayed = reader.ReadBoolean();
		int empireCount = reader.ReadInt32();
		// A fresh array sized from the stream replaces any earlier indexes. A count of zero gives
		// an empty array, not null.
		this.EmpireIndexes = new int[empireCount];
        for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			this.EmpireIndexes[i] = reader.ReadInt32();
		}
	}

	/// <summary>
	/// Does nothing by default; each subclass applies its own change to the given quest.
	/// </summary>
	public virtual void Execute(Quest quest) { }

    /// <summary>
    /// Only NotDelayed is an attribute here. EmpireIndexes goes through SerializeElements, so both
    /// passes must run for a full round trip.
    /// </summary>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
		this.NotDelayed = serializer.SerializeAttribute<bool>("IsInstant", this.NotDelayed);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.EmpireIndexes = serializer.SerializeElement<int>("EmpireIndexes", this.EmpireIndexes);
    }
}

/// <summary>
/// Adds a fixed set of rewards to the quest each time it executes.
/// </summary>
public class QuestInstruction_AddRewards : QuestInstruction
{
    public QuestInstruction_AddRewards(int[] empireIndexes, QuestReward[] rewards) : base(empireIndexes)
    {
		this.QuestRewards = rewards;
    }

	public QuestReward[] QuestRewards
	{
		get;
		set;
	}

	public override void Execute(Quest quest)
	{
		Game.AssertNotNull(quest);
		// Builds a new QuestReward from each stored reward and hands those new objects to the
		// quest, so the instruction's own reward objects are not the ones the quest receives.
		QuestReward[] rewardCopies = new QuestReward[this.QuestRewards.Length];
		for (int i = 0; i < rewardCopies.Length; i++)
		{
			rewardCopies[i] = new QuestReward(this.QuestRewards[i]);
		}
		quest.AddRewards(rewardCopies);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null reward array is written as a count of zero, so after Unpack it comes back as an
		// empty array, not null.
		if (this.QuestRewards != null)
		{
			writer.Write(this.QuestRewards.Length);
			for (int i = 0; i < this.QuestRewards.Length; i++)
			{
				this.QuestRewards[i].Pack(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int rewardCount = reader.ReadInt32();
		this.QuestRewards = new QuestReward[rewardCount];
		for (int i = 0; i < rewardCount; i++)
		{
			// Each reward is created empty and then filled by its own Unpack, which must consume
			// exactly the bytes its Pack wrote, or every later field would be misread.
			this.QuestRewards[i] = new QuestReward();
			this.QuestRewards[i].Unpack(reader);
		}
	}

	/// <summary>
	/// Requests answers to each properties.
	/// </summary>
	/// <param name="serializer">Requester that will answer the questions.</param>
	/// <param name="versionProvider">Version provider.</param>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.QuestRewards = serializer.SerializeElement("QuestRewards", this.QuestRewards);
	}
}

/// <summary>
/// Records an action description against a named step and, if one is given, an objective set. The
/// index defaults to -1 when the caller supplies none.
/// </summary>
public class QuestInstruction_LogAction : QuestInstruction
{
	public QuestInstruction_LogAction(int[] empireIndexes, QuestActionDescription description, StaticString stepName, int objectiveSetIndex = -1) : base(empireIndexes)
	{
		this.Description = description;
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
		// A step name is required. The check runs after assignment, so it tests the stored value.
		Game.Assert(!StaticString.IsNullOrEmpty(this.StepName));
	}

	public QuestActionDescription Description
	{
		get;
		set;
	}

	public StaticString StepName
	{
		get;
		set;
	}

	public int ObjectiveSetIndex
	{
		get;
		set;
	}

	public override void Execute(Quest quest)
	{
		Game.AssertNotNull(quest);
		quest.LogAction(this.Description, this.StepName, this.ObjectiveSetIndex);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)this.StepName);
		writer.Write(this.ObjectiveSetIndex);
		// The concrete type's full name is written before the description's own data, so Unpack
		// can recreate the right subclass before reading its fields.
		writer.Write(this.Description.GetType().FullName);
		this.Description.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StepName = (StaticString)reader.ReadString();
		this.ObjectiveSetIndex = reader.ReadInt32();
		string typeName = reader.ReadString();
		// Only a concrete type derived from QuestActionDescription is accepted. Any other name
		// leaves Description as it was.
		Type type = Type.GetType(typeName);
		if(type != null && !type.IsAbstract && typeof(QuestActionDescription).IsAssignableFrom(type))
		{
			// GetUninitializedObject creates the object without running any constructor, so the
			// description's Unpack alone must set every field it relies on.
			QuestActionDescription instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type) as QuestActionDescription;
			instance.Unpack(reader);
			this.Description = instance;
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.StepName = serializer.SerializeElement("StepName", this.StepName);
		this.ObjectiveSetIndex = serializer.SerializeElement("ObjectiveSetIndex", this.ObjectiveSetIndex);
		this.Description = serializer.SerializeElement("Description", this.Description, SerializationOption.SerializeTypeName | SerializationOption.Serializable);
	}
}

public class QuestInstruction_SetParticipantActive : QuestInstruction
{
	/// <summary>
	/// When executed, copies its flag onto the quest's IsParticipantActive.
	/// </summary>
	public QuestInstruction_SetParticipantActive(int[] empireIndexes, bool isParticipantActive) : base(empireIndexes)
	{
		this.IsParticipantActive = isParticipantActive;
	}

	public bool IsParticipantActive
	{
		get;
		set;
	}

	public override void Execute(Quest quest)
	{
		Game.AssertNotNull(quest);
		quest.IsParticipantActive = IsParticipantActive;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.IsParticipantActive);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.IsParticipantActive = reader.ReadBoolean();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The flag is stored only as an attribute. SerializeElements is inherited, so
		// EmpireIndexes still travels through the base element.
		this.IsParticipantActive = serializer.SerializeAttribute<bool>("IsParticipantActive", this.IsParticipantActive);
	}
}

public class QuestInstruction_SetVisibility : QuestInstruction
{
	public QuestInstruction_SetVisibility(int[] empireIndexes, bool visible) : base(empireIndexes)
	{
		this.Visible = visible;
	}

	public bool Visible
	{
		get;
		set;
	}

	public override void Execute(Quest quest)
	{
		// Visibility lives in the owning empire's quest journal, not on the quest. Execute reaches
		// it through the game service: first the game, then the empire, then that empire's
		// DepartmentOfInternalAffairs agency.
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		Game.AssertNotNull(quest);
		// Uses the quest's own EmpireIndex, not EmpireIndexes, so the change applies to the empire
		// that holds this quest.
		Empire empire = game.Empires[quest.EmpireIndex];
		DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
		Game.AssertNotNull(departmentOfInternalAffairs);
		departmentOfInternalAffairs.QuestJournal.SetQuestManualVisible(quest, this.Visible);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Visible);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Visible = reader.ReadBoolean();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Visible = serializer.SerializeAttribute<bool>("Visible", this.Visible);
	}
}

public class QuestInstruction_UpdateChoice : QuestInstruction
{
	public QuestInstruction_UpdateChoice(int[] empireIndexes, string stepName, bool[] choicesAvailability) : base(empireIndexes)
	{
		this.StepName = stepName;
		this.ChoicesAvailability = choicesAvailability;
	}

	public string StepName
	{
		get;
		set;
	}

	public bool[] ChoicesAvailability
	{
		get;
		set;
	}

	/// <summary>
	/// Replaces the step's choice availability, then keeps the step's default and chosen objective
	/// set consistent with it.
	/// </summary>
	public override void Execute(Quest quest)
	{
		Game.AssertNotNull(quest);

		QuestStep questStep = quest.GetStepByName((StaticString)this.StepName);
		questStep.ChoicesAvailability = this.ChoicesAvailability;

		// A null array still replaces the step's availability but skips the bookkeeping below. In
		// that case the default choice, chosen set and available count stay as they were.
		if (questStep.ChoicesAvailability != null)
		{
			int count = 0;
			int firstAvailableChoice = -1;
			for (int i = 0; i < questStep.ChoicesAvailability.Length; i++)
			{
				if (questStep.ChoicesAvailability[i])
				{
					if (firstAvailableChoice < 0)
						firstAvailableChoice = i;

					count++;
				}
				
			}

			// Example: availability {false, true, true} with default 0 gives firstAvailableChoice
			// 1 and count 2. Because choice 0 is off, the default moves to 1, and the chosen
			// objective set becomes the one the step definition lists for choice 1.
			if (!questStep.ChoicesAvailability[questStep.DefaultChoiceIndex])
			{
				Game.Assert(firstAvailableChoice >= 0, "no choice is available for quest {0}!", quest.Name);
				QuestStepDefinition questStepDefinition = quest.QuestDefinition.GetStepDefinitionByName(questStep.Name);
				questStep.DefaultChoiceIndex = firstAvailableChoice;
				questStep.ChosenObjectiveSetIndex = questStepDefinition.Choice.ChoiceItems[questStep.DefaultChoiceIndex].ObjectiveSetIndex;
			}

			// The available count is stored whether or not the default changed.
			questStep.AvailableChoiceCount = count;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.StepName);
		// Availability is written as its length followed by one bool per choice, and Unpack
		// rebuilds an array of that length.
		writer.Write(this.ChoicesAvailability.Length);
		for (int i = 0; i < this.ChoicesAvailability.Length; i++)
		{
			writer.Write(this.ChoicesAvailability[i]);
		}
	}
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StepName = reader.ReadString();
		int choiceCount = reader.ReadInt32();
		this.ChoicesAvailability = new bool[choiceCount];
		for (int i = 0; i < choiceCount; i++)
		{
			this.ChoicesAvailability[i] = reader.ReadBoolean();
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The step name is an attribute while the availability array is an element, so both
		// serializer passes are needed to restore this instruction.
		this.StepName = serializer.SerializeAttribute<string>("StepName", this.StepName);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.ChoicesAvailability = serializer.SerializeElement("ChoicesAvailability", this.ChoicesAvailability);
	}
}

public class QuestInstruction_UpdateLocalizationVariable : QuestInstruction
{
	public QuestInstruction_UpdateLocalizationVariable(int[] empireIndexes, string localizationKey, string value) : base(empireIndexes)
	{
		this.LocalizationKey = localizationKey;
		this.Value = value;
	}

	public string LocalizationKey
	{
		get;
		set;
	}

	public string Value
	{
        get;
        set;
	}

	public override void Execute(Quest quest)
	{
		// Value may be a localization key or literal text. A key is resolved to its localized text
		// at the moment the instruction runs, and the result is stored in the quest's string
		// variables under LocalizationKey.
		if (Gui.IsLocalizationKey(Value))
		{
			quest.StringVariables[this.LocalizationKey] = Gui.Localize(Value);
		}
		else
		{
			quest.StringVariables[this.LocalizationKey] = Value;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.LocalizationKey);
		writer.Write(this.Value);
	}
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.LocalizationKey = reader.ReadString();
		this.Value = reader.ReadString();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.LocalizationKey = serializer.SerializeAttribute<string>("LocalizationKey", this.LocalizationKey);
		this.Value = serializer.SerializeAttribute<string>("Value", this.Value);
	}
}

public class QuestInstruction_UpdateObjectiveAIHint : QuestInstruction
{
	public QuestInstruction_UpdateObjectiveAIHint(int[] empireIndexes, string objectiveName, GameEntityGUID[] targetGUIDs) : base(empireIndexes)
	{
		this.ObjectiveName = objectiveName;
		this.TargetGUIDs = targetGUIDs;
	}

	public string ObjectiveName
	{
		get;
		set;
	}

	public GameEntityGUID[] TargetGUIDs
	{
		get;
		set;
	}

	public override void Execute(Quest quest)
	{
		Game.AssertNotNull(quest);
		QuestObjective objectiveByName = quest.GetObjectiveByName((StaticString)this.ObjectiveName);
		// Targets are replaced only when the objective has an AI hint and this instruction carries
		// targets; otherwise the call changes nothing.
		if (objectiveByName.AIHint != null && this.TargetGUIDs != null)
		{
			objectiveByName.AIHint.TargetGUIDs = this.TargetGUIDs;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ObjectiveName);
		writer.Write(this.TargetGUIDs.Length);
		for (int i = 0; i < this.TargetGUIDs.Length; i++)
		{
			// Each GUID is written as its 64-bit value and cast back to GameEntityGUID on read.
			writer.Write((ulong)this.TargetGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ObjectiveName = reader.ReadString();
		int targetCount = reader.ReadInt32();
		this.TargetGUIDs = new GameEntityGUID[targetCount];
		for (int i = 0; i < this.TargetGUIDs.Length; i++)
		{
			this.TargetGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.ObjectiveName = serializer.SerializeAttribute<string>("ObjectiveName", this.ObjectiveName);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.TargetGUIDs = serializer.SerializeElement("TargetGUIDs", this.TargetGUIDs);
	}
}

public class QuestInstruction_UpdateObjectiveProgression : QuestInstruction
{
	public QuestInstruction_UpdateObjectiveProgression(int[] empireIndexes, string objectiveName, QuestProgressionRange progression) : base(empireIndexes)
	{
		this.ObjectiveName = objectiveName;
		this.Progression = progression;
	}

	public string ObjectiveName
	{
		get;
		set;
	}

	public QuestProgressionRange Progression
	{
		get;
		set;
	}

	public override void Execute(Quest quest)
	{
		Game.AssertNotNull(quest);
		QuestObjective objectiveByName = quest.GetObjectiveByName((StaticString)this.ObjectiveName);
		// The objective's progression takes the values carried here. The quest's string variables
		// are then refreshed: the shared current and end values go under keys built from the
		// format strings and the objective name. This quest's empire gets its personal progress
		// entry only when it has a per-empire record.
		objectiveByName.Progression.CopyFrom(this.Progression);
		string progressionKey = string.Format((string)Quest.ProgressionNameFormat, this.ObjectiveName);
		string progressionEndKey = string.Format((string)Quest.ProgressionEndNameFormat, this.ObjectiveName);
		string personalProgressionKey = string.Format((string)Quest.PersonalProgressionNameFormat, this.ObjectiveName);
		quest.StringVariables[progressionKey] = objectiveByName.Progression.CurrentProgress.ToString();
		quest.StringVariables[progressionEndKey] = objectiveByName.Progression.ProgressEndValue.ToString();
		if (objectiveByName.Progression.CurrentProgressByEmpire.ContainsKey(quest.EmpireIndex))
		{
			quest.StringVariables[personalProgressionKey] = objectiveByName.Progression.CurrentProgressByEmpire[quest.EmpireIndex].Progress.ToString();
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ObjectiveName);
		writer.Write(this.Progression.CurrentProgress);
		writer.Write(this.Progression.CurrentProgressByEmpire.Count);
		// Each empire entry is written as key, start and progress. The dictionary's enumeration
		// order sets the stream order, and Unpack adds the entries back in the order they are
		// read.
		using (Dictionary<int, QuestProgressionRange.EmpireProgression>.Enumerator progressionEnumerator = this.Progression.CurrentProgressByEmpire.GetEnumerator())
		{
			while (progressionEnumerator.MoveNext())
			{
				KeyValuePair<int, QuestProgressionRange.EmpireProgression> empireProgressionEntry = progressionEnumerator.Current;
				writer.Write(empireProgressionEntry.Key);
				writer.Write(empireProgressionEntry.Value.ProgressStart);
				writer.Write(empireProgressionEntry.Value.Progress);
			}
		}
		writer.Write(this.Progression.ProgressStartValue);
		writer.Write(this.Progression.ProgressEndValue);
		// The progression type is stored as its integer value and cast back to
		// QuestProgressionType on read.
		writer.Write((int)this.Progression.ProgressionType);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ObjectiveName = reader.ReadString();
		this.Progression = new QuestProgressionRange();
		this.Progression.CurrentProgress = reader.ReadInt32();
		int empireProgressionCount = reader.ReadInt32();
		for (int i = 0; i < empireProgressionCount; i++)
		{
			int key = reader.ReadInt32();
			int progressStart = reader.ReadInt32();
			int progress = reader.ReadInt32();
			QuestProgressionRange.EmpireProgression value = new QuestProgressionRange.EmpireProgression
			{
				ProgressStart = progressStart,
				Progress = progress
			};
			// Dictionary.Add throws on a repeated key, so each empire may appear only once in the
			// stream.
			this.Progression.CurrentProgressByEmpire.Add(key, value);
		}
		this.Progression.ProgressStartValue = reader.ReadInt32();
		this.Progression.ProgressEndValue = reader.ReadInt32();
		this.Progression.ProgressionType = (QuestProgressionType)reader.ReadInt32();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.ObjectiveName = serializer.SerializeAttribute<string>("ObjectiveName", this.ObjectiveName);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.Progression = serializer.SerializeElement<QuestProgressionRange>("Progression", this.Progression);
	}
}

public class QuestInstruction_UpdateObjectiveSet : QuestInstruction
{
	public QuestInstruction_UpdateObjectiveSet(int[] empireIndexes, QuestState state, string teamName, string stepName, int objectiveSetIndex, string objectiveName = null) : base(empireIndexes)
	{
		this.State = state;
		this.TeamName = teamName;
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
		this.ObjectiveName = objectiveName;
		// Unlike the other instructions here, this one sets NotDelayed to false.
		this.NotDelayed = false;
	}
	
	public QuestState State
	{
		get;
		set;
	}

	public string TeamName
	{
		get;
		set;
	}

	public string StepName
	{
		get;
		set;
	}

	public int ObjectiveSetIndex
	{
		get;
		set;
	}

	public string ObjectiveName
	{
		get;
		set;
	}

	public override void Execute(Quest quest)
	{
		Game.AssertNotNull(quest);
		QuestStep stepByName = quest.GetStepByName((StaticString)this.StepName);
		Game.AssertNotNull(stepByName);
		QuestObjectiveSet questObjectiveSet = stepByName.ObjectiveSets[this.ObjectiveSetIndex];
		Game.AssertNotNull(questObjectiveSet);
		// The team name is applied in both branches, before any state change.
		questObjectiveSet.TeamName = (StaticString)this.TeamName;
		// An empty or null ObjectiveName targets the whole set; a name changes only that
		// objective.
		if (string.IsNullOrEmpty(this.ObjectiveName))
		{
			questObjectiveSet.State = this.State;
			// Entering InProgress also makes this set the step's chosen set and moves every
			// objective in it to InProgress. Other states change only the set's own state.
			if (questObjectiveSet.State == QuestState.InProgress)
			{
				stepByName.ChosenObjectiveSetIndex = this.ObjectiveSetIndex;
				for (int i = 0; i < questObjectiveSet.Objectives.Length; i++)
				{
					QuestObjective questObjective = questObjectiveSet.Objectives[i];
					questObjective.State = QuestState.InProgress;
				}
			}
		}
		else
		{
			// A name that is not found in the set is skipped without error.
			QuestObjective objectiveByName = questObjectiveSet.GetObjectiveByName((StaticString)this.ObjectiveName);
			if (objectiveByName != null)
			{
				objectiveByName.State = this.State;
			}
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.State);
		writer.Write(this.TeamName);
		writer.Write(this.StepName);
		writer.Write(this.ObjectiveSetIndex);
		// A flag records whether a name follows, so an absent name costs one bool. Unpack turns an
		// absent name into an empty string, which Execute treats the same as null.
		bool hasObjectiveName = !string.IsNullOrEmpty(this.ObjectiveName);
		writer.Write(hasObjectiveName);
		if (hasObjectiveName)
		{
			writer.Write(this.ObjectiveName);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.State = (QuestState)reader.ReadInt32();
		this.TeamName = reader.ReadString();
		this.StepName = reader.ReadString();
		this.ObjectiveSetIndex = reader.ReadInt32();
		if (reader.ReadBoolean())
		{
			this.ObjectiveName = reader.ReadString();
		}
		else
		{
			this.ObjectiveName = string.Empty;
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.State = serializer.SerializeAttribute<QuestState>("State", this.State);
		this.StepName = serializer.SerializeAttribute<string>("StepName", this.StepName);
		this.ObjectiveSetIndex = serializer.SerializeAttribute<int>("ObjectiveSetIndex", this.ObjectiveSetIndex);
		this.ObjectiveName = serializer.SerializeAttribute<string>("ObjectiveName", this.ObjectiveName);
		this.TeamName = serializer.SerializeAttribute<string>("TeamName", this.TeamName);
	}
}

public class QuestInstruction_UpdateOutcome : QuestInstruction
{
	public QuestInstruction_UpdateOutcome(int[] empireIndexes, string stepName, int objectiveSetIndex, string objectiveName, StaticString chosenOutcome) : base(empireIndexes)
	{
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
		this.ObjectiveName = objectiveName;
		this.ChosenOutcome = chosenOutcome;
	}

	public StaticString ChosenOutcome
	{
		get;
		set;
	}

	public string StepName
	{
		get;
		set;
	}

	public string ObjectiveName
	{
		get;
		set;
	}

	public int ObjectiveSetIndex
	{
		get;
		set;
	}

	public override void Execute(Quest quest)
	{
		// Walks from the step to the objective set at ObjectiveSetIndex, then to the objective by
		// name, asserting each is non-null before setting the chosen outcome.
		Game.AssertNotNull(quest);
		QuestStep stepByName = quest.GetStepByName((StaticString)this.StepName);
		Game.AssertNotNull(stepByName);
		QuestObjectiveSet questObjectiveSet = stepByName.ObjectiveSets[this.ObjectiveSetIndex];
		Game.AssertNotNull(questObjectiveSet);
		QuestObjective objectiveByName = questObjectiveSet.GetObjectiveByName((StaticString)this.ObjectiveName);
		Game.AssertNotNull(objectiveByName);
		objectiveByName.ChosenOutcome = this.ChosenOutcome;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.StepName);
		writer.Write(this.ObjectiveSetIndex);
		writer.Write(this.ObjectiveName);
		// The outcome is written as a plain string and converted back to StaticString on read.
		writer.Write((string)this.ChosenOutcome);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StepName = reader.ReadString();
		this.ObjectiveSetIndex = reader.ReadInt32();
		this.ObjectiveName = reader.ReadString();
		this.ChosenOutcome = (StaticString)reader.ReadString();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.StepName = serializer.SerializeAttribute<string>("StepName", this.StepName);
		this.ObjectiveSetIndex = serializer.SerializeAttribute<int>("ObjectiveSetIndex", this.ObjectiveSetIndex);
		this.ObjectiveName = serializer.SerializeAttribute<string>("ObjectiveName", this.ObjectiveName);
		this.ChosenOutcome = serializer.SerializeAttribute<StaticString>("ChosenOutcome", this.ChosenOutcome);
	}
}
