/*
 * Holds a base value copied from the descriptor and stores every assigned value in ComputedValue
 * after passing it through Clamp. Here Clamp returns its input unchanged, so a subclass bounds the
 * value by overriding Clamp alone.
 */
namespace Cyrotor.Unity.Simulation.Properties
{
	/// <summary>
	/// A property without bounds: its value is the last computed one.
	/// </summary>
	public class SimulationProperty_DefaultProperty : SimulationProperty
	{
		private float baseValue;

		public SimulationProperty_DefaultProperty(SimulationPropertyDescriptor propertyDescriptor)
			: base(propertyDescriptor)
		{
			this.baseValue = propertyDescriptor.BaseValue;
		}

		public override bool IsSerializable
		{
			get { return this.PropertyDescriptor != null && this.PropertyDescriptor.IsSerializable; }
		}

		public override float BaseValue
		{
			get { return this.baseValue; }
			internal set { this.baseValue = value; }
		}

		public override float Value
		{
			get { return this.ComputedValue; }
			set { this.ComputedValue = this.Clamp(value); }
		}

		/// <summary>
		/// Copies the other property's Value into ComputedValue without passing it through Clamp.
		/// </summary>
		public override void CloneProperty(SimulationProperty propertyToClone)
		{
			this.baseValue = propertyToClone.BaseValue;
			this.ComputedValue = propertyToClone.Value;
		}

		protected virtual float Clamp(float value)
		{
			return value;
		}
	}
}
