/// <summary>
/// Weapon range bands ordered from DeadZone at 0 through Short and Medium to Long at 3.
/// </summary>
public enum WeaponRange
{
	DeadZone,
	Short,
	Medium,
	Long
}
