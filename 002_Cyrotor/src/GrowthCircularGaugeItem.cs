using UnityEngine;

public class GrowthCircularGaugeItem : GrowthItem
{
    public override void Bind(ColonizedStarSystem colonizedStarSystem)
    {
        base.Bind(colonizedStarSystem);
        float num;
        float num2;
        float num3;
        float num4;
        base.GetGrowthValues(colonizedStarSystem, out num, out num2, out num3, out num4);
        this.GlobalGrowthGauge.PositiveDiffGauge.TintColor = Gui.GetColor("ColorGrowthPositive", false);
        this.GlobalGrowthGauge.NegativeDiffGauge.TintColor = Gui.GetColor("ColorGrowthNegative", false);
        // The last two growth values are passed first.
        this.GlobalGrowthGauge.Refresh(num3, num4, num, num2);
        // Shows 0 to 99, "99+" above 99, and "--" when negative.
        this.TurnsBeforeNextPop.Text = ((this.TurnsBeforeChange >= 0) ? ((this.TurnsBeforeChange <= 99) ? this.TurnsBeforeChange.ToString() : "99+") : "--") + "[turnColored]";
    }

    public ProgressCircularDiffGauge GlobalGrowthGauge;
}
