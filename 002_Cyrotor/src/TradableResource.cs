/*
 * Represents a stack of one named resource on the market, keeping its trade counters as simulation
 * properties rather than fields. AddQuantity records stock added to the market as sold and stock
 * removed as bought, and resets the matching turns-since counter. EndTurn copies this turn's
 * counters into last turn's, resets or ages them, and then applies the per-turn stock change
 * through AddQuantity. GetValue quotes multi-unit trades by stepping those counters one unit at a
 * time, then restores them. Listings stack only when category and resource name match, and a
 * bought stack is not disposed.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;

public class TradableResource : Tradable
{
	public TradableResource(ulong uid, int quantity, TradableResourceDefinition tradableDefinition, StaticString resourceName) : base(uid, quantity, tradableDefinition)
	{
		this.ResourceName = resourceName;
		// A new stack records its whole starting quantity as sold this turn.
		this.QuantitySoldThisTurn = quantity;
	}

	protected TradableResource()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.ResourceName = serializer.SerializeElement<StaticString>("ResourceName", this.ResourceName);
	}

	/// <summary>
	/// The integer properties cast the float simulation value to int, which truncates toward zero,
	/// so 2.9 reads as 2.
	/// </summary>
	public int StockIncreasePerTurn
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.TradableResource.StockIncreasePerTurn);
		}
	}

	public int QuantityBoughtThisTurn
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.TradableResource.QuantityBoughtThisTurn);
		}
		set
		{
			base.SetPropertyBaseValue(SimulationProperties.TradableResource.QuantityBoughtThisTurn, (float)value);
		}
	}

	public int QuantitySoldThisTurn
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.TradableResource.QuantitySoldThisTurn);
		}
		set
		{
			base.SetPropertyBaseValue(SimulationProperties.TradableResource.QuantitySoldThisTurn, (float)value);
		}
	}

	public int QuantityBoughtLastTurn
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.TradableResource.QuantityBoughtLastTurn);
		}
		set
		{
			base.SetPropertyBaseValue(SimulationProperties.TradableResource.QuantityBoughtLastTurn, (float)value);
		}
	}

	public int QuantitySoldLastTurn
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.TradableResource.QuantitySoldLastTurn);
		}
		set
		{
			base.SetPropertyBaseValue(SimulationProperties.TradableResource.QuantitySoldLastTurn, (float)value);
		}
	}

	public int TurnsSinceLastTimeBought
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.TradableResource.TurnsSinceLastTimeBought);
		}
		set
		{
			base.SetPropertyBaseValue(SimulationProperties.TradableResource.TurnsSinceLastTimeBought, (float)value);
		}
	}

	public int TurnsSinceLastTimeSold
	{
		get
		{
			return (int)base.GetPropertyValue(SimulationProperties.TradableResource.TurnsSinceLastTimeSold);
		}
		set
		{
			base.SetPropertyBaseValue(SimulationProperties.TradableResource.TurnsSinceLastTimeSold, (float)value);
		}
	}

	public float ChancesToRefill
	{
		get
		{
			return base.GetPropertyValue(SimulationProperties.TradableResource.ChancesToRefill);
		}
	}

	public override float GetValue(TradableTransactionType transactionType, int quantity)
	{
		// One unit costs the current Value. If the category or subcategory can't be found, the
		// price is linear, Value times quantity.
		if (quantity == 1)
		{
			return this.Value;
		}
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		TradableCategory tradableCategory;
		if (!tradingManagementService.TryGetTradableCategory(this.Category.Name, out tradableCategory))
		{
			return this.Value * quantity;
		}
		TradableSubCategory tradableSubCategory;
		if (!tradingManagementService.TryGetTradableSubCategory(this.SubCategory.Name, out tradableSubCategory))
		{
			return this.Value * quantity;
		}
		// Buying 3 units first adds the current Value. For each further unit it marks one more
		// unit bought, takes one from stock, refreshes the category and adds the new Value, so the
		// total is the sum of three successively recalculated prices.
		float totalValue = this.Value;
		int initialQuantity = this.Quantity;
		if (transactionType == TradableTransactionType.Buy)
		{
			int turnsSinceLastTimeBought = this.TurnsSinceLastTimeBought;
			int quantityBoughtThisTurn = this.QuantityBoughtThisTurn;
			int subCategoryTurnsSinceLastTimeBought = tradableSubCategory.TurnsSinceLastTimeBought;
			int subCategoryQuantityBoughtThisTurn = tradableSubCategory.QuantityBoughtThisTurn;
			for (int i = 1; i < quantity; i++)
			{
				this.TurnsSinceLastTimeBought = 0;
				this.QuantityBoughtThisTurn++;
				this.Quantity--;
				tradableSubCategory.TurnsSinceLastTimeBought = 0;
				tradableSubCategory.QuantityBoughtThisTurn++;
				tradableCategory.Refresh(true);
				totalValue += this.Value;
			}
			// The saved counters are written back so a quote leaves no trace.
			this.TurnsSinceLastTimeBought = turnsSinceLastTimeBought;
			this.QuantityBoughtThisTurn = quantityBoughtThisTurn;
			tradableSubCategory.TurnsSinceLastTimeBought = subCategoryTurnsSinceLastTimeBought;
			tradableSubCategory.QuantityBoughtThisTurn = subCategoryQuantityBoughtThisTurn;
		}
		else
		{
			int turnsSinceLastTimeSold = this.TurnsSinceLastTimeSold;
			int quantitySoldThisTurn = this.QuantitySoldThisTurn;
			int subCategoryTurnsSinceLastTimeSold = tradableSubCategory.TurnsSinceLastTimeSold;
			int subCategoryQuantitySoldThisTurn = tradableSubCategory.QuantitySoldThisTurn;
			for (int j = 1; j < quantity; j++)
			{
				this.TurnsSinceLastTimeSold = 0;
				this.QuantitySoldThisTurn++;
				// A sale adds each unit to stock instead of removing it.
				this.Quantity++;
				tradableSubCategory.TurnsSinceLastTimeSold = 0;
				tradableSubCategory.QuantitySoldThisTurn++;
				tradableCategory.Refresh(true);
				totalValue += this.Value;
			}
			this.TurnsSinceLastTimeSold = turnsSinceLastTimeSold;
			this.QuantitySoldThisTurn = quantitySoldThisTurn;
			tradableSubCategory.TurnsSinceLastTimeSold = subCategoryTurnsSinceLastTimeSold;
			tradableSubCategory.QuantitySoldThisTurn = subCategoryQuantitySoldThisTurn;
		}
		// Quantity is restored after either branch, and the category is refreshed once more so
		// Value is recomputed from the restored state.
		this.Quantity = initialQuantity;
		tradableCategory.Refresh(true);
		return totalValue;
	}

	public StaticString ResourceName { get; set; }

	public override bool DisposeWhenBought
	{
		get
		{
			return false;
		}
	}

	public override void InitializeValue()
	{
		float baseValue = this.Definition.GetTradableBaseValue(this.ResourceName);
		this.BaseValue = baseValue;
		if (this.ValueLastTurn <= 0f)
		{
			this.ValueLastTurn = baseValue;
		}
		this.Refresh(false);
	}

	public override void EndTurn(int turn)
	{
		base.EndTurn(turn);
		// Last turn's counters are copied before this turn's are cleared. A counter is reset only
		// when it is nonzero; otherwise the matching turns-since count grows by one.
		this.QuantityBoughtLastTurn = this.QuantityBoughtThisTurn;
		this.QuantitySoldLastTurn = this.QuantitySoldThisTurn;
		if (this.QuantityBoughtThisTurn > 0)
		{
			this.QuantityBoughtThisTurn = 0;
		}
		else
		{
			this.TurnsSinceLastTimeBought++;
		}
		if (this.QuantitySoldThisTurn > 0)
		{
			this.QuantitySoldThisTurn = 0;
		}
		else
		{
			this.TurnsSinceLastTimeSold++;
		}
		// This runs after the reset, so the stock change counts toward the new turn's sold or
		// bought totals.
		if (this.StockIncreasePerTurn > 0)
		{
			this.AddQuantity(this.StockIncreasePerTurn);
		}
		else if (this.StockIncreasePerTurn < 0)
		{
			// A drain removes at most what is in stock: 5 in stock with a change of -8 removes 5.
			int addedQuantity = Math.Min(this.Quantity, -this.StockIncreasePerTurn);
			this.AddQuantity(-addedQuantity);
		}
	}

	public override void AddQuantity(int addedQuantity)
	{
		// A positive change counts as sold to the market and a negative one as bought from it.
		// Zero falls into the bought branch, adding nothing but resetting
		// TurnsSinceLastTimeBought.
		if (addedQuantity > 0)
		{
			this.QuantitySoldThisTurn += addedQuantity;
			this.TurnsSinceLastTimeSold = 0;
		}
		else
		{
			this.QuantityBoughtThisTurn -= addedQuantity;
			this.TurnsSinceLastTimeBought = 0;
		}
		base.AddQuantity(addedQuantity);
	}

	public override bool TryAllocateTo(Empire empire, int quantity, GameEntityGUID generatedGUID, NodePosition contextPosition)
	{
		// The quantity leaves the stack, and is counted as bought, before the empire's treasury is
		// asked for the transfer.
		this.AddQuantity(-quantity);
		DepartmentOfTheTreasury departmentOfTheTreasury;
		return (departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>()) != null && departmentOfTheTreasury.TryTransferResources(empire, this.ResourceName, quantity);
	}

	public override string GetReferenceName()
	{
		return this.ResourceName;
	}

	public override bool CanStack(Tradable other)
	{
		TradableResource tradableResource = other as TradableResource;
		// Stacking needs another TradableResource with the same category name and the same
		// resource name.
		return !(tradableResource == null) && tradableResource.Category.Name == this.Category.Name && !(tradableResource.ResourceName != this.ResourceName);
	}
}
