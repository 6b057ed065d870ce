/*
 * Quest decorator that succeeds when a tutorial-page-opened event reports the configured page of
 * the configured tutorial. Tutorial and Page are plain attributes rather than quest variables, so
 * there is no binding step and Execute compares them directly with each event.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class QuestExecutionTreeDecorator_TutorialPageOpened : QuestExecutionTreeDecorator_EmpireEvent<EventTutorialPageOpened>
{
	public QuestExecutionTreeDecorator_TutorialPageOpened()
    {
		this.XmlSerializableTutorial = null;
		this.Page = 0;
    }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		Tutorial = serializer.SerializeAttribute<StaticString>("Tutorial", Tutorial);
		Page = serializer.SerializeAttribute<int>("Page", Page);
	}

	/// <summary>
	/// Stored as a StaticString; XmlSerializableTutorial is the string view that XML serialization
	/// reads and writes, converting in both directions.
	/// </summary>
	[XmlIgnore]
	public StaticString Tutorial { get; private set; }

	[XmlAttribute("Tutorial")]
	public string XmlSerializableTutorial
	{
		get
		{
			return Tutorial;
		}
		set
		{
			Tutorial = value;
		}
	}

	[DefaultValue(0)]
	[XmlAttribute("Page")]
	public int Page { get; set; }

	#region Protected Methods

	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventTutorialPageOpened e)
    {
		// A null Tutorial accepts pages from any tutorial.
		if (Tutorial != null && e.Quest.Name != Tutorial)
		{
			return QuestExecutionState.Running;
		}
		// Page is compared 1-based against the 0-based PageIndex: Page 2 matches PageIndex 1.
		if (Page != e.PageIndex + 1)
		{
			return QuestExecutionState.Running;
		}

		return QuestExecutionState.Success;
	}

	#endregion
}
