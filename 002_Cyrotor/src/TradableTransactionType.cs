/// <summary>
/// Byte-sized transaction kinds; Buy aliases Buyout at zero, and Sellout is one.
/// </summary>
public enum TradableTransactionType : byte
{
	Buyout,
	Sellout,
	Buy = Buyout
}
