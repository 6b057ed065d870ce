/*
 * Sizes one cell of a damage band by its share of the band total, shows a critical sub-gauge and
 * an icon when they fit, tints the background with the damage data's color and points the tooltip
 * at that data.
 */
using UnityEngine;

public class DamageGaugeCell : GuiBehaviour
{
    public AgePrimitiveImage Background;
    public AgeTransform CriticsGauge;
    public AgePrimitiveImage Icon;

    public void Refresh(GuiDamageData damageData, AgeTransform container, float totalDamage)
    {
        AgeTransform.Visible = true;
        // Example: a value of 50 out of a total of 200, in a 100-high container, gives a height of
        // 25; a total of 0 gives the full container height.
        float individualRatio = totalDamage > 0f ? (damageData.Value / totalDamage) : 1f;
        AgeTransform.Height = container.Height * individualRatio;
        // A zero-height cell is hidden and the remaining setup is skipped.
        if(AgeTransform.Height == 0f)
        {
            AgeTransform.Visible = false;
            return;
        }

        // Critic
        float criticalRatio = damageData.Value > 0f ? damageData.CriticalValue / damageData.Value : 0f;
        if (criticalRatio > 0f)
        {
            CriticsGauge.Visible = true;
            CriticsGauge.Height = AgeTransform.Height * criticalRatio;
        }
        else
        {
            CriticsGauge.Visible = false;
        }

        Background.TintColor = damageData.Color;

        // Icon
        if (AgeTransform.Height >= Icon.AgeTransform.Height)
        {
            Icon.Visible = true;
            Icon.Image = Gui.GetTexture(damageData.DamageType, Gui.ImageSize.Medium, null);
        }
        else
        {
            Icon.Visible = false;
        }

        AgeTransform.AgeTooltip.Class = damageData.TooltipClass;
        AgeTransform.AgeTooltip.Content = damageData.Name;
        AgeTransform.AgeTooltip.Target = damageData;
    }
}
