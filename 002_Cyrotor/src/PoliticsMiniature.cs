/*
 * Shows a politics symbol with a "+" prefix and a tooltip naming that politics and the target it
 * redirects to. EnglobingRadius gives the radius of the circle that encloses the element's
 * rectangle.
 */
using Cyrotor;
using UnityEngine;


public class PoliticsMiniature : GuiBehaviour
{
	public AgePrimitiveLabel Label;

	public AgeTooltip Tooltip;

	public AgeTransform RotatingFrame;

	public float EnglobingRadius
	{
		get
		{
			// This is half the diagonal, so a 30 × 40 box gives sqrt(900 + 1600) × 0.5 = 25.
			return Mathf.Sqrt(base.AgeTransform.Width * base.AgeTransform.Width + base.AgeTransform.Height * base.AgeTransform.Height) * 0.5f;
		}
	}

	public void Refresh(StaticString politicsName, StaticString targetPoliticsName)
	{
		GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(politicsName);
		this.Label.Text = "+" + guiPolitics.SymbolString;
		this.Label.TintColor = guiPolitics.Color;
		GuiPolitics targetGuiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(targetPoliticsName);
		// The tooltip gets the source title as the first argument and the target title as the
		// second.
		this.Tooltip.Content = Gui.Localize("%ElectionFinalVoteRedirectionDescription", new object[]
		{
			guiPolitics.Title,
			targetGuiPolitics.Title
		});
	}
}
