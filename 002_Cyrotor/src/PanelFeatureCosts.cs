/*
 * Shows the target's final cost string for the given cost context, with a turn count added when
 * one applies. Bind needs an IFinalCostsProvider target and an ICostResolutionContext context, and
 * hides when the cost string is empty. Remaining turns come from
 * PanelFeatureRemainingTurnsCostProvider.ComputeTurns. When a cost line is assigned, the label is
 * first sized to its content and then the line is sized around it.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PanelFeatureCosts : GuiPanelFeature
{
	public const float CostLineMinimalHeight = 20f;

	public AgeTransform CostLine;

	public AgePrimitiveLabel CostsLabel;

	/// <summary>
	/// Placeholder 0 is the cost text and placeholder 1 the turn count, followed by the
	/// [turnColored] tag.
	/// </summary>
	public static string CostWithTurnsFormat = "{0} ({1}[turnColored])";

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		if (context == null)
		{
			this.FailAndHide("Context is null.", new object[0]);
			return;
		}
		IFinalCostsProvider finalCostsProvider = this.target as IFinalCostsProvider;
		if (finalCostsProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IFinalCostsProvider.", new object[]
			{
				this.target
			});
			return;
		}
		ICostResolutionContext costResolutionContext = this.context as ICostResolutionContext;
		if (costResolutionContext == null)
		{
			this.FailAndHide("Context '{0}' is not a ICostResolutionContext.", new object[]
			{
				this.context
			});
			return;
		}
		string finalCostsString = finalCostsProvider.GetFinalCostsString(costResolutionContext);
		if (string.IsNullOrEmpty(finalCostsString))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		int remainingTurns = PanelFeatureRemainingTurnsCostProvider.ComputeTurns(context, this.target as ICostProvider, this.context as ICostResolutionContext, this.target as IPrerequisiteProvider, this.target as IMetaPrerequisiteProvider);
		base.AgeTransform.Visible = true;
		this.CostsLabel.Text = string.Empty;
		// The label starts detached from the bottom and growing with its text, so its height
		// matches the content before the cost line is measured.
		this.CostsLabel.AgeTransform.AttachBottom = false;
		this.CostsLabel.AdjustHeightToContent = true;
		// Counts above 1000 or at most 0 show the cost alone; 1 to 1000 use the format, e.g. 5
		// turns gives "<costs> (5[turnColored])".
		if (remainingTurns > 1000)
		{
			this.CostsLabel.Text = finalCostsString;
		}
		else if (remainingTurns <= 0)
		{
			this.CostsLabel.Text = finalCostsString;
		}
		else
		{
			this.CostsLabel.Text = string.Format(PanelFeatureCosts.CostWithTurnsFormat, finalCostsString, remainingTurns.ToString());
		}
		if (this.CostLine != null)
		{
			// A single text line is centered vertically; more lines are anchored to the top.
			this.CostsLabel.Alignement = ((this.CostsLabel.TextLines.Count <= 1) ? AgeTextAnchor.MiddleLeft : AgeTextAnchor.UpperLeft);
			// Line height is the label height plus both margins, e.g. 32 + 4 + 4 = 40.
			this.CostLine.Height = this.CostsLabel.AgeTransform.Height + this.CostsLabel.AgeTransform.PixelMarginTop + this.CostsLabel.AgeTransform.PixelMarginBottom;
			// After measuring, the label is pinned to the bottom again and stops resizing with its
			// content.
			this.CostsLabel.AgeTransform.AttachBottom = true;
			this.CostsLabel.AdjustHeightToContent = false;
			// Below 20 pixels times the upscale factor (30 at a factor of 1.5), the line height is
			// replaced by minimumHeight.
			if (this.CostLine.Height < PanelFeatureCosts.CostLineMinimalHeight * AgeUtils.CurrentUpscaleFactor())
			{
				this.CostLine.Height = this.minimumHeight;
			}
		}
		base.AgeTransform.ArrangeChildren(false);
	}
}
