/*
 * Draws a vertical gauge for one side of an encounter, splitting its height into an effective
 * band, an absorbed band and an optional missed band. Refresh sums per-weapon damage from my
 * group's flotillas and scales the whole table against the damage the opponent applied. It then
 * sizes each band and fills its cells through child-table callbacks, which give each
 * DamageGaugeCell its data and its band total. The private fields are state shared between Refresh
 * and the private refresh helpers, so those helpers rely on Refresh having set them first.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class DamageGauge : GuiBehaviour
{
    /// <summary>
    /// Prefab instantiated by ReserveChildren for both the effective and the absorbed cell tables.
    /// </summary>
    public Transform DamageGaugeCellPrefab;
    public AgeTransform MainContentTable;
    public AgeTransform EffectiveDamageGroup;
    public AgeTransform EffectiveDamageCells;
    public AgePrimitiveImage EffectiveDamageSeparator;
    public AgeTransform AbsorbedDamageGroup;
    public AgeTransform AbsorbedDamageCells;
    public AgeTransform MissedDamageGroup;

    private EncounterGroup MyEncounterGroup { get; set; }

    private EncounterGroup OpponentEncounterGroup { get; set; }

    private bool ShowMissedDamage { get; set; }

    private string TooltipSuffix { get; set; }

    /// <summary>
    /// Sum of DamageApplied over my flotillas; also the denominator each effective cell uses for
    /// its share.
    /// </summary>
    private float totalEffectiveDamage;
    /// <summary>
    /// Share of the gauge height given to the content table, kept within 0 to 1.
    /// </summary>
    private float totalDamageRatio;

    private float totalShotSent;
    private float totalHitSent;
    /// <summary>
    /// Share of the bands given to effective plus absorbed damage, in 0 to 1; it is forced to 1
    /// when missed damage is hidden or no shot was sent.
    /// </summary>
    private float hitRatio;

    private float totalAbsorbedDamage;

    /// <summary>
    /// Effective plus absorbed damage; the denominator that splits the hit part of the table
    /// between the two bands.
    /// </summary>
    private float totalDamageSent;

    /// <summary>
    /// Rebuilt on each Refresh; the order of the AddDamageData calls sets the order of the cells.
    /// </summary>
    private List<GuiDamageData> effectiveDamageDatas = new List<GuiDamageData>();
    private List<GuiDamageData> absorbedDamageDatas = new List<GuiDamageData>();

    /// <summary>
    /// Adds up one simulation property over every flotilla in the group; gives 0 when the group has
    /// no flotillas.
    /// </summary>
    public static float GetFlotillasPropertyValue(EncounterGroup encounterGroup, StaticString propertyName)
    {
        float total = 0f;
        for (int i = 0; i < encounterGroup.Flotillas.Length; i++)
        {
            total += encounterGroup.Flotillas[i].GetPropertyValue(propertyName);
        }
        return total;
    }

    /// <summary>
    /// The group and suffix properties must be assigned before any AddDamageData call, because
    /// AddDamageData reads them to build each entry.
    /// </summary>
    public void Refresh(EncounterGroup myEncounterGroup, EncounterGroup opponentEncounterGroup, bool showMissedDamage, string tooltipSuffix)
    {
        MyEncounterGroup = myEncounterGroup;
        OpponentEncounterGroup = opponentEncounterGroup;
        ShowMissedDamage = showMissedDamage;
        TooltipSuffix = tooltipSuffix;

        // Cleared first so entries from the previous refresh do not pile up.
        effectiveDamageDatas.Clear();
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByRailgun);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByKinetic);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByMissile);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByLaser);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByBeam);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByFighter);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByBomber);
        AddDamageData(effectiveDamageDatas, SimulationProperties.Flotilla.DamageAppliedByAOE);

        totalEffectiveDamage = GetFlotillasPropertyValue(MyEncounterGroup, SimulationProperties.Flotilla.DamageApplied);
        float totalTakenDamage = GetFlotillasPropertyValue(OpponentEncounterGroup, SimulationProperties.Flotilla.DamageApplied);

        // To avoid rounding errors, if both values are the same, we set the ratio to 1/top max
        if (totalEffectiveDamage >= totalTakenDamage)
        {
            // Example: 300 effective against 200 taken gives 1, the full height; 100 against 400
            // would instead reach the else branch and give 0.25.
            totalDamageRatio = 1f;
        }
        else
        {
            totalDamageRatio = Mathf.Clamp01(totalTakenDamage > 0f ? (totalEffectiveDamage / totalTakenDamage) : 1f);
        }

        totalShotSent = GetFlotillasPropertyValue(MyEncounterGroup, SimulationProperties.Flotilla.TotalShotSent);
        totalHitSent = GetFlotillasPropertyValue(MyEncounterGroup, SimulationProperties.Flotilla.TotalHitSent);

        // The quotient cannot excede 1 as intentionally some effect can exist without consuming ammunition
        hitRatio = Mathf.Clamp01(totalShotSent > 0 && ShowMissedDamage ? (totalHitSent / totalShotSent) : 1f);

        absorbedDamageDatas.Clear();
        AddDamageData(absorbedDamageDatas, SimulationProperties.Flotilla.DamageAppliedAbsorbedByHullPlating);
        AddDamageData(absorbedDamageDatas, SimulationProperties.Flotilla.DamageAppliedAbsorbedByShield);

        // Reset before summing, or the absorbed total would keep growing across refreshes.
        totalAbsorbedDamage = 0f;
        for (int index = 0; index < absorbedDamageDatas.Count; ++index)
        {
            totalAbsorbedDamage += absorbedDamageDatas[index].Value;
        }

        totalDamageSent = totalEffectiveDamage + totalAbsorbedDamage;

        // Optim: We do not display damages if no damage data have been sent and everyone hit
        if (totalDamageSent == 0f && hitRatio == 1f)
        {
            // Hides the gauge when there is nothing to draw.
            AgeTransform.Visible = false;
        }
        else
        {
            AgeTransform.Visible = true;
            // Must be set before the three helpers run, since each of them sizes its band from
            // this height.
            MainContentTable.Height = AgeTransform.Height * totalDamageRatio;
            RefreshEffectiveDamage();
            RefreshAbsorbedDamage();
            RefreshMissedDamage();
            // Order now - Have to refresh before as some labels are using a fitter
            MainContentTable.ArrangeChildren(false);
        }
    }

    /// <summary>
    /// Entries whose property has no DamageDataGuiElement are skipped with a warning, so a list can
    /// be shorter than the number of calls. The critical amount is read from the same property name
    /// with "Critical" appended.
    /// </summary>
    private void AddDamageData(List<GuiDamageData> dataList, StaticString property)
    {
        DamageDataGuiElement damageDataGuiElement = Gui.GetGuiElement(property) as DamageDataGuiElement;

        if (damageDataGuiElement == null)
        {
            Gui.LogWarning("No damage data GuiElement for type ", property);
            return;
        }
        else
        {
            dataList.Add(new GuiDamageData(property
                                         , GetFlotillasPropertyValue(MyEncounterGroup, property) // Value
                                         , GetFlotillasPropertyValue(MyEncounterGroup, property + "Critical") // CriticalValue
                                         , MyEncounterGroup, OpponentEncounterGroup
                                         , TooltipSuffix));
        }
    }

    /// <summary>
    /// The band height is the table height × hitRatio × the effective share of the damage sent.
    /// Example: table 200, hitRatio 0.7, 300 effective out of 400 sent gives 200 × 0.7 × 0.75 =
    /// 105.
    /// </summary>
    private void RefreshEffectiveDamage()
    {
        EffectiveDamageSeparator.TintColor = MyEncounterGroup.Leader.Empire.Color;

        float individualRatio = Mathf.Clamp01(totalDamageSent > 0f ? (totalEffectiveDamage / totalDamageSent) : 1f);
        EffectiveDamageGroup.Height = MainContentTable.Height * hitRatio * individualRatio;

        // ReserveChildren provides one child per entry; RefreshChildrenIList then calls the cell
        // callback for each entry with its child.
        EffectiveDamageCells.ReserveChildren(effectiveDamageDatas.Count, DamageGaugeCellPrefab, "EffectiveDamageCell");
        EffectiveDamageCells.RefreshChildrenIList(effectiveDamageDatas, RefreshEffectiveDamageGaugeCell);

        // Order now - Not really needed, but still
        EffectiveDamageCells.ArrangeChildren(false);
    }

    private void RefreshAbsorbedDamage()
    {
        // Same formula as the effective band: with 100 absorbed out of 400 it gives 200 × 0.7 ×
        // 0.25 = 35, which leaves 60 for the missed band.
        float individualRatio = Mathf.Clamp01(totalDamageSent > 0f ? (totalAbsorbedDamage / totalDamageSent) : 1f);
        AbsorbedDamageGroup.Height = MainContentTable.Height * hitRatio * individualRatio;

        AbsorbedDamageCells.ReserveChildren(absorbedDamageDatas.Count, DamageGaugeCellPrefab, "AbsorbedDamageCell");
        AbsorbedDamageCells.RefreshChildrenIList(absorbedDamageDatas, RefreshAbsorbedDamageGaugeCell);

        // Order now - Not really needed, but still
        AbsorbedDamageCells.ArrangeChildren(false);
    }

    private void RefreshMissedDamage()
    {
        // The missed band only appears when it is enabled and some shots missed.
        if (ShowMissedDamage && hitRatio < 1f)
        {
            MissedDamageGroup.Visible = true;
            // Example: 200 × (1 − 0.7) = 60.
            MissedDamageGroup.Height = MainContentTable.Height * (1f - hitRatio);

            // The value is a count of missed shots (10 − 7 = 3), not a damage amount, and it has
            // no critical part.
            GuiDamageData missedData = new GuiDamageData("DamageMissed", totalShotSent - totalHitSent, 0f, MyEncounterGroup, OpponentEncounterGroup, TooltipSuffix);
            MissedDamageGroup.AgeTooltip.Class = missedData.TooltipClass;
            MissedDamageGroup.AgeTooltip.Content = missedData.Name;
            MissedDamageGroup.AgeTooltip.Target = missedData;
        }
        else
        {
            MissedDamageGroup.Visible = false;
            // Clears the tooltip data so a hidden band does not keep pointing at stale data.
            MissedDamageGroup.AgeTooltip.ReleaseData();
        }
    }

    /// <summary>
    /// Passes the effective total, so each cell takes a share of the effective band matching its
    /// share of the effective damage.
    /// </summary>
    private void RefreshEffectiveDamageGaugeCell(AgeTransform tableItem, GuiDamageData damageData, int index)
    {
        DamageGaugeCell gaugeCell = tableItem.GetComponent<DamageGaugeCell>();
        if (gaugeCell != null)
        {
            gaugeCell.Refresh(damageData, EffectiveDamageCells, totalEffectiveDamage);
        }
    }

    /// <summary>
    /// Passes the absorbed total, so the absorbed cells split only the absorbed band.
    /// </summary>
    private void RefreshAbsorbedDamageGaugeCell(AgeTransform tableItem, GuiDamageData damageData, int index)
    {
        DamageGaugeCell gaugeCell = tableItem.GetComponent<DamageGaugeCell>();
        if (gaugeCell != null)
        {
            gaugeCell.Refresh(damageData, AbsorbedDamageCells, totalAbsorbedDamage);
        }
    }
}
