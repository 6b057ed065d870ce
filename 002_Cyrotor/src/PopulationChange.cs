/// <summary>
/// Direction of a population change: none, gain or loss, with None at zero.
/// </summary>
public enum PopulationChange : int
{
	None,
	Gain,
	Loss
}
