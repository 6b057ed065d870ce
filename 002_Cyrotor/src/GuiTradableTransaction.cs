/*
 * Groups one or more marketplace transactions into a single GUI row and builds its localized
 * message from their summed quantity and price. The first constructor takes one transaction and
 * resolves the buyer's display name once, using the anonymous title when asked to. The second
 * constructor makes a turn-counter entry that holds no transactions. Merge appends further
 * transactions, while type, currency and title keep coming from the first one.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;

public class GuiTradableTransaction : GuiWrapper
{
	private List<TradableTransaction> tradableTransactions = new List<TradableTransaction>();

	public GuiTradableTransaction(TradableTransaction tradableTransaction, bool isAnonymous) : base(tradableTransaction.ReferenceName)
	{
		this.tradableTransactions.Add(tradableTransaction);

		this.GuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(Gui.Game.Empires[tradableTransaction.EmpireIndex]);
		Gui.AssertNotNull(this.GuiEmpire);

		// Turn is stored one higher than the source turn, the same way in both constructors.
		this.Turn = tradableTransaction.Turn + 1;
		this.IsAnonymous = isAnonymous;

		// BuyersName is fixed here and never recomputed, since IsAnonymous and BuyersName have
		// private setters.
		this.BuyersName = this.IsAnonymous ? Gui.Localize("%MarketplaceScreenAnonymousTitle") : this.GuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
	}

	public GuiTradableTransaction(int turn) : base("TransactionTurnCounter")
	{
		this.Turn = turn + 1;
	}

	public int Turn { get; private set; }
	public GuiEmpire GuiEmpire { get; set; }
	public List<TradableTransaction> TradableTransactions
	{
		get
		{
			return this.tradableTransactions;
		}
	}
	public bool IsAnonymous { get; private set; }
	public TradableTransactionType TransactionType
	{
		get
		{
			if (this.tradableTransactions.Count > 0)
			{
				return this.tradableTransactions[0].TradableTransactionType;
			}
			// An empty list, as in a turn-counter entry, reports Buyout as its default type.
			return TradableTransactionType.Buyout;
		}
	}
	public string BuyersName { get; private set; }
	public string CurrencyName
	{
		get
		{
			if (this.tradableTransactions.Count > 0)
			{
				return this.tradableTransactions[0].CurrencyName;
			}
			return string.Empty;
		}
	}

	public float TotalQuantity
	{
		get
		{
			float totalQuantity = 0f;
			for (int i = 0; i < this.tradableTransactions.Count; i++)
			{
				totalQuantity += this.tradableTransactions[i].Quantity;
			}
			return totalQuantity;
		}
	}

	public float TotalPrice
	{
		get
		{
			float totalPrice = 0f;
			for (int i = 0; i < this.tradableTransactions.Count; i++)
			{
				totalPrice += this.tradableTransactions[i].Price;
			}
			return totalPrice;
		}
	}

	public string Message
	{
		get
		{
			if (this.tradableTransactions.Count > 0)
			{
				// The key is built from the enum name, for example
				// "%MarketplaceScreenTransactionBuyoutTitle", and takes five arguments in order:
				// buyer, quantity, tradable title, currency symbol and formatted price.
				return Gui.Localize("%MarketplaceScreenTransaction" + this.TransactionType.ToString() + "Title", 
					new object[]{this.BuyersName,
						this.TotalQuantity.ToString(), 
						this.TradableTitle, 
						Gui.GetSymbolString(this.CurrencyName, true, false), 
						Gui.FormatAmount(this.TotalPrice,true,false, false)});
			}
			return string.Empty;
		}
	}

	public string TradableTitle
	{
		get
		{
			// Falls back to the first transaction's reference name when the bound GUI element gave
			// no title.
			if (string.IsNullOrEmpty(this.Title) && this.tradableTransactions.Count > 0)
			{
				return this.tradableTransactions[0].ReferenceName;
			}
			return this.Title;
		}
	}

	public void Merge(TradableTransaction tradableTransaction)
	{
	  // Merged transactions add to TotalQuantity and TotalPrice, but TransactionType, CurrencyName
	  // and TradableTitle still read only the first entry.
	  this.tradableTransactions.Add(tradableTransaction);
	}
}
