/// <summary>
/// Kind of message box, numbered from zero in declared order.
/// </summary>
public enum MessageBoxType : int
{
	WARNING,
	IMPORTANT,
	INFORMATIVE,
	WARNINGWITHG2G
}
