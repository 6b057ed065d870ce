/*
 * Shows one entry of a transaction list. An entry with transactions shows its message
 * left-aligned, and an entry without any becomes a centered, capitalized turn header.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class TradableTransactionLine : GuiBehaviour
{
    public GuiTradableTransaction GuiTradableTransaction { get; private set; }
    public AgePrimitiveLabel MessageLabel;

    public void Bind(GuiTradableTransaction guiTradableTransaction)
    {
        this.GuiTradableTransaction = guiTradableTransaction;

        // TradableTransactions must not be null; a count of zero is what marks a turn header.
        if (this.GuiTradableTransaction.TradableTransactions.Count > 0)
        {
            MessageLabel.ForceCaps = false;
            MessageLabel.Alignement = AgeTextAnchor.MiddleLeft;
            MessageLabel.Text = GuiTradableTransaction.Message;
        }
        else
        {
            MessageLabel.ForceCaps = true;
            MessageLabel.Alignement = AgeTextAnchor.MiddleCenter;
            MessageLabel.Text = "[turn] " + GuiTradableTransaction.Turn;
        }
    }
}
