/// <summary>
/// Weapon kinds; Undefined is zero, so an unset value reads as Undefined.
/// </summary>
public enum WeaponType
{
	Undefined,
	Kinetic,
	Missile,
	Laser,
	Beam,
	Flack,
	Destruction,
	AOE,
	BoardingPod,
	KineticRailgun
}
