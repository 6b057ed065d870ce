/*
 * Shows either the remaining turns or the total duration of the target, each with a matching
 * localized title. The panel hides when the provider has no duration localization key. It fits to
 * its last visible child and stays at least minimumHeight tall.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PanelFeatureDuration : GuiPanelFeature
{
	public static readonly StaticString DurationLocalization = "%PanelFeatureDurationTitle";

	public static readonly StaticString RemainingTurnsLocalization = "%PanelFeatureRemainingTurnsTitle";

	public AgePrimitiveLabel RemainingTurnLabel;

	public AgePrimitiveLabel DurationLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IDurationProvider durationProvider = this.target as IDurationProvider;
		if (durationProvider == null)
		{
			Gui.LogWarning(base.GetType() + ": Target '{0}' is not a IDurationProvider.", new object[]
			{
				this.target
			});
			// A target that is not an IDurationProvider only logs a warning and shows its own
			// ToString plus " Title", leaving the panel visible.
			this.DurationLabel.Text = target.ToString() + " Title";
			return;
		}
		if (string.IsNullOrEmpty(durationProvider.DurationLocalizationKey))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// A negative RemainingTurns falls back to the duration key and DurationTurns; 0 or more
		// uses the remaining-turns key and value, e.g. 3 gives "3[turnColored]".
		bool hasRemainingTurns = durationProvider.RemainingTurns >= 0;
		this.RemainingTurnLabel.Text = Gui.Localize(hasRemainingTurns ? durationProvider.RemainingTurnsLocalizationKey : durationProvider.DurationLocalizationKey);
		this.DurationLabel.Text = string.Format("{0}[turnColored]", (!hasRemainingTurns) ? durationProvider.DurationTurns : durationProvider.RemainingTurns);
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}
}
