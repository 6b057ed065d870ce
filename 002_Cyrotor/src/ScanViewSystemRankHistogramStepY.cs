/*
 * Vertical-axis mark that writes the mark value as its label text and leaves the label where it
 * is.
 */
using Cyrotor.Unity.Gui;

public class ScanViewSystemRankHistogramStepY : GuiBehaviour, IGraphAxisMark
{
	public AgePrimitiveLabel Label;

	void IGraphAxisMark.Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition)
	{
		this.Label.Text = value.ToString();
	}
}
