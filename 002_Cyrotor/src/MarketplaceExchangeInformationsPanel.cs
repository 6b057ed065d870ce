/*
 * Builds the marketplace transaction log from TradingManagementService. A turn row is added
 * whenever the turn changes between consecutive transactions. Transactions with the same turn,
 * type, buyer name, tradable title and currency are merged into one row. Another empire's name is
 * hidden unless the inspected empire owns the marketplace. The scroll view jumps to the bottom
 * when the row count changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class MarketplaceExchangeInformationsPanel : MarketplaceBasePanel
{
    public Transform TradableTransactionline;

    public AgeTransform TradableTransactionsTable;

    public AgeControlScrollView TradableTransactionsScrollView;

    public AgePrimitiveLabel NotOwnerLabel;

    private List<GuiTradableTransaction> guiTradableTransactions = new List<GuiTradableTransaction>();

    protected override void Refresh()
    {
        base.Refresh();
        // The previous row count decides afterwards whether the view scrolls down.
        int count = this.guiTradableTransactions.Count;
        this.guiTradableTransactions.Clear();
        int i = -1;
        foreach (TradableTransaction tradableTransaction in TradingManagementService.Target.TradableTransactions)
        {
            // Starts a turn row whenever a transaction's Turn differs from the previous one, so
            // rows are grouped only as far as the service lists transactions by turn.
            if (tradableTransaction.Turn != i)
            {
                i = tradableTransaction.Turn;
                this.guiTradableTransactions.Add(new GuiTradableTransaction(i));
            }
            // The name stays visible for the inspected empire's own transactions, and for all
            // transactions when the inspected empire owns the marketplace.
            bool hideEmpireName = tradableTransaction.EmpireIndex != base.InspectedGuiEmpire.Empire.Index && (TradingManagementService.Target.Owner == null || (TradingManagementService.Target.Owner != null && TradingManagementService.Target.Owner.Index != base.InspectedGuiEmpire.Empire.Index));
            GuiTradableTransaction guiTradableTransaction = new GuiTradableTransaction(tradableTransaction, hideEmpireName);
            bool isNewRow = true;
            for (int j = 0; j < this.guiTradableTransactions.Count; j++)
            {
                GuiTradableTransaction existingRow = this.guiTradableTransactions[j];
                // A transaction matching an existing row on all five fields is merged into that
                // row instead of adding a line.
                if (existingRow.Turn == guiTradableTransaction.Turn && existingRow.TransactionType == guiTradableTransaction.TransactionType && existingRow.BuyersName == guiTradableTransaction.BuyersName && existingRow.TradableTitle == guiTradableTransaction.TradableTitle && existingRow.CurrencyName == guiTradableTransaction.CurrencyName)
                {
                    isNewRow = false;
                    existingRow.Merge(tradableTransaction);
                }
            }
            if (isNewRow)
            {
                this.guiTradableTransactions.Add(guiTradableTransaction);
            }
        }
        // Enough lines are reserved first, so each row has a line to bind before the table is
        // arranged.
        this.TradableTransactionsTable.ReserveChildren(this.guiTradableTransactions.Count, this.TradableTransactionline, "TransactionLine");
        this.TradableTransactionsTable.RefreshChildrenIList<GuiTradableTransaction>(this.guiTradableTransactions, new AgeTransform.RefreshTableItem<GuiTradableTransaction>(this.RefreshTradableTransactionLine));
        this.TradableTransactionsTable.ArrangeChildren(false);
        if (count != this.guiTradableTransactions.Count)
        {
            this.TradableTransactionsScrollView.ResetDown();
        }
    }

    /// <summary>
    /// Table items without a TradableTransactionLine component are left unchanged.
    /// </summary>
    private void RefreshTradableTransactionLine(AgeTransform tableItem, GuiTradableTransaction guiTradableTransaction, int index)
    {
        TradableTransactionLine tradableTransactionLine = tableItem.GetComponent<TradableTransactionLine>();
        if (tradableTransactionLine != null)
        {
            tradableTransactionLine.Bind(guiTradableTransaction);
        }
    }
}
