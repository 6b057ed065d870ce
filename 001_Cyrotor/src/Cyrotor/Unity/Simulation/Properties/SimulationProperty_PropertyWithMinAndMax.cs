namespace Cyrotor.Unity.Simulation.Properties
{
	/// <summary>
	/// A property whose value stays between the descriptor's MinValue and MaxValue.
	/// </summary>
	public class SimulationProperty_PropertyWithMinAndMax : SimulationProperty_DefaultProperty
	{
		public SimulationProperty_PropertyWithMinAndMax(SimulationPropertyDescriptor propertyDescriptor)
			: base(propertyDescriptor)
		{
		}

		protected override float Clamp(float value)
		{
			float minimum = this.PropertyDescriptor.MinValue;
			float maximum = this.PropertyDescriptor.MaxValue;
			return value < minimum ? minimum : (value > maximum ? maximum : value);
		}
	}
}
