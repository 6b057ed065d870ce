/*
 * A quest tree action that, when applied, looks up the tutorial GUI disabler service and hands it
 * the configured key and ForceDisable flag. The key is held as a StaticString and reaches XML
 * through a string property that converts in both directions.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System.ComponentModel;

public class QuestExecutionTreeAction_SetForceGuiDisable : QuestExecutionTreeAction
{	private StaticString key;

	public QuestExecutionTreeAction_SetForceGuiDisable()
	{
		XmlSerializableKey = string.Empty;
		ForceDisable = false;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		XmlSerializableKey = serializer.SerializeAttribute("Key", XmlSerializableKey);
		ForceDisable       = serializer.SerializeAttribute("ForceDisable", ForceDisable);
	}

	[System.Xml.Serialization.XmlIgnore]
	public StaticString Key                     { get { return key; } }
	[System.Xml.Serialization.XmlAttribute("Key")]
	[DefaultValue("")]
	public string       XmlSerializableKey      { get { return key.ConvertToString();  } set { key = (StaticString)value; } }
	[System.Xml.Serialization.XmlAttribute("ForceDisable")]
	public bool			ForceDisable			{ get; set; }

	public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
	{
		ITutorialGuiDisabler troller = Services.GetService<ITutorialGuiDisabler>();
		// When no disabler service is registered, the call is skipped and the action still reports
		// Success, so this node never fails the quest.
		if (troller != null)
			troller.UpdateDisabledKey(Key, ForceDisable);

		return QuestExecutionState.Success;
	}
}
