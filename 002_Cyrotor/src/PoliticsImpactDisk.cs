/*
 * Sizes a politics symbol disk in three steps by intensity. An intensity above 1 uses 1.5 times
 * the defaults, below 1 uses half, and exactly 1 keeps them, so the font size and the box size
 * always scale together.
 */
using UnityEngine;

public class PoliticsImpactDisk : GuiBehaviour
{
	public AgePrimitiveLabel PoliticsLabel;

	public float DefaultRadius = 24f;

	public float DefaultFontSize = 20f;

	private const float LesserIntensity = 0.5f;

	private const float HigherIntensity = 1.5f;

	public void Bind(GuiPolitics guiPolitics, float intensity)
	{
		this.PoliticsLabel.Text = guiPolitics.SymbolString;
		this.PoliticsLabel.TintColor = guiPolitics.Color;
		// With intensity 2 and the default values, the font is 20 × 1.5 = 30 and each side is 24 ×
		// 1.5 = 36 times the current upscale factor.
		float sizeFactor = 1f;
		if (intensity > 1f)
		{
			sizeFactor = 1.5f;
		}
		else if (intensity < 1f)
		{
			sizeFactor = 0.5f;
		}
		this.PoliticsLabel.FontSize = Mathf.RoundToInt(this.DefaultFontSize * sizeFactor);
		// Width and height get the same value, so the disk box is always square.
		base.AgeTransform.Width = Mathf.RoundToInt(this.DefaultRadius * sizeFactor * AgeUtils.CurrentUpscaleFactor());
		base.AgeTransform.Height = Mathf.RoundToInt(this.DefaultRadius * sizeFactor * AgeUtils.CurrentUpscaleFactor());
	}
}
