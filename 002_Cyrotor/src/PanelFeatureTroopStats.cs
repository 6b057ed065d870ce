/*
 * Fills a tooltip panel with a troop's stats, read from a target that must be an
 * ITroopInfoProvider. It shows health, the damage range and manpower cost, plus, when ShowDetails
 * is set, percentage bonuses against each troop type and destruction chances. Each bonus row is
 * hidden when its value is zero, and the panel is then re-laid out and resized to fit its visible
 * rows.
 */
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;

public class PanelFeatureTroopStats : GuiPanelFeature
{
    private static readonly StaticString DamageBonusKey = "%PanelFeatureTroopMultiplierAgainstTitle";
    private static readonly StaticString ImprovementDestructionKey = "%PanelFeatureTroopImprovementDestructionProbabilityBonus";
    private static readonly StaticString PopulationDestructionKey = "%PanelFeatureTroopPopulationDestructionProbabilityBonus";

    public AgePrimitiveLabel HPLabel;
    public AgePrimitiveLabel DamageLabel;

    public AgeTransform MultiplierAgainstInfantryGroup;
    public AgePrimitiveLabel MultiplierAgainstInfantryLabel;
    public AgeTransform MultiplierAgainstTankGroup;
    public AgePrimitiveLabel MultiplierAgainstTankLabel;
    public AgeTransform MultiplierAgainstPlaneGroup;
    public AgePrimitiveLabel MultiplierAgainstPlaneLabel;
    public AgeTransform ImprovementDestructionGroup;
    public AgePrimitiveLabel ImprovementDestructionLabel;
    public AgeTransform PopulationDestructionGroup;
    public AgePrimitiveLabel PopulationDestructionLabel;

    public AgePrimitiveLabel CostLabel;

    public bool ShowDetails = true;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);

        // A null target, or one that isn't an ITroopInfoProvider, fails and hides the panel and
        // leaves the labels untouched.
        if (target == null)
        {
            this.FailAndHide("Target is null.");
            return;
        }

        var troopInfoProvider = this.target as ITroopInfoProvider;
        if (troopInfoProvider == null)
        {
            this.FailAndHide("troopInfoProvider is null.");
            return;
        }

        this.HPLabel.Text = Mathf.Round(troopInfoProvider.MaxHealth).ToString();
        // Damage is shown as a rounded min-max range: 4.6 and 9.2 become "5-9".
        this.DamageLabel.Text = Mathf.Round(troopInfoProvider.MinDamage) + "-" + Mathf.Round(troopInfoProvider.MaxDamage);

        if (ShowDetails)
        {
            // Multipliers are factors, so 1 is subtracted to get the bonus: 1.25 becomes 0.25 and
            // shows as +25%, while 1 gives 0 and hides the row.
            FormatMultiplierLabel(MultiplierAgainstInfantryGroup, MultiplierAgainstInfantryLabel, troopInfoProvider.MultiplierAgainstInfantry - 1, GroundBattleTroopType.Infantry);
            FormatMultiplierLabel(MultiplierAgainstTankGroup, MultiplierAgainstTankLabel, troopInfoProvider.MultiplierAgainstTank - 1, GroundBattleTroopType.Tank);
            FormatMultiplierLabel(MultiplierAgainstPlaneGroup, MultiplierAgainstPlaneLabel, troopInfoProvider.MultiplierAgainstPlane - 1, GroundBattleTroopType.Plane);
            FormatPercentBonusLabel(ImprovementDestructionGroup, ImprovementDestructionLabel, troopInfoProvider.ImprovementDestructionBonus, ImprovementDestructionKey);
            FormatPercentBonusLabel(PopulationDestructionGroup, PopulationDestructionLabel, troopInfoProvider.PopulationDestructionBonus, PopulationDestructionKey);
        }

        // Cost rounds up, so 2.1 shows as 3.
        this.CostLabel.Text = Mathf.Ceil(troopInfoProvider.ManPowerCost).ToString();

        // Layout runs after the rows' visibility is set so hidden rows take no space; the height
        // fits the last visible child and is floored at minimumHeight.
        this.AgeTransform.ArrangeChildren(false);
        this.AgeTransform.FitToLastVisibleChildVertically();
        this.AgeTransform.Height = Mathf.Max(this.AgeTransform.Height, minimumHeight);
    }

    private void FormatMultiplierLabel(AgeTransform group, AgePrimitiveLabel label, float value, GroundBattleTroopType troopType)
    {
        // A row whose group or label is unassigned is skipped without error.
        if (null != group && null != label)
        {
            // The row hides only at exactly zero. Negative values still show, without a plus sign:
            // -0.1 shows as -10%.
            group.Visible = (0f != value);
            string text = string.Format(value > 0 ? "+{0:0%}" : "{0:0%}", value);
            label.Text = Gui.Localize(DamageBonusKey, text, Gui.Localize("%Troop" + troopType.ToString() + "Title"));
        }
    }

    private void FormatPercentBonusLabel(AgeTransform group, AgePrimitiveLabel label, float value, string locKey)
    {
        if (null != group && null != label)
        {
            // Same zero rule as the multiplier rows, but the value is formatted by the float
            // extension rather than a percent format string.
            group.Visible = (0 != value);
            var svalue = value.ToString(0, true, true);
            label.Text = Gui.Localize(locKey, svalue);
        }
    }
}
