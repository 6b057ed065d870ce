/*
 * Lists a law's upkeep effects. The target's upkeep descriptors are parsed into effect
 * descriptions, and the effect mapper draws them under the title. When the target also implements
 * IDescriptorEffectProviderExtended, its IgnoreContextTags go to the parser; otherwise null is
 * passed. An empty result shows the no-upkeep label instead, and the panel height is fitted last
 * so that it covers either case.
 */
using System.Collections.Generic;

public class PanelFeatureLawUpkeep : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		ILawUpkeepProvider lawUpkeepProvider = target as ILawUpkeepProvider;
		if (lawUpkeepProvider == null)
		{
			this.FailAndHide("PanelFeatureLawUpkeep expects target ILawUpkeepProvider. Got {0}", new object[]
			{
				target.GetType()
			});
			return;
		}
		IDescriptorEffectProviderExtended descriptorEffectProviderExtended = this.target as IDescriptorEffectProviderExtended;
		Cyrotor.Tags ignoreContextTags = (descriptorEffectProviderExtended == null) ? null : descriptorEffectProviderExtended.IgnoreContextTags;
		List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		simulationEffectParser.ParseSimulationDescriptors(lawUpkeepProvider.GetUpkeepDescriptors(), ref list, lawUpkeepProvider.DefaultClass, ignoreContextTags, null, true, false, 0, 1f);
		if (null != this.TitleLabel)
		{
			// Places the effect table just below the title. For example, a title at Y 10 with
			// height 20 and an upscale factor of 1.5 gives a top margin of 10 + 20 + 3 = 33.
			this.EffectMapper.EffectLinesTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
		}
		this.NoUpkeepLabel.Visible = (list.Count == 0);
		this.EffectMapper.LoadEffects(list, true, false, true);
		base.AgeTransform.FitToLastVisibleChildVertically();
	}

	public AgePrimitiveLabel TitleLabel;

	public GuiEffectMapper EffectMapper;

	public AgePrimitiveLabel NoUpkeepLabel;
}
