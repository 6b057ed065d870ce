/*
 * Extends the framework panel feature with flags for separator, spacing, compact mode and image
 * display, plus property filters. It also records the transform height at initialization as a
 * minimum height. Subclasses override GetSubPanelFeaturesParams to list nested features; the
 * default yields nothing.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiPanelFeature : Cyrotor.Unity.Gui.GuiPanelFeature
{
	public virtual bool IsSeparator
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsSpacing
	{
		get
		{
			return false;
		}
	}

	public GuiPanelFeatureDescription.PropertyFilter[] PropertyFilters { get; set; }
	public virtual IEnumerable<SubPanelFeatureInfo> GetSubPanelFeaturesParams()
	{
		yield break;
	}

	public bool IsInCompactMode { get; set; }
	public bool DoNotHandleCompactMode { get; set; }
	public bool ShowImage { get; set; }
	/// <summary>
	/// Bundles what is needed to bind one nested panel feature: its tooltip description, the
	/// content string, the target and an optional context.
	/// </summary>
	public class SubPanelFeatureInfo
	{
		public SubPanelFeatureInfo(GuiTooltipDescription tooltipDescription, string content, object target, object context = null)
		{
			this.TooltipDescription = tooltipDescription;
			this.Content = content;
			this.Target = target;
			this.Context = context;
		}

		public GuiTooltipDescription TooltipDescription;
		public string Content;
		public object Target;
		public object Context;
	}


	protected override void Initialize()
	{
        base.Initialize();
		// minimumHeight starts at -1 and is replaced here by the height the transform has at
		// initialization.
		this.minimumHeight = base.AgeTransform.Height;
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Scales the stored minimum height by the high-definition factor and rounds it to a whole
		// pixel, so 23 scaled by 1.5 gives 35 (34.5 rounds to the even number).
		this.minimumHeight = Mathf.Round(this.minimumHeight * scale);
	}

	protected float minimumHeight = -1f;
}
