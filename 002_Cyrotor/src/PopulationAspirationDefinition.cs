/*
 * Describes an aspiration loaded from XML: its activation and fulfillment conditions, the effect
 * sets for the fulfilled and unfulfilled states, its type and its simulation class. Both condition
 * checks share CheckConditions, which joins the conditions with a logical AND.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class PopulationAspirationDefinition : DatatableElement
{
	public enum AspirationType
	{
		Undefined,
		Will,
		Desire,
		Trait
	}

	/// <summary>
	/// Gets the conditions needed for the aspiration to be activated. It defines which conditions and modifiers are needed to activate the aspiration.
	/// </summary>
	[XmlArray("ActivationConditions")]
	[XmlArrayItem(Type = typeof(PopulationAspirationConditionDefinition), ElementName = "Condition")]
	public PopulationAspirationConditionDefinition[] ActivationConditions { get; set; }

	[XmlAttribute]
	[DefaultValue(false)]
	public bool CancelledByInvalidActivationConditions { get; set; }

	/// <summary>
	/// Gets the conditions needed for the aspiration to be fulfilled.
	/// </summary>
	[XmlArray("FulfillmentConditions")]
	[XmlArrayItem(Type = typeof(PopulationAspirationConditionDefinition), ElementName = "Condition")]
	public PopulationAspirationConditionDefinition[] FulfillmentConditions { get; set; }

	/// <summary>
	/// Gets the effects of the aspiration when it is fulfilled.
	/// </summary>
	[XmlArray("FulfilledEffects")]
	[XmlArrayItem(Type = typeof(PopulationAspirationEffectDefinition), ElementName = "Effect")]
	public PopulationAspirationEffectDefinition[] FulfilledEffects { get; set; }

	/// <summary>
	/// Virtual so that subtypes can override it; PopulationAspirationDefinition_Desire hides it
	/// from XML and fixes its value.
	/// </summary>
	[XmlAttribute("Type")]
	public virtual AspirationType Type { get; set; }

	[XmlArray("UnfulfilledEffects")]
	[XmlArrayItem(Type = typeof(PopulationAspirationEffectDefinition), ElementName = "Effect")]
	public PopulationAspirationEffectDefinition[] UnfulfilledEffects { get; set; }

	[XmlIgnore]
	public StaticString SimulationClass { get; protected set; }

	/// <summary>
	/// Bridges the XML "Class" string attribute to the StaticString SimulationClass.
	/// </summary>
	[XmlAttribute("Class")]
	public virtual string XmlSerializableSimulationClass
	{
		get
		{
			return SimulationClass;
		}
		set
		{
			SimulationClass = value;
		}
	}

	public PopulationAspirationDefinition()
	{
		CancelledByInvalidActivationConditions = false;
		Type = AspirationType.Undefined;
	}

	public bool CheckActivationConditions(PrerequisiteContext context)
	{
		return CheckConditions(context, ActivationConditions);
	}

	public bool CheckFulfillmentConditions(PrerequisiteContext context)
	{
		return CheckConditions(context, FulfillmentConditions);
	}

	/// <summary>
	/// A null array passes. Otherwise the check stops at the first failing condition; for example,
	/// results [true, false, true] return false after the second, and an empty array returns true.
	/// </summary>
	protected bool CheckConditions(PrerequisiteContext context, PopulationAspirationConditionDefinition[] conditionsArray)
	{
		if (conditionsArray == null)
		{
			return true;
		}
		bool conditionsMet = true;
		for (int i = 0; i < conditionsArray.Length; i++)
		{
			conditionsMet &= conditionsArray[i].CheckCondition(context);
			if (!conditionsMet)
			{
				return false;
			}
		}
		return conditionsMet;
	}
}
