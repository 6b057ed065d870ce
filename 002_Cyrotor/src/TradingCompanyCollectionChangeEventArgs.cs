/*
 * Event data pairing a trading company with the collection change action applied to it.
 */
using System;

public class TradingCompanyCollectionChangeEventArgs : EventArgs
{

    public TradingCompanyCollectionChangeEventArgs(TradingCompanyCollectionChangeAction action, TradingCompany tradingCompany)
    {
        this.Action = action;
        this.TradingCompany = tradingCompany;
    }

    public TradingCompanyCollectionChangeAction Action { get; private set; }

    public TradingCompany TradingCompany { get; private set; }
}
