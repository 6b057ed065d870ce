/// <summary>
/// Auction item with a float score and a comparison against another item.
/// </summary>
public interface IAuctionItem
{
	float Score { get; }

	int CompareTo(IAuctionItem item);
}
