/*
 * A quest tree action that, when applied, looks up the tutorial notification silencer service and
 * passes it the configured key and Silent flag. The key is stored as a StaticString and exposed to
 * XML through a converting string property.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System.ComponentModel;

public class QuestExecutionTreeAction_SetNotificationSilent : QuestExecutionTreeAction
{	private StaticString key;

	public QuestExecutionTreeAction_SetNotificationSilent()
	{
		XmlSerializableKey = string.Empty;
		Silent = false;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		XmlSerializableKey = serializer.SerializeAttribute("Key", XmlSerializableKey);
		Silent = serializer.SerializeAttribute("Silent", Silent);
	}

	[System.Xml.Serialization.XmlIgnore]
	public StaticString Key                     { get { return key; } }
	[System.Xml.Serialization.XmlAttribute("Key")]
	[DefaultValue("")]
	public string       XmlSerializableKey      { get { return key.ConvertToString();  } set { key = (StaticString)value; } }
	[System.Xml.Serialization.XmlAttribute("Silent")]
	public bool			Silent { get; set; }

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		ITutorialNotificationSilencer silencer = Services.GetService<ITutorialNotificationSilencer>();
		// A missing silencer service just skips the call, and the action reports Success either
		// way.
		if (silencer != null)
			silencer.SetNotificationSilent(Key, Silent);

		return QuestExecutionState.Success;
	}
}
