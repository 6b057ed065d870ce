using UnityEngine;

public class GrowthGaugeItem : GrowthItem
{
    public override void Bind(ColonizedStarSystem colonizedStarSystem)
    {
        base.Bind(colonizedStarSystem);
        float num;
        float num2;
        float num3;
        float num4;
        base.GetGrowthValues(colonizedStarSystem, out num, out num2, out num3, out num4);
        // Tint is set on the gauges' AgePrimitiveImage components, not on the gauges.
        this.GlobalGrowthGauge.PositiveDiffGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor("ColorGrowthPositive", false);
        this.GlobalGrowthGauge.NegativeDiffGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor("ColorGrowthNegative", false);
        // The last two growth values are passed first, as in the circular gauge.
        this.GlobalGrowthGauge.Refresh(num3, num4, num, num2);
    }

    public ProgressGauge GlobalGrowthGauge;
}
