/// <summary>
/// Shows how many resource deposits and how much resource quantity are exploited out of the totals.
/// The target must implement both IResourceDepositInfoProvider and ISymbolProvider; a null target,
/// or one missing either interface, fails and hides the panel.
/// </summary>
public class PanelFeatureResourceDepositInfo : GuiPanelFeature
{
    public AgePrimitiveLabel SystemCountLabel;

    public AgePrimitiveLabel QuantityLabel;

    public PanelFeatureResourceDepositInfo()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        IResourceDepositInfoProvider depositInfoProvider = this.target as IResourceDepositInfoProvider;
        if (depositInfoProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a IResourceDepositInfoProvider.", new object[] { this.target });
            return;
        }
        ISymbolProvider symbolProvider = this.target as ISymbolProvider;
        if (symbolProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a ISymbolProvider.", new object[] { this.target });
            return;
        }
        // Both lines pass the exploited value, the total value and the symbol string to their
        // localized formats, so the symbol follows the provider rather than a fixed resource.
        this.SystemCountLabel.Text = Gui.Localize("%PanelFeatureResourceDepositOwnedCountFormat", new object[] { depositInfoProvider.ExploitedDepositCount, depositInfoProvider.TotalDepositCount, symbolProvider.SymbolString });
        this.QuantityLabel.Text = Gui.Localize("%PanelFeatureResourceDepositOwnedQuantityFormat", new object[] { depositInfoProvider.ExploitedResourceQuantity, depositInfoProvider.TotalResourceQuantity, symbolProvider.SymbolString });
    }
}
