/// <summary>
/// Sync states; None and NotCheckedYet alias Unset at zero, and the mismatch states run from 3 to
/// 7.
/// </summary>
public enum SynchronizationState : int
{
	Unset,
	Rematch,
	Synchronized,
	ChecksumMismatchCoolingOffPeriod,
	ChecksumMismatch,
	TurnMismatch,
	PlayerMismatch,
	MethodMismatch,
	None = Unset,
	NotCheckedYet = Unset
}
