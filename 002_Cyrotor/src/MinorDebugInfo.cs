/// <summary>
/// A value type that bundles settable strings, a string array and a float price, with no logic.
/// </summary>
public struct MinorDebugInfo
{
	public string StateName { get; set; }

	public string Stress { get; set; }

	public string PickedMission { get; set; }

	public string[] PickedShips { get; set; }

	public float ShipsPrice { get; set; }

	public string PickedImprovement { get; set; }
}
