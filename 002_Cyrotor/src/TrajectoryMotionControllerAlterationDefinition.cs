/*
 * Description, loaded from XML, of one trajectory alteration: its activation trigger, a display
 * name, and a factory for the runtime alteration. Triggers are read from Trigger or Trigger_Range
 * elements into one list, but only the first entry serves as ActivationTrigger.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;

public abstract class TrajectoryMotionControllerAlterationDefinition
{
	public class TriggerDefinition
	{
		public float StartingDistance
		{
			get;
			set;
		}

		public TriggerDefinition() : this(0f)
		{
		}

		public TriggerDefinition(float startingDistance)
		{
			this.StartingDistance = startingDistance;
		}

		/// <summary>
		/// Active from StartingDistance onwards: with a start of 5, distance 5 is active and 4.9 is
		/// not.
		/// </summary>
		public virtual bool IsActive(float distance)
		{
			return distance >= this.StartingDistance;
		}

		public override string ToString()
		{
			return string.Format("Start at: {0}", this.StartingDistance);
		}
	}

	public class TriggerDefinition_Range : TrajectoryMotionControllerAlterationDefinition.TriggerDefinition
	{
		public float EndingDistance
		{
			get;
			set;
		}

		public TriggerDefinition_Range() : this(0f, 0f)
		{
		}

		public TriggerDefinition_Range(float startingDistance, float endingDistance) : base(startingDistance)
		{
			this.EndingDistance = endingDistance;
		}

		/// <summary>
		/// Half-open range: for (10, 20), distances 10 and 19.9 are active and 20 is not. The
		/// default of (0, 0) is never active.
		/// </summary>
		public override bool IsActive(float distance)
		{
			return base.IsActive(distance) && distance < this.EndingDistance;
		}

		public override string ToString()
		{
			return string.Format("{0} End at: {1}", base.ToString(), this.EndingDistance);
		}
	}

	public abstract string Name
	{
		get;
	}

	[XmlIgnore]
	public TrajectoryMotionControllerAlterationDefinition.TriggerDefinition ActivationTrigger
	{
		get
		{
			if (this.XmlSerializableActivationTriggers != null && this.XmlSerializableActivationTriggers.Count > 0)
			{
				return this.XmlSerializableActivationTriggers[0];
			}
			return null;
		}
	}

	/// <summary>
	/// The element name picks the trigger class, so a Trigger_Range element loads with an
	/// EndingDistance.
	/// </summary>
	[XmlElement(Type = typeof(TrajectoryMotionControllerAlterationDefinition.TriggerDefinition), ElementName = "Trigger"), XmlElement(Type = typeof(TrajectoryMotionControllerAlterationDefinition.TriggerDefinition_Range), ElementName = "Trigger_Range")]
	public List<TrajectoryMotionControllerAlterationDefinition.TriggerDefinition> XmlSerializableActivationTriggers
	{
		get;
		set;
	}

	public abstract TrajectoryMotionControllerAlteration BuildAlteration();

	/// <summary>
	/// Replaces the first trigger, or adds it to an empty list, and leaves any further entries in
	/// place.
	/// </summary>
	public void SetActivationTrigger(TrajectoryMotionControllerAlterationDefinition.TriggerDefinition trigger)
	{
		if (this.XmlSerializableActivationTriggers == null)
		{
			this.XmlSerializableActivationTriggers = new List<TrajectoryMotionControllerAlterationDefinition.TriggerDefinition>(1);
		}
		if (this.XmlSerializableActivationTriggers.Count == 0)
		{
			this.XmlSerializableActivationTriggers.Add(trigger);
		}
		else
		{
			this.XmlSerializableActivationTriggers[0] = trigger;
		}
	}

	/// <summary>
	/// Without a trigger the alteration can never be activated.
	/// </summary>
	public bool CanBeActivated(float distance)
	{
		return !(this.ActivationTrigger == null) && this.ActivationTrigger.IsActive(distance);
	}

	/// <summary>
	/// For example, this gives "Checkpoint - Start at: 5" for a checkpoint that starts at distance
	/// 5.
	/// </summary>
	public override string ToString()
	{
		string text = this.Name;
		TrajectoryMotionControllerAlterationDefinition.TriggerDefinition activationTrigger = this.ActivationTrigger;
		if (activationTrigger != null)
		{
			text = text + " - " + activationTrigger.ToString();
		}
		else
		{
			text += " - No activation trigger";
		}
		return text;
	}
}
