namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// How a property takes in the same-named property of the children before its modifiers apply:
	/// None ignores them, Sum adds them to the base value, Minimum and Maximum keep the extreme
	/// child value (see SimulationPropertyRefreshContext.Process). Self is a name the effect
	/// tooltips test for a property that takes nothing from its children.
	/// </summary>
	public enum SimulationPropertyComposition
	{
		None,
		Sum,
		Minimum,
		Maximum,
		Self,
	}
}
