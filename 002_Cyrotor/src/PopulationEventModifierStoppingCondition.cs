/*
 * Base for conditions that end a population event modifier when some game event occurs. Bind
 * stores the modifier and raising context in protected fields that subclasses read, and subclasses
 * extend Bind to subscribe to their event. Subclasses unsubscribe in Unbind before the base clears
 * both fields. When a subclass's trigger fires it calls RequestModifierEnd, which ends the
 * modifier, passing NoDecay, or only logs if the modifier is already ended or absent.
 */
using System;

public abstract class PopulationEventModifierStoppingCondition : ICloneable
{
	protected PopulationEventModifierStoppingCondition()
	{
	}

	[global::System.Xml.Serialization.XmlIgnore]
	public abstract bool IsContextBased { get; }

	[global::System.ComponentModel.DefaultValue(false)]
	[global::System.Xml.Serialization.XmlAttribute("NoDecay")]
	public bool NoDecay { get; set; }

	public virtual void Bind(PopulationEventModifier populationEventModifier, PopulationEventRaisingContext populationEventRaisingContext)
	{
		this.modifier = populationEventModifier;
		this.context = populationEventRaisingContext;
	}

	public virtual void Unbind()
	{
		this.modifier = null;
		this.context = null;
	}

	public virtual object Clone()
	{
		// Shallow copy: the clone shares any modifier and context references held at the time of
		// cloning.
		return base.MemberwiseClone();
	}

	protected void RequestModifierEnd()
	{
		// Reached when a trigger fires before Bind or after Unbind; only a warning is logged.
		if (this.modifier == null)
		{
			Game.LogWarning(string.Concat(new object[]
			{
				"[PopulationEvent] Stopping condition: modifier is null when requesting end.",
				base.GetType()
			}), new object[0]);
			return;
		}
		if (!this.modifier.IsEnded)
		{
			if (GameManager.Preferences.PopulationCompleteLogs)
			{
				Game.Log("[PopulationEvent] Stopping condition '{0}' reached. Requesting modifier to end.", new object[]
				{
					base.GetType()
				});
			}
			// NoDecay is forwarded unchanged, so the XML attribute decides how the modifier ends.
			this.modifier.OnEnd(this.NoDecay);
		}
		else if (GameManager.Preferences.PopulationCompleteLogs)
		{
			Game.LogWarning("[PopulationEvent] Stopping condition '{0}' reached. Modifier already ended.", new object[]
			{
				base.GetType()
			});
		}
	}

	protected PopulationEventRaisingContext context;

	protected PopulationEventModifier modifier;
}
