/// <summary>
/// Reports eight float figures: offensive and defensive power, kinetic, missile, laser and beam
/// power, and plating and shield absorption.
/// </summary>
public interface IMilitaryPowerBalanceProvider
{
	float OffensiveMilitaryPower { get; }

	float DefensiveMilitaryPower { get; }

	float KineticPower { get; }

	float MissilePower { get; }

	float LaserPower { get; }

	float BeamPower { get; }

	float PlatingAbsorption { get; }

	float ShieldAbsorption { get; }
}
