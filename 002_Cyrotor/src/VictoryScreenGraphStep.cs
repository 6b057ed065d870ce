/*
 * Sets the text of one graph axis mark and, on the X axis, keeps its label within the axis span.
 */
using UnityEngine;

public class VictoryScreenGraphStep : GuiBehaviour, IGraphAxisMark
{
	public AgePrimitiveLabel Label;

	public GuiGraphAxis.Axis Orientation;

	void IGraphAxisMark.Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition)
	{
		this.Label.Text = value.ToString();
		if (this.Orientation == GuiGraphAxis.Axis.X)
		{
			this.Label.AgeTransform.CenterOnParentHorizontally();
			// A centred label that would overhang the start is pinned at X 0, and one that would
			// overhang the end is pinned by its right edge; if both apply, the right pin is set
			// last.
			if (this.AgeTransform.X - this.Label.AgeTransform.Width * 0.5f < minPosition)
			{
				this.Label.AgeTransform.X = 0f;
			}
			if (this.AgeTransform.X + this.Label.AgeTransform.Width * 0.5f > maxPosition)
			{
				this.Label.AgeTransform.Right = 0f;
			}
		}
	}
}
