/// <summary>
/// Whether a value is custom or an amount; Custom is zero, the default.
/// </summary>
public enum ValueModeEnum
{
	Custom,
	Amount
}
