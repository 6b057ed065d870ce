/*
 * Auction contract run per empire. It gathers and sorts items, sells the next one as an Order
 * while updating a caller-owned instruction list passed by ref, and is set up after
 * deserialization from a BailiffDefinition, with a cap on the number of sales.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
public interface IBailiffAuction
{
	int MaximumNumberOfSales { get; }

	void GatherAuctionItems(Empire empire);

	void SortAuctionItems();

	Order SellNext(Empire empire, ref List<AuctionInstruction> instructions);

	void PostDeserialization(BailiffDefinition bailiffDefinition);
}
