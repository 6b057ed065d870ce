/*
 * Data-defined condition on a realization event, matched by event name and by optional filters on
 * the initiator and the target.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Xml.Serialization;

public class EncounterRealizationEventPrerequisiteDefinition
{
	[XmlIgnore]
	public StaticString RealizationEventName { get; private set; }

	[XmlAttribute("RealizationEvent")]
	public string XmlSerializableRealizationEventName
	{
		get
		{
			return this.RealizationEventName;
		}
		set
		{
			this.RealizationEventName = value;
		}
	}

	[XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "EventInitiatorFilter")]
	public EncounterEntityFilterDefinition EventInitiatorFilter { get; set; }

	[XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "EventTargetFilter")]
	public EncounterEntityFilterDefinition EventTargetFilter { get; set; }

	/// <summary>
	/// True when either filter accepts the entity, meaning it could fill some role in the event.
	/// With no filters set it returns false, unlike CheckPrerequisites, where a missing filter
	/// accepts everything.
	/// </summary>
	public bool CouldEntityBeUsed(EncounterEntityType entityType, EncounterEntityTags entityTags, PrerequisiteContext entityContext)
	{
		return (this.EventInitiatorFilter != null && this.EventInitiatorFilter.IsEntityValid(entityType, entityTags, entityContext)) || (this.EventTargetFilter != null && this.EventTargetFilter.IsEntityValid(entityType, entityTags, entityContext));
	}

	/// <summary>
	/// Fails on a name mismatch first, then on the initiator filter, then on the target filter.
	/// Filters that are unset pass.
	/// </summary>
	public bool CheckPrerequisites(StaticString realizationEventName, EncounterEntityType eventInitiatorType, EncounterEntityTags eventInitiatorTags, EncounterEntityType eventTargetType, EncounterEntityTags eventTargetTags, PrerequisiteContext eventInitiatorContext, PrerequisiteContext eventTargetContext)
	{
		if (realizationEventName != this.RealizationEventName)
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
