namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// The rounding applied to a property value once its modifiers are applied.
	/// </summary>
	public enum SimulationPropertyRoundingFunction
	{
		None,
		Ceil,
		Floor,
		Round,
	}
}
