/*
 * Event arguments that carry one transaction, which is set once in the constructor.
 */
using System;

public class TradableTransactionCompleteEventArgs : EventArgs
{
	public TradableTransaction Transaction { get; private set; }

	public TradableTransactionCompleteEventArgs(TradableTransaction tradableTransaction)
	{
		this.Transaction = tradableTransaction;
	}
}
