/// <summary>
/// Pirate attitudes: Unset at zero, then Cold through Reckless in declared order.
/// </summary>
public enum PirateAttitudeType : int
{
	Unset,
	Cold,
	Neutral,
	Confident,
	Bold,
	Reckless
}
