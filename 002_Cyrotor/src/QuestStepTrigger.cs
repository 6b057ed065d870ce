/*
 * A quest trigger whose Step attribute, stored as a StaticString, names the step to trigger.
 */
using System.ComponentModel;
using System.Xml.Serialization;

using StaticString = Cyrotor.StaticString;

public class QuestStepTrigger : QuestTrigger
{
    [XmlIgnore]
	public StaticString StepToTrigger { get; private set; }

	[XmlAttribute("Step")]
	[DefaultValue("")]
	public string XmlSerializableStepToTrigger
	{
		get { return StepToTrigger; }
		set { StepToTrigger = value; }
	}
}
