/*
 * Animates any chosen set of an AgeTransform's layout values: percent anchors, pixel margins and
 * pixel offsets. Each value has its own flag and start/end pair, and all of them share the base
 * clock and curve. Percent values are written as floats, while margins and offsets are cast to
 * int. When the UI upscale factor is not 1, Awake scales and rounds the pixel start/end values
 * once, so they are set in unscaled units; percent values are never scaled.
 */
using UnityEngine;

public class AgeModifierAnchor : AgeModifier
{
	public bool AnimateLeft;

	public float StartLeft;

	public float EndLeft;

	public bool AnimateRight;

	public float StartRight;

	public float EndRight;

	public bool AnimateTop;

	public float StartTop;

	public float EndTop;

	public bool AnimateBottom;

	public float StartBottom;

	public float EndBottom;

	public bool AnimateLeftMargin;

	public float StartLeftMargin;

	public float EndLeftMargin;

	public bool AnimateRightMargin;

	public float StartRightMargin;

	public float EndRightMargin;

	public bool AnimateTopMargin;

	public float StartTopMargin;

	public float EndTopMargin;

	public bool AnimateBottomMargin;

	public float StartBottomMargin;

	public float EndBottomMargin;

	public bool AnimateLeftOffset;

	public float StartLeftOffset;

	public float EndLeftOffset;

	public bool AnimateRightOffset;

	public float StartRightOffset;

	public float EndRightOffset;

	public bool AnimateTopOffset;

	public float StartTopOffset;

	public float EndTopOffset;

	public bool AnimateBottomOffset;

	public float StartBottomOffset;

	public float EndBottomOffset;

	protected override void Awake()
	{
		base.Awake();
		// Awake runs once per component, so the pixel values are scaled only once. Scaling them
		// again would compound the factor.
		if (AgeUtils.CurrentUpscaleFactor() != 1f)
		{
			this.OnApplyHighDefinition(AgeUtils.CurrentUpscaleFactor());
		}
	}

	protected override void SpecificUpdate()
	{
		if (this.AgeTransform != null)
		{
			if (this.AnimateLeft)
			{
				this.AgeTransform.PercentLeft = base.EvaluateValue(this.StartLeft, this.EndLeft);
			}
			if (this.AnimateRight)
			{
				this.AgeTransform.PercentRight = base.EvaluateValue(this.StartRight, this.EndRight);
			}
			if (this.AnimateTop)
			{
				this.AgeTransform.PercentTop = base.EvaluateValue(this.StartTop, this.EndTop);
			}
			if (this.AnimateBottom)
			{
				this.AgeTransform.PercentBottom = base.EvaluateValue(this.StartBottom, this.EndBottom);
			}
			if (this.AnimateLeftMargin)
			{
				// The cast truncates toward zero, so 7.9 becomes 7 and -7.9 becomes -7. The same
				// applies to every margin and offset below.
				this.AgeTransform.PixelMarginLeft = (int)base.EvaluateValue(this.StartLeftMargin, this.EndLeftMargin);
			}
			if (this.AnimateRightMargin)
			{
				this.AgeTransform.PixelMarginRight = (int)base.EvaluateValue(this.StartRightMargin, this.EndRightMargin);
			}
			if (this.AnimateTopMargin)
			{
				this.AgeTransform.PixelMarginTop = (int)base.EvaluateValue(this.StartTopMargin, this.EndTopMargin);
			}
			if (this.AnimateBottomMargin)
			{
				this.AgeTransform.PixelMarginBottom = (int)base.EvaluateValue(this.StartBottomMargin, this.EndBottomMargin);
			}
			if (this.AnimateLeftOffset)
			{
				this.AgeTransform.PixelOffsetLeft = (int)base.EvaluateValue(this.StartLeftOffset, this.EndLeftOffset);
			}
			if (this.AnimateRightOffset)
			{
				this.AgeTransform.PixelOffsetRight = (int)base.EvaluateValue(this.StartRightOffset, this.EndRightOffset);
			}
			if (this.AnimateTopOffset)
			{
				this.AgeTransform.PixelOffsetTop = (int)base.EvaluateValue(this.StartTopOffset, this.EndTopOffset);
			}
			if (this.AnimateBottomOffset)
			{
				this.AgeTransform.PixelOffsetBottom = (int)base.EvaluateValue(this.StartBottomOffset, this.EndBottomOffset);
			}
		}
	}

	/// <summary>
	/// This does nothing when the transform is FixedSize. Each value is multiplied and then rounded
	/// with Mathf.Round, which sends halves to the even number; for example, a margin of 5 at scale
	/// 1.5 gives 7.5 and then 8.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		if (!this.AgeTransform.FixedSize)
		{
			this.StartLeftMargin = Mathf.Round(scale * this.StartLeftMargin);
			this.EndLeftMargin = Mathf.Round(scale * this.EndLeftMargin);
			this.StartRightMargin = Mathf.Round(scale * this.StartRightMargin);
			this.EndRightMargin = Mathf.Round(scale * this.EndRightMargin);
			this.StartTopMargin = Mathf.Round(scale * this.StartTopMargin);
			this.EndTopMargin = Mathf.Round(scale * this.EndTopMargin);
			this.StartBottomMargin = Mathf.Round(scale * this.StartBottomMargin);
			this.EndBottomMargin = Mathf.Round(scale * this.EndBottomMargin);
			this.StartLeftOffset = Mathf.Round(scale * this.StartLeftOffset);
			this.EndLeftOffset = Mathf.Round(scale * this.EndLeftOffset);
			this.StartRightOffset = Mathf.Round(scale * this.StartRightOffset);
			this.EndRightOffset = Mathf.Round(scale * this.EndRightOffset);
			this.StartTopOffset = Mathf.Round(scale * this.StartTopOffset);
			this.EndTopOffset = Mathf.Round(scale * this.EndTopOffset);
			this.StartBottomOffset = Mathf.Round(scale * this.StartBottomOffset);
			this.EndBottomOffset = Mathf.Round(scale * this.EndBottomOffset);
		}
	}
}
