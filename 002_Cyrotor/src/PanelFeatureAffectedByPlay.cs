/*
 * Names the plays that affect the bound target in one label, then sizes the panel around that
 * label. Bind stops through FailAndHide for a null target or one that is not an
 * IAffectingPlaysProvider. It hides the panel when there are no play names, and otherwise picks a
 * one-name or two-name localized template by count.
 */
using Cyrotor;
using UnityEngine;

public class PanelFeatureAffectedByPlay : GuiPanelFeature
{
	public AgePrimitiveLabel Label;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IAffectingPlaysProvider affectingPlaysProvider = this.target as IAffectingPlaysProvider;
		if (affectingPlaysProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IEncounterPlaysProvider.", new object[]
			{
				this.target
			});
			return;
		}
		if (affectingPlaysProvider.AffectingPlayNames == null || affectingPlaysProvider.AffectingPlayNames.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		else if (affectingPlaysProvider.AffectingPlayNames.Count == 1)
		{
			this.Label.Text = Gui.Localize("%PanelFeatureAffectedByOnePlayDescription", new object[]
			{
				Gui.GetLocalizedTitle(affectingPlaysProvider.AffectingPlayNames[0])
			});
		}
		else
		{
			// Any count of two or more uses the two-name template, so names after the second never
			// reach the text.
			this.Label.Text = Gui.Localize("%PanelFeatureAffectedByTwoPlaysDescription", new object[]
			{
				Gui.GetLocalizedTitle(affectingPlaysProvider.AffectingPlayNames[0]),
				Gui.GetLocalizedTitle(affectingPlaysProvider.AffectingPlayNames[1])
			});
		}
		// Panel height is the label height plus its top margin counted twice, e.g. 30 + 2 × 4 =
		// 38, and the next line keeps it no lower than minimumHeight.
		base.AgeTransform.Height = this.Label.AgeTransform.Height + 2f * this.Label.AgeTransform.PixelMarginTop;
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}
}
