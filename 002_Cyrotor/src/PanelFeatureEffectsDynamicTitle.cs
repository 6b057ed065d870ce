/*
 * Extends PanelFeatureEffects with a title taken from the target. After the base class binds the
 * effects, the title label gets the localized EffectsTitle and the effect table moves below it.
 * The panel hides when the target provides no dynamic title.
 */
using UnityEngine;

public class PanelFeatureEffectsDynamicTitle : PanelFeatureEffects
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		IDescriptorEffectProviderDynamicTitle descriptorEffectProviderDynamicTitle = this.target as IDescriptorEffectProviderDynamicTitle;
		if (descriptorEffectProviderDynamicTitle == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.TitleLabel.Text = Gui.Localize(descriptorEffectProviderDynamicTitle.EffectsTitle);
		if (this.TitleLabel != null)
		{
			this.EffectMapper.EffectLinesTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
		}
	}
}
