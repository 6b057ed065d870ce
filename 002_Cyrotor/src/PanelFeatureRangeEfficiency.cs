/*
 * Lists range efficiencies for a target implementing IRangeEfficiencyProvider, one prefab row per
 * dictionary entry, each showing the key's icon and title and its value.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureRangeEfficiency : GuiPanelFeature
{
	public Transform RangeEfficiencyPrefab;

	public AgeTransform RangesTable;

	public PanelFeatureRangeEfficiency()
	{
	}

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IRangeEfficiencyProvider rangeEfficiencyProvider = this.target as IRangeEfficiencyProvider;
		// A non-null target without this interface skips the table but still reaches
		// ArrangeChildren below.
		if (rangeEfficiencyProvider != null)
		{
			Dictionary<StaticString, float> rangeEfficiencies = rangeEfficiencyProvider.GetRangeEfficiencies();
			// A null or empty dictionary hides the panel.
			if (rangeEfficiencies == null || rangeEfficiencies.Count == 0)
			{
				base.AgeTransform.Visible = false;
				return;
			}
			// Rows are reserved from the prefab to match the entry count before
			// RefreshRangeEfficiency is called for each entry.
			this.RangesTable.ReserveChildren(rangeEfficiencies.Count, this.RangeEfficiencyPrefab, "Range");
			this.RangesTable.RefreshChildrenIDictionary<StaticString, float>(rangeEfficiencies, new AgeTransform.RefreshTableItem<KeyValuePair<StaticString, float>>(this.RefreshRangeEfficiency));
		}
		base.AgeTransform.ArrangeChildren(false);
	}

	private void RefreshRangeEfficiency(AgeTransform item, KeyValuePair<StaticString, float> kvp, int index)
	{
		RangeEfficiencyItem component = item.GetComponent<RangeEfficiencyItem>();
		// The dictionary key serves as both the texture key and the title key.
		component.Icon.Image = Gui.GetTexture(kvp.Key, Gui.ImageSize.Medium, null);
		component.Title.Text = Gui.GetTitle(kvp.Key);
		component.Efficiency.Text = kvp.Value.ToString(0, true, false);
	}
}
