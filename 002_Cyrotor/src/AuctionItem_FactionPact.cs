/*
 * Auction item wrapping a faction pact and its score. Items order by score, and equal scores order
 * by the GUID of each pact's empire, so ties still get a fixed order.
 */
using System;

public class AuctionItem_FactionPact : IAuctionItem
	{
		public DiplomaticFactionPactEffect FactionPact { get; set; }
		public float Score { get; set; }

		public AuctionItem_FactionPact(DiplomaticFactionPactEffect factionPact, float score)
		{
			this.FactionPact = factionPact;
			this.Score = score;
		}

		public int CompareTo(IAuctionItem item)
		{
			int comparison = this.Score.CompareTo(item.Score);
			if (comparison == 0)
			{
				AuctionItem_FactionPact auctionItem_FactionPact = (object)item as AuctionItem_FactionPact;
				comparison = this.FactionPact.Empire.GUID.CompareTo(auctionItem_FactionPact.FactionPact.Empire.GUID);
			}
			return comparison;
		}
	}
