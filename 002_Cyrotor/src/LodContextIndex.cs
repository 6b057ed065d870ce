/// <summary>
/// Implicit values from zero; reordering changes the integer each name maps to.
/// </summary>
public enum LodContextIndex : int
{
	Default,
	SmallAsteroid,
	MediumAsteroid,
	LargeAsteroid,
	SmallLessVisibleTurret,
	SmallTurret,
	SmallVeryVisibleTurret,
	MediumLessVisibleTurret,
	MediumTurret,
	MediumVeryVisibleTurret,
	/// <summary>
	/// No context chosen: the turret computes its own from its type when it loads.
	/// </summary>
	Auto = -1
}
