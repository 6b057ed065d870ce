/*
 * XML-mapped base definition of a battle effect. It sets the duration, given as a fixed number or
 * as the name of a property read from the target, and how often the effect is reapplied. It also
 * sets how a new launch stacks with a running instance, the events that cancel it, and the
 * realization events tied to its states. ApplyEffect and UnapplyEffect do nothing here, so
 * subclasses override them and HasToBeUnapplied to give the effect its behaviour.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

[XmlRoot("BattleEffect")]
[XmlType("BattleEffect")]
public class BattleEffectDefinition : DatatableElement
{
	public BattleEffectDefinition()
	{
		this.Duration = 0f;
		this.DurationPropertyName = null;
		// A frequency of -1, or any value not above zero, means the effect is applied only once,
		// at start.
		this.Frequency = -1f;
		this.StackingBehaviour = BattleEffectDefinition.StackingBehaviourType.Ignore;
	}

	[XmlIgnore]
	public float Duration { get; private set; }

	[XmlIgnore]
	public StaticString DurationPropertyName { get; private set; }

	[XmlAttribute("Duration")]
	[DefaultValue(0f)]
	public string XmlSerializableDuration
	{
		get
		{
			if (this.DurationPropertyName != null)
			{
				// The property form is written back as "$(Name)" so that reading it again gives
				// the same property name.
				return "$(" + this.DurationPropertyName + ")";
			}
			return this.Duration.ToString();
		}
		set
		{
			this.Duration = 0f;
			this.DurationPropertyName = null;
			if (!string.IsNullOrEmpty(value))
			{
				value = value.Trim();
				// Example: "$(Speed)" has its ")" at index 7, so Substring(2, 5) gives "Speed" and
				// Duration stays 0.
				if (value.StartsWith("$"))
				{
					int closingIndex = value.IndexOf(")", 2);
					if (closingIndex == -1)
					{
						closingIndex = value.Length - 1;
					}
					this.DurationPropertyName = value.Substring(2, closingIndex - 2);
				}
				else
				{
					float xmlSerializableDuration = 0f;
					// Text that does not parse leaves Duration at 0.
					if (float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out xmlSerializableDuration))
					{
						this.Duration = xmlSerializableDuration;
					}
				}
			}
		}
	}

	[XmlAttribute("Frequency")]
	[DefaultValue(-1f)]
	public float Frequency { get; set; }

	[XmlAttribute("StackingBehaviour")]
	[DefaultValue(BattleEffectDefinition.StackingBehaviourType.Ignore)]
	public BattleEffectDefinition.StackingBehaviourType StackingBehaviour { get; set; }

	[XmlElement(typeof(EncounterEventPrerequisiteDefinition), ElementName = "CancellationEventPrerequisite")]
	public EncounterEventPrerequisiteDefinition[] CancellationEventPrerequisites { get; set; }

	[XmlElement(typeof(BattleEffectDefinition.RealizationEventByState), ElementName = "RealizationEvent")]
	public BattleEffectDefinition.RealizationEventByState[] RealizationEvents { get; set; }

	[XmlIgnore]
	public virtual bool HasToBeUnapplied
	{
		get
		{
			return false;
		}
	}

	public virtual void ApplyEffect(BattleEffectApplicationContext applicationContext, IEncounterReportInstructionsContainer instructionsContainer)
	{
	}

	public virtual void UnapplyEffect(BattleEffectApplicationContext applicationContext, IEncounterReportInstructionsContainer instructionsContainer)
	{
	}

	public StaticString GetRealizationEventNameByState(BattleEffectState state)
	{
		if (this.RealizationEvents == null)
		{
			return null;
		}
		for (int i = 0; i < this.RealizationEvents.Length; i++)
		{
			// The first entry for the state wins, and the result is null when there is no matching
			// entry or no array.
			if (this.RealizationEvents[i].State == state)
			{
				return this.RealizationEvents[i].Name;
			}
		}
		return null;
	}

	public class RealizationEventByState
	{
		public RealizationEventByState()
		{
		}

		[XmlAttribute("State")]
		public BattleEffectState State { get; set; }

		[XmlIgnore]
		public StaticString Name { get; private set; }

		[XmlAttribute("Name")]
		public string XmlSerializableName
		{
			get
			{
				return this.Name;
			}
			set
			{
				this.Name = value;
			}
		}
	}

	public enum StackingBehaviourType
	{
		Stack,
		Reset,
		Ignore
	}
}
