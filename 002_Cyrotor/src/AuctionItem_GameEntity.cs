/*
 * Auction item wrapping any game entity and its score. Items order by score; ties are broken by
 * entity GUID when the other item is also a game entity, and otherwise compare as equal.
 */
using System;

public class AuctionItem_GameEntity : IAuctionItem
	{
		public IGameEntity GameEntity { get; set; }
		public GameEntityGUID ItemGuid
		{
			get
			{
				return this.GameEntity.GUID;
			}
		}
		public float Score { get; set; }

		public AuctionItem_GameEntity(IGameEntity gameEntity, float score)
		{
			this.GameEntity = gameEntity;
			this.Score = score;
		}

		public int CompareTo(IAuctionItem item)
		{
			int comparison = this.Score.CompareTo(item.Score);
			if (comparison == 0 && item is AuctionItem_GameEntity)
			{
				comparison = this.ItemGuid.CompareTo((item as AuctionItem_GameEntity).ItemGuid);
			}
			return comparison;
		}
	}
