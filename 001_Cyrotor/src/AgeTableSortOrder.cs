/// <summary>
/// Table order; a Descending first order makes ArrangeChildren place children from last to first.
/// </summary>
public enum AgeTableSortOrder
{
	Ascending,
	Descending,
}
