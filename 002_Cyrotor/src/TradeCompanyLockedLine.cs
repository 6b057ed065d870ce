/*
 * Shows a percentage gauge for a locked trading company line: the filled part and the background
 * meet at the given fraction, and the highlight target is registered only while the gauge group is
 * visible.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TradeCompanyLockedLine : GuiBehaviour
{
	public void Refresh(float percentage, bool forcePercentageVisible)
	{
		if (forcePercentageVisible || percentage > 0f)
		{
			this.SetGaugeVisible(true);
			// The fraction becomes percent so the stock bar ends where the background begins.
			// Example: 0.3 fills up to 30% and the background starts at 30%.
			this.StockGauge.PercentRight = percentage * 100f;
			this.BackgroundGauge.PercentLeft = percentage * 100f;
			this.PercentageLabel.Text = percentage.ToString(0, true, false);
		}
		else
		{
			this.SetGaugeVisible(false);
		}
	}

	public void PrepareDestruction()
	{
		this.SetGaugeVisible(false);
	}

	private void SetGaugeVisible(bool visible)
	{
		// Acting only on a real change keeps Register and Unregister from running twice in a row
		// for the same state.
		if (visible != this.PercentageGroup.Visible)
		{
			this.PercentageGroup.Visible = visible;
			if (this.PercentageGroup.Visible)
			{
				this.HighlightTarget.Register();
			}
			else
			{
				this.HighlightTarget.Unregister();
			}
		}
	}

	public AgeTransform StockGauge;

	public AgeTransform BackgroundGauge;

	public AgePrimitiveLabel PercentageLabel;

	public AgeTransform PercentageGroup;

	public GuiHighlightBaseTarget HighlightTarget;
}
