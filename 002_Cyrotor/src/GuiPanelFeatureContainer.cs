/*
 * A panel feature that exposes a list of nested feature parameters, which subclasses fill in. At
 * initialization it also looks up the tooltip description database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class GuiPanelFeatureContainer : GuiPanelFeature
{
	/// <summary>
	/// Reads the count again on every step, so entries added while the enumeration is running are
	/// also yielded.
	/// </summary>
	public override IEnumerable<GuiPanelFeature.SubPanelFeatureInfo> GetSubPanelFeaturesParams()
	{
		int i = 0;
		while (i < this.subPanelFeaturesParams.Count)
		{
			yield return this.subPanelFeaturesParams[i];
			i++;
		}
		yield break;
	}

	protected override void Initialize()
	{
        base.Initialize();
		this.tooltipDescriptionsDatabase = Databases.GetDatabase<GuiTooltipDescription>(false);
	}

	protected IDatabase<GuiTooltipDescription> tooltipDescriptionsDatabase;

	protected List<GuiPanelFeature.SubPanelFeatureInfo> subPanelFeaturesParams = new List<SubPanelFeatureInfo>();
}
