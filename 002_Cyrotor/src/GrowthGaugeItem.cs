/*
 * Fills a linear growth gauge for a colonized star system from the base class's stock, net,
 * minimum and maximum values, tinting its difference segments with the growth colours.
 */
using UnityEngine;

public class GrowthGaugeItem : GrowthItem
{
    public override void Bind(ColonizedStarSystem colonizedStarSystem)
    {
        base.Bind(colonizedStarSystem);
        float stock;
        float net;
        float min;
        float max;
        base.GetGrowthValues(colonizedStarSystem, out stock, out net, out min, out max);
        this.GlobalGrowthGauge.PositiveDiffGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor("ColorGrowthPositive", false);
        this.GlobalGrowthGauge.NegativeDiffGauge.GetComponent<AgePrimitiveImage>().TintColor = Gui.GetColor("ColorGrowthNegative", false);
        this.GlobalGrowthGauge.Refresh(min, max, stock, net);
    }

    public ProgressGauge GlobalGrowthGauge;
}
