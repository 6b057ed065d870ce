/*
 * Adds feedback timing to fleet actions that run over time. The raw duration and delays are read
 * from XML attributes and exposed scaled by the global fleet speed multiplier.
 */
using System.ComponentModel;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

public abstract class FleetActionWithFeedbackDefinition : FleetActionDefinition
{
	/// <summary>
	/// Sets defaults that match the DefaultValue attributes. XmlSerializer does not apply
	/// DefaultValue when reading; when writing, it omits values equal to the default.
	/// </summary>
	public FleetActionWithFeedbackDefinition()
	{
		this.FeedbackDelay = 0.5f;
		this.DelayAfterFeedback = 0.5f;
	}

	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}

	[XmlAttribute("FeedbackDuration")]
	public float FeedbackDuration { get; set; }

	public float FeedbackDurationWithModifier
	{
		get
		{
			float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;
			// Example: a multiplier of 2 with a duration of 1 gives 0.5. A zero or negative
			// multiplier leaves the raw value, which avoids dividing by zero.
			if (fleetSpeedMultiplier > 0f)
			{
				return this.FeedbackDuration / FleetAction.FleetSpeedMultiplier;
			}
			return this.FeedbackDuration;
		}
	}

	[DefaultValue(0.5f)]
	[XmlAttribute("FeedbackDelay")]
	public float FeedbackDelay { get; set; }

	public float FeedbackDelayWithModifier
	{
		get
		{
			float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;
			if (fleetSpeedMultiplier > 0f)
			{
				return this.FeedbackDelay / FleetAction.FleetSpeedMultiplier;
			}
			return this.FeedbackDelay;
		}
	}

	[DefaultValue(0.5f)]
	[XmlAttribute("DelayAfterFeedback")]
	public float DelayAfterFeedback { get; set; }

	public float DelayAfterFeedbackWithModifier
	{
		get
		{
			float fleetSpeedMultiplier = FleetAction.FleetSpeedMultiplier;
			if (fleetSpeedMultiplier > 0f)
			{
				return this.DelayAfterFeedback / FleetAction.FleetSpeedMultiplier;
			}
			return this.DelayAfterFeedback;
		}
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Only the scaled duration and delay are summed; DelayAfterFeedback is not part of this
		// check.
		if (this.FeedbackDurationWithModifier + this.FeedbackDelayWithModifier < 0f)
		{
			Data.LogError("{0} '{1}' has an invalid duration.", new object[] { GetType(), base.Name });
		}
	}
}
