/*
 * Auction item for a salable amount of one resource. Items order by score, then by salable amount,
 * with strategic resources ranking higher on equal scores.
 */
using System;

public class AuctionItem_Resource : IAuctionItem
	{
		public ResourceDefinition ResourceDefinition { get; set; }
		public float SalableAmount { get; set; }
		public float Score { get; set; }

		public AuctionItem_Resource(ResourceDefinition resourceDefinition, float score, float salableAmount)
		{
			this.Score = score;
			this.ResourceDefinition = resourceDefinition;
			this.SalableAmount = salableAmount;
		}

		public int CompareTo(IAuctionItem auctionItem)
		{
			int comparison = this.Score.CompareTo(auctionItem.Score);
			if (comparison == 0)
			{
				AuctionItem_Resource otherResource = (object)auctionItem as AuctionItem_Resource;
				if (otherResource != null)
				{
					comparison = this.SalableAmount.CompareTo(otherResource.SalableAmount);
					// A difference in type overrides the amount result. With equal scores, a
					// strategic amount of 5 against a non-strategic amount of 10 gives 1 instead
					// of -1. When types differ and neither is strategic, the amount result stands.
					if (this.ResourceDefinition.ResourceType != otherResource.ResourceDefinition.ResourceType)
					{
						if (this.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
						{
							comparison = 1;
						}
						else if (otherResource.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
						{
							comparison = -1;
						}
					}
				}
			}
			return comparison;
		}
	}
