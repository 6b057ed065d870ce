/*
 * Describes one quest reward: what it drops, where in the quest it comes from (step name and
 * objective set index), localization keys, whether it is hidden, whether it is a preview or owned,
 * and minimum participation and rank values. A reward can be built directly, built from a reward
 * item definition, or copied from another reward. It is stored in two ways: through the named
 * attribute/element serializer, and as a compact binary form through Pack and Unpack, which must
 * keep the same field order. In the binary form each droppable is written after its full type name
 * and is rebuilt by creating an uninitialized instance of that type, which then reads its own
 * data.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;

public class QuestReward : Cyrotor.Serialization.ISerializable
{
	public enum State
	{
		Preview,
		Owned
	}

	public StaticString Name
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

	public bool Hidden
	{
		get;
		set;
	}

	public float MinimumParticipation
	{
		get;
		set;
	}

	public int MinimumRank
	{
		get;
		set;
	}

	public IDroppable[] Droppables
	{
		get;
		set;
	}

	public string LocalizationKey
	{
		get;
		set;
	}

	public string DescriptionLocalizationKey
	{
		get;
		set;
	}

	public State RewardState
	{
		get;
		set;
	}

	/// <summary>
	/// Only the localization keys are set here. Every other field keeps its type default, so
	/// MinimumRank and MinimumParticipation are 0, not the -1 set by the other constructors.
	/// </summary>
	public QuestReward()
	{
		this.LocalizationKey = string.Empty;
		this.DescriptionLocalizationKey = string.Empty;
	}

	/// <summary>
	/// Sets Hidden to false and MinimumParticipation and MinimumRank to -1; the overload that takes
	/// a definition reads these three from it instead.
	/// </summary>
	public QuestReward(StaticString name, StaticString stepName, int objectiveSetIndex, IDroppable[] droppables, State rewardState, string localizationKey, string descriptionLocalizationKey)
	{
		this.Name = name;
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
		this.Droppables = droppables;
		this.Hidden = false;
		this.RewardState = rewardState;
		this.MinimumParticipation = -1f;
		this.MinimumRank = -1;
		this.LocalizationKey = localizationKey;
		this.DescriptionLocalizationKey = descriptionLocalizationKey;
	}

	public QuestReward(StaticString name, StaticString stepName, int objectiveSetIndex, IDroppable[] droppables, QuestRewardItemDefinition definition, State rewardState, string localizationKey, string descriptionLocalizationKey)
	{
		this.Name = name;
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
		this.Droppables = droppables;
		this.Hidden = definition.Hidden;
		this.RewardState = rewardState;
		this.MinimumParticipation = definition.MinimumParticipation;
		this.MinimumRank = definition.MinimumRank;
		this.LocalizationKey = localizationKey;
		this.DescriptionLocalizationKey = descriptionLocalizationKey;
	}

	/// <summary>
	/// Copies the Droppables array reference, so both rewards share the same array and the same
	/// droppable instances.
	/// </summary>
	public QuestReward(QuestReward reward)
	{
		this.Name = reward.Name;
		this.StepName = reward.StepName;
		this.ObjectiveSetIndex = reward.ObjectiveSetIndex;
		this.Droppables = reward.Droppables;
		this.Hidden = reward.Hidden;
		this.RewardState = reward.RewardState;
		this.MinimumParticipation = reward.MinimumParticipation;
		this.MinimumRank = reward.MinimumRank;
		this.LocalizationKey = reward.LocalizationKey;
		this.DescriptionLocalizationKey = reward.DescriptionLocalizationKey;
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		this.StepName = serializer.SerializeAttribute<StaticString>("StepName", this.StepName);
		this.ObjectiveSetIndex = serializer.SerializeAttribute<int>("ObjectiveSetIndex", this.ObjectiveSetIndex);
		this.Hidden = serializer.SerializeAttribute<bool>("Hidden", this.Hidden);
		this.LocalizationKey = serializer.SerializeAttribute<string>("LocalizationKey", this.LocalizationKey);
		this.DescriptionLocalizationKey = serializer.SerializeAttribute<string>("DescriptionLocalizationKey", this.DescriptionLocalizationKey);
		this.RewardState = serializer.SerializeAttribute<State>("State", this.RewardState);
		this.MinimumParticipation = serializer.SerializeAttribute<float>("MinimumParticipation", this.MinimumParticipation);
		this.MinimumRank = serializer.SerializeAttribute<int>("MinimumRank", this.MinimumRank);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Droppables = serializer.SerializeElement<IDroppable>("Droppables", this.Droppables, SerializationOption.SerializeTypeName | SerializationOption.Optional);
	}

	/// <summary>
	/// The write order must match the read order in Unpack exactly. Null localization keys are
	/// written as empty strings, so they come back empty, not null. A null Droppables is written as
	/// count 0 and comes back as an empty array.
	/// </summary>
	public virtual void Pack(BinaryWriter writer)
	{
		writer.Write((string)this.Name);
		writer.Write(this.LocalizationKey ?? string.Empty);
		writer.Write(this.DescriptionLocalizationKey ?? string.Empty);
		writer.Write(this.StepName.ToString());
		writer.Write(this.ObjectiveSetIndex);
		writer.Write(this.MinimumParticipation);
		writer.Write(this.MinimumRank);
		writer.Write(this.Hidden);
		writer.Write((int)this.RewardState);
		if (this.Droppables != null)
		{
			writer.Write(this.Droppables.Length);
			for (int i = 0; i < this.Droppables.Length; i++)
			{
				// The full type name in front of each droppable is what Unpack resolves with
				// Type.GetType.
				writer.Write(this.Droppables[i].GetType().FullName);
				this.Droppables[i].Serialize(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public virtual void Unpack(BinaryReader reader)
	{
		this.Name = (StaticString)reader.ReadString();
		this.LocalizationKey = reader.ReadString();
		this.DescriptionLocalizationKey = reader.ReadString();
		this.StepName = (StaticString)reader.ReadString();
		this.ObjectiveSetIndex = reader.ReadInt32();
		this.MinimumParticipation = reader.ReadSingle();
		this.MinimumRank = reader.ReadInt32();
		this.Hidden = reader.ReadBoolean();
		this.RewardState = (State)reader.ReadInt32();
		// Rejects a negative count before the array is allocated. On seekable streams it also
		// rejects a count larger than the bytes left, since each entry's type-name string takes at
		// least one byte.
		int droppableCount = reader.ReadInt32();
		if (droppableCount < 0 || (reader.BaseStream.CanSeek && droppableCount > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid droppable count: " + droppableCount);
		}
		this.Droppables = new IDroppable[droppableCount];
		for (int i = 0; i < droppableCount; i++)
		{
			string text = reader.ReadString();
			try
			{
				// Type.GetType with a full name that is not assembly-qualified finds only types in
				// the calling assembly or mscorlib. When no type is found, or the type is not an
				// IDroppable, the slot stays null.
				Type type = Type.GetType(text);
				if (type != null && typeof(IDroppable).IsAssignableFrom(type))
				{
					// GetUninitializedObject runs no constructor, so the droppable's Deserialize
					// has to set every field it needs.
					object uninitializedObject = FormatterServices.GetUninitializedObject(type);
					IDroppable droppable = uninitializedObject as IDroppable;
					if (droppable != null)
					{
						droppable.Deserialize(reader);
						this.Droppables[i] = droppable;
					}
				}
			}
			catch (Exception ex)
			{
				// Logs the message and rethrows, so the exception leaves Unpack with the reward
				// only partly filled.
				Diagnostics.Log(ex.Message);
				throw;
			}
		}
	}
}
