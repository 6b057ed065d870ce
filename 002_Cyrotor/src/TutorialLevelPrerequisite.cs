/*
 * Met when the context object's tutorial level property is at least the level named in the XML
 * text.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class TutorialLevelPrerequisite : Prerequisite
{
	private TutorialLevel level;

	private string prerequisiteContent;

	public TutorialLevelPrerequisite()
	{
	}

	[XmlText]
	public override string PrerequisiteContent
	{
		get
		{
			return this.prerequisiteContent;
		}
		set
		{
			this.prerequisiteContent = value;
			// The level is parsed every time the text is set; Enum.Parse throws for a name that is
			// not a TutorialLevel value.
			this.level = (TutorialLevel)Enum.Parse(typeof(TutorialLevel), this.prerequisiteContent);
		}
	}

	public override bool Check(PrerequisiteContext context)
	{
		return (int)this.level <= (int)context.SimulationObject.GetPropertyValue(SimulationProperties.Empire.TutorialLevel);
	}
}
