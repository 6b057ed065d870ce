/*
 * Lists the modifiers acting on one property of a simulation object, taken from an
 * ISimulationObjectPropertyProvider target, and sizes the panel around them.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureModifiers : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ISimulationObjectPropertyProvider simulationObjectPropertyProvider = this.target as ISimulationObjectPropertyProvider;
		if (simulationObjectPropertyProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a ISimulationObjectPropertyProvider.", new object[]
			{
				this.target
			});
			return;
		}
		List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		simulationEffectParser.ParseSimulationPropertyModifiers(simulationObjectPropertyProvider.SimulationObject, simulationObjectPropertyProvider.PropertyName, list, false);
		this.EffectMapper.LoadEffects(list, true, false, true);
		// The height is fitted to the last visible child, padded by 4 pixels times the upscale
		// factor, then raised to minimumHeight if still smaller. For example, content of 50 at
		// upscale 1 gives 54, and a minimumHeight of 60 lifts it to 60.
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height += 4f * AgeUtils.CurrentUpscaleFactor();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
	}

	public AgePrimitiveLabel TitleLabel;

	public GuiEffectMapper EffectMapper;
}
