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

		/// <summary>
		/// On equal score, the larger salable amount ranks higher. A strategic resource, however,
		/// outranks a non-strategic one whatever the amounts.
		/// </summary>
		public int CompareTo(IAuctionItem auctionItem)
		{
			int num = this.Score.CompareTo(auctionItem.Score);
			if (num == 0)
			{
				AuctionItem_Resource auctionItem_Resource = (object)auctionItem as AuctionItem_Resource;
				if (auctionItem_Resource != null)
				{
					num = this.SalableAmount.CompareTo(auctionItem_Resource.SalableAmount);
					// When the types differ, this check overrides the amount comparison above.
					if (this.ResourceDefinition.ResourceType != auctionItem_Resource.ResourceDefinition.ResourceType)
					{
						if (this.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
						{
							num = 1;
						}
						else if (auctionItem_Resource.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
						{
							num = -1;
						}
					}
				}
			}
			return num;
		}
	}
