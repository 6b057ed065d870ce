/*
 * Turns the target's assimilation descriptors into effect lines and shows them in an effect mapper
 * under an optional title. Bind parses the descriptors with the provider's default class and hides
 * the panel when parsing yields nothing. It then moves the effect table below the title, loads the
 * effects and fits the panel to its last visible child.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureAssimilationEffects : GuiPanelFeature
{
	public AgePrimitiveLabel TitleLabel;

	public GuiEffectMapper EffectMapper;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IAssimilationEffectsProvider assimilationEffectsProvider = this.target as IAssimilationEffectsProvider;
		if (assimilationEffectsProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IDescriptorEffectProvider.", new object[]
			{
				this.target
			});
			return;
		}
		IDescriptorEffectProviderExtended descriptorEffectProviderExtended = this.target as IDescriptorEffectProviderExtended;
		// Context tags to ignore come only from targets that also implement
		// IDescriptorEffectProviderExtended; other targets pass null.
		Tags ignoreTags = (descriptorEffectProviderExtended != null) ? descriptorEffectProviderExtended.IgnoreContextTags : null;
		List<SimulationEffect.EffectDescription> list = new List<SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		simulationEffectParser.ParseSimulationDescriptors(assimilationEffectsProvider.GetAssimilationDescriptors(), ref list, assimilationEffectsProvider.DefaultClass, ignoreTags, null, true, false, 0, 1f);
		if (list.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		if (null != this.TitleLabel)
		{
			// Places the effect table just under the title with a gap of 2 scaled pixels, e.g. a
			// title at Y 10 with height 20 and an upscale factor of 1.5 gives a margin of 33.
			this.EffectMapper.EffectLinesTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
		}
		this.EffectMapper.LoadEffects(list, true, false, true);
		base.AgeTransform.FitToLastVisibleChildVertically();
	}
}
