/*
 * A quest trigger carrying a turn delay, tags and a triggering context. It loads through
 * XmlSerializer and also through the Cyrotor serializer interfaces, which write TurnToTrigger as
 * well, and it can clone itself.
 */
using Cyrotor;
using Cyrotor.Serialization;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class QuestQuestTrigger : QuestTrigger, ISerializable, ICloneable
{
	[XmlAttribute("Delay")]
	[DefaultValue(0)]
	public int Delay
	{
		get;
		set;
	}

	[XmlElement(ElementName = "Tags", Type = typeof(Tags))]
	public Tags Tags
	{
		get;
		set;
	}

	[XmlIgnore]
	public int TurnToTrigger
	{
		get;
		set;
	}

	/// <summary>
	/// Solo and multi context elements both land in this one array typed as the solo context.
	/// </summary>
	[XmlElement(ElementName = "QuestContextMulti", Type = typeof(QuestTriggeringContextMulti))]
	[XmlElement(ElementName = "QuestContextSolo", Type = typeof(QuestTriggeringContextSolo))]
	public QuestTriggeringContextSolo[] XmlSerializableContexts
	{
		get;
		set;
	}

	/// <summary>
	/// Context is a view on the first array entry, and null when the array is null or empty.
	/// </summary>
	[XmlIgnore]
	public QuestTriggeringContextSolo Context
	{
		get
		{
			if (this.XmlSerializableContexts != null && this.XmlSerializableContexts.Length > 0)
			{
				return this.XmlSerializableContexts[0];
			}
			return null;
		}
		set
		{
			// Creates a one-slot array only when none exists. Otherwise it overwrites slot 0 and
			// keeps any later entries.
			if (this.XmlSerializableContexts == null || this.XmlSerializableContexts.Length < 1)
			{
				this.XmlSerializableContexts = new QuestTriggeringContextSolo[1];
			}
			this.XmlSerializableContexts[0] = value;
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Delay = serializer.SerializeAttribute<int>("Delay", this.Delay);
		this.TurnToTrigger = serializer.SerializeAttribute<int>("TurnToTrigger", this.TurnToTrigger);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Tags = serializer.SerializeElement<Tags>("Tags", this.Tags);
		// Polymorphic is requested so that solo and multi contexts keep their own types through
		// this serializer.
		this.XmlSerializableContexts = serializer.SerializeElement<QuestTriggeringContextSolo>("XmlSerializableContexts", this.XmlSerializableContexts, SerializationOption.Polymorphic);
	}

	/// <summary>
	/// Copies Delay and TurnToTrigger and copies the tags into a new Tags. Only Context is cloned,
	/// so the copy has a single-element context array.
	/// </summary>
	public object Clone()
	{
		QuestQuestTrigger questQuestTrigger = new QuestQuestTrigger();
		questQuestTrigger.Delay = this.Delay;
		questQuestTrigger.Tags = new Tags();
		questQuestTrigger.Tags.AddTag(this.Tags);
		questQuestTrigger.TurnToTrigger = this.TurnToTrigger;
		questQuestTrigger.Context = (this.Context.Clone() as QuestTriggeringContextSolo);
		return questQuestTrigger;
	}
}
