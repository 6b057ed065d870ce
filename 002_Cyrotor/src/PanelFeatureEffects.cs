/*
 * Parses the target's descriptor effects into effect lines, optionally filters them by property
 * name, and shows them in an effect mapper under an optional title. The context may be a
 * SimulationObject or a SimulationObjectWrapper, and either one is passed to the parser. The panel
 * hides when the target is not an IDescriptorEffectProvider or when parsing yields no effects.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class PanelFeatureEffects : GuiPanelFeature
{
	public AgePrimitiveLabel TitleLabel;

	public GuiEffectMapper EffectMapper;

	/// <summary>
	/// Passed to LoadEffects as its last argument, where the other effect panels in this set pass
	/// true.
	/// </summary>
	public bool OrderByValue = true;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IDescriptorEffectProvider descriptorEffectProvider = this.target as IDescriptorEffectProvider;
		if (descriptorEffectProvider == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Any other context, or none, leaves simulationObject null for the parser.
		SimulationObject simulationObject = this.context as SimulationObject;
		if (simulationObject == null)
		{
			SimulationObjectWrapper simulationObjectWrapper = this.context as SimulationObjectWrapper;
			if (simulationObjectWrapper != null)
			{
				simulationObject = simulationObjectWrapper.SimulationObject;
			}
		}
		List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		simulationEffectParser.ParseDescriptorEffectProvider(descriptorEffectProvider, ref effectDescriptions, simulationObject, false, false);
		if (effectDescriptions.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// With filters set, only effects whose target property matches one of their property names
		// are kept; an empty result after filtering is still loaded.
		if (this.PropertyFilters != null && this.PropertyFilters.Length > 0)
		{
			// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
			for (int i = effectDescriptions.Count - 1; i >= 0; i--)
			{
				bool matchesFilter = false;
				for (int j = 0; j < this.PropertyFilters.Length; j++)
				{
					if (effectDescriptions[i].TargetPropertyName == this.PropertyFilters[j].PropertyName)
					{
						matchesFilter = true;
						break;
					}
				}
				if (!matchesFilter)
				{
					effectDescriptions.RemoveAt(i);
				}
			}
		}
		if (this.TitleLabel != null)
		{
			// The table margin is the title's Y plus its height plus 2 scaled pixels.
			this.EffectMapper.EffectLinesTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
		}
		this.EffectMapper.LoadEffects(effectDescriptions, true, false, this.OrderByValue);
		base.AgeTransform.FitToLastVisibleChildVertically();
	}
}
