/*
 * Writes a turn count, scaled by game speed, into a named property of the diplomatic relation
 * object that the choosing empire holds for the other. Duration, property name and description
 * text come from XML attributes. The string wrappers convert to and from StaticString.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class ContextualDiplomaticTermEffect_RestrictInteraction : ContextualDiplomaticTermEffect
{
	[XmlAttribute]
	public int Duration
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString PropertyName
	{
		get;
		private set;
	}

	[XmlAttribute(AttributeName="PropertyName")]
	public string XmlSerializablePropertyName
	{
		get
		{
			return PropertyName;
		}
		set
		{
			PropertyName = value;
		}
	}

	[XmlIgnore]
	public StaticString Description
	{
		get;
		private set;
	}

	[XmlAttribute(AttributeName="Description")]
	public string XmlSerializableDescription
	{
		get
		{
			return Description;
		}
		set
		{
			Description = value;
		}
	}

	public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
	{
		float franticSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		// Rounded up only for display. For example, Duration 3 at a multiplier of 1.5 shows 5,
		// while ApplyEffect stores the unrounded 4.5.
		int roundedDuration = (int)Math.Ceiling(Duration * franticSpeedMultiplier);
		string text = string.Format(AgeLocalizer.Instance.LocalizeString(Description), roundedDuration);
		effectDescriptions.Add(text);
	}

	public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
	{
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
		// Without a relation object nothing is set; the error names both empire indices.
		if (diplomaticEmpireSimulationObject == null)
		{
			Game.LogError("Could not retrieve DiplomaticEmpire between Empires {0} and {1}", new object[]
			{
				empireWithChoice.Index,
				otherEmpire.Index
			});
			return;
		}
		// Duration on table in turns, so multiply to game speed multiplier
		float franticSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
		float completedDurationinTurns = Duration * franticSpeedMultiplier;
		// The scaled value becomes the property's base value, and the choosing empire is refreshed
		// afterwards.
		diplomaticEmpireSimulationObject.SetPropertyBaseValue(this.PropertyName, completedDurationinTurns);
		empireWithChoice.Refresh(false);
	}
}
