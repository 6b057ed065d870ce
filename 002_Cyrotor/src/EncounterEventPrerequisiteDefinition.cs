/*
 * Data-defined condition on an encounter event. It matches when the event type is equal and the
 * initiator and target pass their optional filters.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class EncounterEventPrerequisiteDefinition
{
	[XmlAttribute("EventType")]
	public EncounterEventType EventType { get; set; }

	[XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "EventInitiatorFilter")]
	public EncounterEntityFilterDefinition EventInitiatorFilter { get; set; }

	[XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "EventTargetFilter")]
	public EncounterEntityFilterDefinition EventTargetFilter { get; set; }

	/// <summary>
	/// Checks run in the order type, initiator, target, and stop at the first failure. A filter
	/// left unset accepts any entity, so a definition with only EventType matches every event of
	/// that type.
	/// </summary>
	public bool CheckPrerequisites(EncounterEventType eventType, EncounterEntityType eventInitiatorType, EncounterEntityTags eventInitiatorTags, EncounterEntityType eventTargetType, EncounterEntityTags eventTargetTags, PrerequisiteContext eventInitiatorContext, PrerequisiteContext eventTargetContext)
	{
		if (eventType != this.EventType)
		{
			return false;
		}
		if (this.EventInitiatorFilter != null && !this.EventInitiatorFilter.IsEntityValid(eventInitiatorType, eventInitiatorTags, eventInitiatorContext))
		{
			return false;
		}
		if (this.EventTargetFilter != null && !this.EventTargetFilter.IsEntityValid(eventTargetType, eventTargetTags, eventTargetContext))
		{
			return false;
		}
		return true;
	}
}
