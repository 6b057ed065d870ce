/*
 * Horizontal-axis mark that writes the mark value as its label text and centers the label
 * horizontally on its parent.
 */
using Cyrotor.Unity.Gui;

public class ScanViewSystemRankHistogramStepX : GuiBehaviour, IGraphAxisMark
{
	public AgePrimitiveLabel Label;

	void IGraphAxisMark.Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition)
	{
		this.Label.Text = value.ToString();
		this.Label.AgeTransform.CenterOnParentHorizontally();
	}
}
