/*
 * Data table element that maps encounter event types to realization event names. XML fills the
 * entry array, PostDeserialization turns it into a dictionary, and TryGetRealizationEventName then
 * queries that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("EncounterEventToRealizationEventDictionary")]
[XmlType("EncounterEventToRealizationEventDictionary")]
public class EncounterEventToRealizationEventDictionaryDefinition : DatatableElement
{
	[XmlElement(Type = typeof(EncounterEventToRealizationEventDictionaryDefinition.EncounterEventToRealizationEventDefinition), ElementName = "EncounterEventToRealizationEvent")]
	public EncounterEventToRealizationEventDictionaryDefinition.EncounterEventToRealizationEventDefinition[] EncounterEventToRealizationEvents { get; set; }

	/// <summary>
	/// Returns false with a null name when the dictionary was never built, either because there are
	/// no entries or because PostDeserialization has not yet run. It also returns false when the
	/// dictionary holds no entry for the type.
	/// </summary>
	public bool TryGetRealizationEventName(EncounterEventType encounterEventType, out Cyrotor.StaticString realizationEventName)
	{
		realizationEventName = null;
		return this.realizationEventsByEncounterEventType != null && this.realizationEventsByEncounterEventType.TryGetValue(encounterEventType, out realizationEventName);
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Dictionary.Add throws ArgumentException if two entries name the same encounter event, so
		// each event type may appear only once in the data.
		if (this.EncounterEventToRealizationEvents != null)
		{
			this.realizationEventsByEncounterEventType = new Dictionary<EncounterEventType, Cyrotor.StaticString>();
			for (int i = 0; i < this.EncounterEventToRealizationEvents.Length; i++)
			{
				this.realizationEventsByEncounterEventType.Add(this.EncounterEventToRealizationEvents[i].EncounterEvent, this.EncounterEventToRealizationEvents[i].RealizationEvent);
			}
		}
	}

	private Dictionary<EncounterEventType, Cyrotor.StaticString> realizationEventsByEncounterEventType;

    public class EncounterEventToRealizationEventDefinition
    {
        [XmlAttribute("EncounterEvent")]
        public EncounterEventType EncounterEvent { get; set; }

        [XmlIgnore]
        public Cyrotor.StaticString RealizationEvent { get; private set; }

        /// <summary>
        /// XML sees the name as a plain string; the conversion to and from StaticString happens on
        /// assignment.
        /// </summary>
        [XmlAttribute("RealizationEvent")]
        public string XmlSerializableRealizationEvent
        {
            get
            {
                return RealizationEvent;
            }
            set
            {
                RealizationEvent = value;
            }
        }
    }
}
