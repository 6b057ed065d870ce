/*
 * Payload of a trading company change: the action taken and the company affected, both set only in
 * the constructor.
 */
using System;

public class TradingCompanyRepositoryChangeEventArgs : EventArgs
{
	public TradingCompanyRepositoryChangeEventArgs(TradingCompanyRepositoryChangeAction action, TradingCompany tradingCompany)
	{
		this.Action = action;
		this.TradingCompany = tradingCompany;
	}

	public TradingCompanyRepositoryChangeAction Action { get; private set; }

	public TradingCompany TradingCompany { get; private set; }
}
