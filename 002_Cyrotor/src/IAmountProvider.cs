/// <summary>
/// Exposes an amount that is already formatted as a string.
/// </summary>
public interface IAmountProvider
{
	string FormattedAmount { get; }
}
