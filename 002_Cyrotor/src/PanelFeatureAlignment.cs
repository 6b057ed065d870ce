/*
 * Shows the localized name of the target's diplomatic alignment, tinted with that alignment's
 * color. The panel hides when the target has no alignment, when the alignment is Neutral, or when
 * no gui element exists for it.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureAlignment : GuiPanelFeature
{
	public AgePrimitiveLabel ValueLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IAlignmentProvider alignmentProvider = this.target as IAlignmentProvider;
		if (alignmentProvider == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		if (alignmentProvider.Alignment == DiplomaticTermAlignment.Neutral)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// The element key is "Alignment" followed by the value's name, so each non-neutral value
		// needs a matching element to be shown.
		ExtendedGuiElement guiElement = Gui.GetExtendedGuiElement("Alignment" + alignmentProvider.Alignment);
		if (guiElement == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		base.AgeTransform.Visible = true;
		this.ValueLabel.Text = Gui.Localize(guiElement.Title);
		this.ValueLabel.TintColor = guiElement.Color;
	}
}
