/*
 * Fills a circular growth gauge for a colonized star system with the growth colours and shows the
 * turns until the next population change.
 */
using UnityEngine;

public class GrowthCircularGaugeItem : GrowthItem
{
    public override void Bind(ColonizedStarSystem colonizedStarSystem)
    {
        base.Bind(colonizedStarSystem);
        float growthStock;
        float netGrowth;
        float minGrowth;
        float maxGrowth;
        base.GetGrowthValues(colonizedStarSystem, out growthStock, out netGrowth, out minGrowth, out maxGrowth);
        this.GlobalGrowthGauge.PositiveDiffGauge.TintColor = Gui.GetColor("ColorGrowthPositive", false);
        this.GlobalGrowthGauge.NegativeDiffGauge.TintColor = Gui.GetColor("ColorGrowthNegative", false);
        this.GlobalGrowthGauge.Refresh(minGrowth, maxGrowth, growthStock, netGrowth);
        // A negative count shows "--", more than 99 shows "99+", otherwise the number itself; the
        // same suffix is appended in every case.
        this.TurnsBeforeNextPop.Text = ((this.TurnsBeforeChange >= 0) ? ((this.TurnsBeforeChange <= 99) ? this.TurnsBeforeChange.ToString() : "99+") : "--") + "[turnColored]";
    }

    public ProgressCircularDiffGauge GlobalGrowthGauge;
}
