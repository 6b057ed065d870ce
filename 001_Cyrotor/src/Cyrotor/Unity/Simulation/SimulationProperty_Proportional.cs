namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// A sealed property that keeps a ratio between its Minimum and Maximum, each a number or
	/// another property of the same object: when a bound changes the value follows, the ratio
	/// stays. Its base value is Minimum + Ratio * (Maximum - Minimum); setting it sets the ratio, and
	/// the ratio is what a save holds.
	/// </summary>
	public class SimulationProperty_Proportional : SimulationProperty
	{
		private SimulationObject context;

		private float ratio;

		public SimulationProperty_Proportional(SimulationPropertyDescriptor_Proportional propertyDescriptor, SimulationObject context)
			: base(propertyDescriptor)
		{
			this.context = context;
			this.ratio = propertyDescriptor.StartingRatio;
		}

		public override bool IsSerializable
		{
			get { return this.PropertyDescriptor != null && this.PropertyDescriptor.IsSerializable; }
		}

		public float Ratio
		{
			get
			{
				return this.ratio;
			}

			set
			{
				// Going through the object marks the property dirty when its value changes.
				if (this.context != null)
				{
					this.context.Unsafe_SetPropertyBaseValue(this.InternalPropertyNameHandle, this.Minimum + value * (this.Maximum - this.Minimum));
				}
				this.ratio = value;
			}
		}

		public override float BaseValue
		{
			get
			{
				return this.Minimum + this.ratio * (this.Maximum - this.Minimum);
			}

			internal set
			{
				float range = this.Maximum - this.Minimum;
				this.ratio = range != 0f ? UnityEngine.Mathf.Clamp01((value - this.Minimum) / range) : 0f;
			}
		}

		public override float Value
		{
			get { return this.ComputedValue; }
			set { this.ComputedValue = value; }
		}

		private float Maximum
		{
			get { return this.GetBound(((SimulationPropertyDescriptor_Proportional)this.InternalPropertyDescriptor).PrecomputedMaximum); }
		}

		private float Minimum
		{
			get { return this.GetBound(((SimulationPropertyDescriptor_Proportional)this.InternalPropertyDescriptor).PrecomputedMinimum); }
		}

		public override void CloneProperty(SimulationProperty propertyToClone)
		{
			SimulationProperty_Proportional proportional = propertyToClone as SimulationProperty_Proportional;
			if (proportional != null)
			{
				this.ratio = proportional.ratio;
			}
			this.ComputedValue = propertyToClone.Value;
		}

		/// <summary>
		/// Binds the property to the bounds that name other properties of the object, so that it is
		/// computed after them and made dirty when they change.
		/// </summary>
		public void Link(SimulationObject simulationObject)
		{
			this.context = simulationObject;
			SimulationPropertyDescriptor_Proportional descriptor = (SimulationPropertyDescriptor_Proportional)this.InternalPropertyDescriptor;
			this.LinkBound(descriptor.PrecomputedMinimum);
			this.LinkBound(descriptor.PrecomputedMaximum);
		}

		internal override float GetSerializedValue()
		{
			return this.ratio;
		}

		internal override void SetSerializedBaseValue(float value)
		{
			this.ratio = value;
		}

		private float GetBound(object bound)
		{
			StaticString boundName = bound as StaticString;
			if (boundName != null)
			{
				return this.context != null ? this.context.Unsafe_GetPropertyValue(boundName) : 0f;
			}
			return bound is float ? (float)bound : 0f;
		}

		private void LinkBound(object bound)
		{
			StaticString boundName = bound as StaticString;
			if (boundName == null)
			{
				return;
			}
			SimulationProperty boundProperty = this.context.Unsafe_GetProperty(boundName);
			if (boundProperty != null)
			{
				boundProperty.UpdatePropertyWhichDependOnMe(this.context, this.InternalPropertyNameHandle, true);
				this.UpdatePropertyFromWhichIDepend(this.context, boundProperty.InternalPropertyNameHandle, true);
			}
		}
	}
}
