/*
 * Shows only those effects of the target whose descriptor type equals TypeToFilter.
 * GetFilteredDescriptors yields the matching descriptors, and the parser turns them into effect
 * lines using the provider's default class. The panel hides when no lines result; otherwise they
 * load into the mapper and the panel fits to them.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class PanelFeatureEffectsByType : GuiPanelFeature
{
	public AgePrimitiveLabel TitleLabel;

	public GuiEffectMapper EffectMapper;

	/// <summary>
	/// A descriptor is kept when its Type compared to this value with CompareTo gives 0.
	/// </summary>
	public string TypeToFilter;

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
			this.FailAndHide("Target '{0}' is not a IDescriptorEffectProvider.", new object[]
			{
				this.target
			});
			return;
		}
		List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		// No context tags are ignored and no simulation object is passed, unlike in
		// PanelFeatureEffects.
		simulationEffectParser.ParseSimulationDescriptors(this.GetFilteredDescriptors(descriptorEffectProvider), ref effectDescriptions, descriptorEffectProvider.DefaultClass, null, null, true, false, 0, 1f);
		if (effectDescriptions.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.EffectMapper.LoadEffects(effectDescriptions, true, false, true);
		base.AgeTransform.FitToLastVisibleChildVertically();
	}

	private IEnumerable<SimulationDescriptor> GetFilteredDescriptors(IDescriptorEffectProvider descriptorEffectProvider)
	{
		foreach (SimulationDescriptor simulationDescriptor in descriptorEffectProvider.GetDescriptors())
		{
			// As an iterator, this fetches and tests descriptors only while the parser enumerates
			// them.
			if (simulationDescriptor.Type.CompareTo(this.TypeToFilter) == 0)
			{
				yield return simulationDescriptor;
			}
		}
	}
}
