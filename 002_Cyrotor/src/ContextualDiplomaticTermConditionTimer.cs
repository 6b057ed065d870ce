/*
 * Adds MaximumDelay, a turn threshold set from an XML attribute, for timer-based conditions.
 */
using System.Xml.Serialization;

public abstract class ContextualDiplomaticTermConditionTimer : ContextualDiplomaticTermCondition
{
	[XmlAttribute]
	public int MaximumDelay { get; set; }

	protected ContextualDiplomaticTermConditionTimer()
	{
	}
}
