/*
 * Shows the target's description in one label and sizes the panel to it, or hides the panel when
 * the description is null or empty.
 */
using UnityEngine;

public class PanelFeatureDescription : GuiPanelFeature
{
	public AgePrimitiveLabel DescriptionLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IDescriptionProvider descriptionProvider = this.target as IDescriptionProvider;
		if (descriptionProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IDescriptionProvider.", new object[]
			{
				this.target
			});
			return;
		}
		if (string.IsNullOrEmpty(descriptionProvider.Description))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.DescriptionLabel.Text = descriptionProvider.Description;
		// Height is the label height plus twice its top margin, e.g. 40 + 2 × 5 = 50, and is then
		// raised to minimumHeight if smaller.
		base.AgeTransform.Height = this.DescriptionLabel.AgeTransform.Height + 2f * this.DescriptionLabel.AgeTransform.PixelMarginTop;
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}
}
