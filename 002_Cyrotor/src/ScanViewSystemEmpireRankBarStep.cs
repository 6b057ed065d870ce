/*
 * Labels a graph axis value as a one-based rank, so 0 reads 1, and hides the mark at the maximum.
 */
using Cyrotor.Extensions;

public class ScanViewSystemEmpireRankBarStep : GuiBehaviour, IGraphAxisMark
{
    void IGraphAxisMark.Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition)
    {
        this.Mark.Visible = (value != maxValue);
        this.Label.Text = (value + 1f).ToInt().ToString();
    }

    public AgeTransform Mark;

    public AgePrimitiveLabel Label;
}
