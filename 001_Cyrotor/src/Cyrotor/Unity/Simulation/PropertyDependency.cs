namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// One end of a link between two properties: the other object, the name handle of the property
	/// there, and how many modifiers hold the link.
	/// </summary>
	public struct PropertyDependency
	{
		public SimulationObject OtherObject;

		public int PropertyNameHandle;

		public int Reference;
	}
}
