namespace Cyrotor.Unity.Simulation.Properties
{
	/// <summary>
	/// A property whose value never goes below the descriptor's MinValue.
	/// </summary>
	public class SimulationProperty_PropertyWithMin : SimulationProperty_DefaultProperty
	{
		public SimulationProperty_PropertyWithMin(SimulationPropertyDescriptor propertyDescriptor)
			: base(propertyDescriptor)
		{
		}

		protected override float Clamp(float value)
		{
			float minimum = this.PropertyDescriptor.MinValue;
			return value < minimum ? minimum : value;
		}
	}
}
