/// <summary>
/// Shows the target's preformatted amount string in one label, and hides the panel when that string
/// is null or empty. When text is shown, the label's extents are recomputed before the panel
/// arranges its children, so the layout uses the new text size.
/// </summary>
public class PanelFeatureAmount : GuiPanelFeature
{
	public AgePrimitiveLabel AmountLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IAmountProvider amountProvider = this.target as IAmountProvider;
		if (amountProvider == null)
		{
			this.FailAndHide("AmountProvider provider is null.", new object[0]);
			return;
		}
		base.AgeTransform.Visible = !string.IsNullOrEmpty(amountProvider.FormattedAmount);
		if (base.AgeTransform.Visible)
		{
			this.AmountLabel.Text = amountProvider.FormattedAmount;
			this.AmountLabel.AgeTransform.ComputeExtents(0f, 0f);
			base.AgeTransform.ArrangeChildren(false);
		}
	}
}
