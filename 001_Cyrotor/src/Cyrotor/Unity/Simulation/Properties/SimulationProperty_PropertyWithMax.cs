namespace Cyrotor.Unity.Simulation.Properties
{
	/// <summary>
	/// A property whose value never goes above the descriptor's MaxValue.
	/// </summary>
	public class SimulationProperty_PropertyWithMax : SimulationProperty_DefaultProperty
	{
		public SimulationProperty_PropertyWithMax(SimulationPropertyDescriptor propertyDescriptor)
			: base(propertyDescriptor)
		{
		}

		protected override float Clamp(float value)
		{
			float maximum = this.PropertyDescriptor.MaxValue;
			return value > maximum ? maximum : value;
		}
	}
}
