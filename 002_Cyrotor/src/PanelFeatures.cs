/*
 * Panel features that fill parts of a tooltip or info panel from a bound target object, and
 * sometimes a context object. Each class overrides Bind, and each override starts by calling the
 * base Bind. Most then cast the target, and some also the context, to a provider interface and
 * report a wrong or missing one through FailAndHide. A feature that finds nothing to show hides
 * its AgeTransform instead of failing. The two container classes draw no labels: they fill
 * subPanelFeaturesParams with embedded sub-feature entries, each built from a tooltip description,
 * a name, the item and the shared context.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using UnityEngine;


/// <summary>
/// Shows a skill's level next to the effect sets handled by the base class, optionally shifted by a
/// fixed number of extra levels.
/// </summary>
public class PanelFeatureSkillEffectsSets : PanelFeatureEffectsSets
{
    public override void Bind(string content, object target, object context)
    {
        // The base Bind runs first; the level label is only set once the target is known to supply
        // a skill level.
        base.Bind(content, target, context);
        ISkillLevelProvider skillLevelProvider = target as ISkillLevelProvider;
        if (skillLevelProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a ISkillLevelProvider.", new object[]
            {
                this.target
            });
            return;
        }
        // The shown level is the current level plus AdditionalLevels. For example, level 3 with
        // AdditionalLevels 1 shows "4", and with AdditionalLevels 0 it shows "3".
        int displayedLevel = skillLevelProvider.Level + this.AdditionalLevels;
        // The pending tint applies only when this feature previews exactly one level ahead and the
        // skill has pending levels. Every other case resets to white, so a reused label never
        // keeps an old tint.
        if (this.AdditionalLevels == 1 && skillLevelProvider.HasPendingLevels)
        {
            this.LevelLabel.TintColor = this.PendingColor;
        }
        else
        {
            this.LevelLabel.TintColor = Color.white;
        }
        this.LevelLabel.Text = displayedLevel.ToString();
    }

    /// <summary>
    /// Label that receives the computed level and its tint.
    /// </summary>
    public AgePrimitiveLabel LevelLabel;

    /// <summary>
    /// Number of levels added to the provider's level before display; 0 shows the current level.
    /// </summary>
    public int AdditionalLevels;

    /// <summary>
    /// Tint used for the one-level-ahead preview while levels are pending.
    /// </summary>
    public Color PendingColor = Color.cyan;
}


/// <summary>
/// Prerequisite line that relies on the base simple feature for its text and only decides
/// visibility.
/// </summary>
public class PanelFeatureSkillPrerequisites : PanelFeatureSimple
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        // Empty or null content hides the whole feature, so a skill without prerequisites leaves
        // no blank line.
        base.AgeTransform.Visible = !string.IsNullOrEmpty(content);
    }
}


/// <summary>
/// Describes an equipment slot: which module types it accepts, and whether it is large,
/// symmetrical, multiplied or has a special cost.
/// </summary>
public class PanelFeatureSlotInfo : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        // The provider is kept in a field only for the length of this Bind and is cleared again at
        // the end of the success branch.
        this.slotInfoProvider = (this.target as ISlotInfoProvider);
        if (this.slotInfoProvider != null)
        {
            // A null or empty restriction array counts as "no restrictions" and shows the none
            // label instead of the table.
            if (this.slotInfoProvider.ModuleTypeRestrictions != null && this.slotInfoProvider.ModuleTypeRestrictions.Length > 0)
            {
                this.ModuleTypeRestrictionsTable.Visible = true;
                this.ModuleTypeRestrictionsNoneLabel.Visible = false;
                // The table is first given one child per restriction from the prefab. Each child
                // is then filled by RefreshSlotCategory, and finally laid out before its height is
                // read for the group size.
                this.ModuleTypeRestrictionsTable.ReserveChildren(this.slotInfoProvider.ModuleTypeRestrictions.Length, this.PanelFeatureItemModuleTypeRestrictionItemPrefab, "SlotRestriction");
                this.ModuleTypeRestrictionsTable.RefreshChildrenArray<string>(this.slotInfoProvider.ModuleTypeRestrictions, new AgeTransform.RefreshTableItem<string>(this.RefreshSlotCategory));
                this.ModuleTypeRestrictionsTable.ArrangeChildren(false);
                string restrictionNames = string.Empty;
                for (int i = 0; i < this.slotInfoProvider.ModuleTypeRestrictions.Length; i++)
                {
                    if (i > 0)
                    {
                        restrictionNames += ", ";
                    }
                    restrictionNames += Gui.Localize(Gui.GetTitle(this.slotInfoProvider.ModuleTypeRestrictions[i]));
                }
                // Group height is the table's top margin plus its arranged height. For example, a
                // margin of 4 and a table 40 high give a group 44 high.
                this.ModuleTypeRestrictionsGroup.Height = this.ModuleTypeRestrictionsTable.PixelMarginTop + this.ModuleTypeRestrictionsTable.Height;
            }
            else
            {
                this.ModuleTypeRestrictionsTable.Visible = false;
                this.ModuleTypeRestrictionsNoneLabel.Visible = true;
                // With no restrictions, the group is sized to the none label the same way: its top
                // margin plus its height.
                this.ModuleTypeRestrictionsGroup.Height = this.ModuleTypeRestrictionsNoneLabel.AgeTransform.PixelMarginTop + this.ModuleTypeRestrictionsNoneLabel.AgeTransform.Height;
            }
            // Each optional group below is shown only when its flag holds and is then sized to its
            // label's top margin plus height. A hidden group keeps its previous height.
            this.SlotLargeGroup.Visible = this.slotInfoProvider.IsLarge;
            if (this.SlotLargeGroup.Visible)
            {
                this.SlotLargeLabel.Text = "%PanelFeatureSlotLargeDescription";
                this.SlotLargeGroup.Height = this.SlotLargeLabel.AgeTransform.PixelMarginTop + this.SlotLargeLabel.AgeTransform.Height;
            }
            this.SlotSymetricalGroup.Visible = this.slotInfoProvider.IsSymetrical;
            if (this.SlotSymetricalGroup.Visible)
            {
                this.SlotSymetricalLabel.Text = "%PanelFeatureSlotSymetricalDescription";
                this.SlotSymetricalGroup.Height = this.SlotSymetricalLabel.AgeTransform.PixelMarginTop + this.SlotSymetricalLabel.AgeTransform.Height;
            }
            // Only multipliers above 1 are shown. The icon choice is exact: 2 shows the x2 icon, 3
            // the x3 icon, 4 or more the x4 icon. A value such as 2.5 shows the group with no
            // icon.
            this.SlotMultiplierGroup.Visible = (this.slotInfoProvider.Multiplier > 1f);
            if (this.SlotMultiplierGroup.Visible)
            {
                this.SlotMultiplier2Icon.Visible = (this.slotInfoProvider.Multiplier == 2f);
                this.SlotMultiplier3Icon.Visible = (this.slotInfoProvider.Multiplier == 3f);
                this.SlotMultiplier4Icon.Visible = (this.slotInfoProvider.Multiplier >= 4f);
                // The same formatted number fills both the localized title and the description.
                string arg = this.slotInfoProvider.Multiplier.ToString(0, false, false);
                this.SlotMultiplierTitle.Text = Gui.Localize("%PanelFeatureSlotMultiplierTitle", new object[]
                {
                    arg
                });
                this.SlotMultiplierLabel.Text = Gui.Localize("%PanelFeatureSlotMultiplierDescription", new object[]
                {
                    arg
                });
                this.SlotMultiplierGroup.Height = this.SlotMultiplierLabel.AgeTransform.PixelMarginTop + this.SlotMultiplierLabel.AgeTransform.Height;
            }
            string specialCost = this.slotInfoProvider.SpecialCost;
            // A null or empty special cost hides its group; any other string is shown as given.
            this.SpecialCostGroup.Visible = !string.IsNullOrEmpty(specialCost);
            if (this.SpecialCostGroup.Visible)
            {
                this.SpecialCostValue.Text = specialCost;
            }
            this.slotInfoProvider = null;
        }
        else
        {
            this.FailAndHide("Invalid slot info", new object[0]);
        }
        // Runs on the failure path too, so the children are laid out again after the groups above
        // change visibility or height.
        base.AgeTransform.ArrangeChildren(false);
    }

    /// <summary>
    /// Table refresh callback for one restriction. It looks up the GUI element named by the
    /// category string and shows its small image and title in the row's ValueDuplet, so the row
    /// prefab must carry that component.
    /// </summary>
    private void RefreshSlotCategory(AgeTransform item, string category, int index)
    {
        Cyrotor.Unity.Gui.GuiElement element = Gui.GetGuiElement(category);
        ValueDuplet component = item.GetComponent<ValueDuplet>();
        component.Symbol.Image = Gui.GetTexture(element, Gui.ImageSize.Small, null);
        component.Value.Text = element.Title;
    }

    public AgeTransform ModuleTypeRestrictionsGroup;

    public AgeTransform ModuleTypeRestrictionsTable;

    public AgePrimitiveLabel ModuleTypeRestrictionsNoneLabel;

    public Transform PanelFeatureItemModuleTypeRestrictionItemPrefab;

    public AgeTransform SlotLargeGroup;

    public AgePrimitiveLabel SlotLargeLabel;

    public AgeTransform SlotSymetricalGroup;

    public AgePrimitiveLabel SlotSymetricalLabel;

    public AgeTransform SlotMultiplierGroup;

    public AgePrimitiveImage SlotMultiplier2Icon;

    public AgePrimitiveImage SlotMultiplier3Icon;

    public AgePrimitiveImage SlotMultiplier4Icon;

    public AgePrimitiveLabel SlotMultiplierTitle;

    public AgePrimitiveLabel SlotMultiplierLabel;

    public AgeTransform SpecialCostGroup;

    public AgePrimitiveLabel SpecialCostValue;

    private ISlotInfoProvider slotInfoProvider;
}


/// <summary>
/// Separator line whose height follows its label, with a floor that scales with the UI upscale
/// factor.
/// </summary>
public class PanelFeatureSlotSeparator : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        // The label's text is computed first so that the height read on the next line belongs to
        // the current text.
        this.Label.ComputeText();
        // Height is the label height plus its top margin on both sides. For example, a label 14
        // high with margin 2 gives 18.
        base.AgeTransform.Height = this.Label.AgeTransform.Height + 2f * this.Label.AgeTransform.PixelMarginTop;
        // The floor is 20 times the current upscale factor. At factor 1, the 18 from above is
        // raised to 20; at factor 2, anything under 40 becomes 40.
        if (base.AgeTransform.Height < 20f * AgeUtils.CurrentUpscaleFactor())
        {
            base.AgeTransform.Height = 20f * AgeUtils.CurrentUpscaleFactor();
        }
    }

    public AgePrimitiveLabel Label;

    private const int MinHeight = 20;
}


/// <summary>
/// Empty feature that only reports itself as spacing through IsSpacing, with no Bind of its own.
/// </summary>
public class PanelFeatureSpacing : GuiPanelFeature
{
    public override bool IsSpacing
    {
        get
        {
            return true;
        }
    }
}


/// <summary>
/// Lists the special effects a target describes, rendered by a GuiEffectMapper.
/// </summary>
public class PanelFeatureSpecialEffects : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        IDescriptorSpecialEffectProvider descriptorSpecialEffectProvider = this.target as IDescriptorSpecialEffectProvider;
        if (descriptorSpecialEffectProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a IDescriptorSpecialEffectProvider.", new object[]
            {
                this.target
            });
            return;
        }
        List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        // The target's special descriptors are parsed into effect descriptions, with the target's
        // default class passed along. Only the resulting list is used here.
        simulationEffectParser.ParseSimulationDescriptors(descriptorSpecialEffectProvider.GetSpecialDescriptors(), ref effectDescriptions, descriptorSpecialEffectProvider.DefaultClass, null, null, true, false, 0, 1f);
        // If parsing yields no effect, the feature is hidden and the mapper is not touched.
        if (effectDescriptions.Count == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        this.EffectMapper.LoadEffects(effectDescriptions, true, false, true);
        // After loading, the feature shrinks or grows to its last visible child, but never drops
        // below minimumHeight.
        base.AgeTransform.FitToLastVisibleChildVertically();
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }

    public AgePrimitiveLabel TitleLabel;

    public GuiEffectMapper EffectMapper;
}


/// <summary>
/// Shows the political support levels that a target's support prerequisites demand, marks unmet
/// ones, and sets a gauge to the required threshold.
/// </summary>
public class PanelFeatureSupportPrerequisite : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        IPrerequisiteProvider prerequisiteProvider = this.target as IPrerequisiteProvider;
        if (prerequisiteProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a Cyrotor.Unity.Framework.IPrerequisiteProvider.", new object[]
            {
                this.target
            });
            return;
        }
        // The context must be a SimulationObjectWrapper because each prerequisite is checked
        // against it below.
        SimulationObjectWrapper simulationObjectWrapper = context as SimulationObjectWrapper;
        if (simulationObjectWrapper == null)
        {
            this.FailAndHide("Context '{0}' is not a Cyrotor.Unity.Simulation.SimulationObjectWrapper.", new object[]
            {
                this.content
            });
            return;
        }
        // A provider with no prerequisite array hides the feature; an empty array hides it through
        // the empty-text check at the end.
        if (prerequisiteProvider.Prerequisites == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        // The database is fetched on every Bind before the loop, because
        // GetPoliticsSupportStatusDefinition reads this field.
        this.politicsSupportStatusDefinitionDatabase = Databases.GetDatabase<PoliticsSupportStatusDefinition>(true);
        string supportText = string.Empty;
        for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
        {
            // Prerequisites of other kinds are skipped. Only SupportPrerequisite entries add text
            // or touch the gauge.
            SupportPrerequisite supportPrerequisite = prerequisiteProvider.Prerequisites[i] as SupportPrerequisite;
            if (supportPrerequisite != null)
            {
                // A support level without a matching status definition adds no text, but it still
                // updates the markers and the gauge below.
                PoliticsSupportStatusDefinition politicsSupportStatusDefinition = this.GetPoliticsSupportStatusDefinition(supportPrerequisite.SupportLevel);
                if (politicsSupportStatusDefinition != null)
                {
                    // Lines are joined with CRLF, and only between entries, so the text has no
                    // leading or trailing break.
                    if (!string.IsNullOrEmpty(supportText))
                    {
                        supportText += "\r\n";
                    }
                    string politicsText = Gui.Localize(Gui.GetTitle(politicsSupportStatusDefinition.Name)) + " " + Gui.GetSymbolString(supportPrerequisite.PoliticsName, true, false);
                    // Met prerequisites keep the plain title and symbol; unmet ones are wrapped in
                    // the FailedPrerequisite color.
                    if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(simulationObjectWrapper, supportPrerequisite))
                    {
                        supportText += Gui.ColorizeText(politicsText, Gui.GetColor("FailedPrerequisite", false));
                    }
                    else
                    {
                        supportText += politicsText;
                    }
                }
                // The markers and gauge are set once per support prerequisite, so with several of
                // them the last one's level decides the gauge.
                SenatorBaseCard.FormatSupportMarkers(this.SupportMarkers);
                // Levels below 2 have no threshold to show, so the gauge is hidden.
                if (supportPrerequisite.SupportLevel < 2)
                {
                    this.PoliticsSupportGauge.Visible = false;
                }
                else
                {
                    this.PoliticsSupportGauge.Visible = true;
                    SenateScreen window = Gui.GuiService.GetWindow<SenateScreen>(true);
                    float[] supportThresholds = window.SupportThresholds;
                    Gui.Assert(supportThresholds != null);
                    // The thresholds array is indexed from level 2. For example, level 2 reads
                    // thresholds[0] and level 3 reads thresholds[1], so the array must hold at
                    // least level - 1 entries.
                    Gui.Assert(supportThresholds.Length >= supportPrerequisite.SupportLevel);
                    this.PoliticsSupportGauge.PercentRight = supportThresholds[supportPrerequisite.SupportLevel - 2];
                }
            }
        }
        this.SupportValue.Text = supportText;
        // Visibility follows the built text: if no support prerequisite resolved to a definition,
        // the feature hides.
        base.AgeTransform.Visible = !string.IsNullOrEmpty(this.SupportValue.Text);
    }

    /// <summary>
    /// Finds the status definition whose descriptors set SupportLevel to the given level. It scans
    /// every definition, descriptor and modifier in order and returns the first match, or null if
    /// none matches. Bind must have loaded the database field first.
    /// </summary>
    public PoliticsSupportStatusDefinition GetPoliticsSupportStatusDefinition(int supportLevel)
    {
        // The level is compared as text against the modifier's value. For example, level 3 matches
        // a SingleSimulationModifierDescriptor on SupportLevel whose Value is "3".
        string a = supportLevel.ToString();
        foreach (PoliticsSupportStatusDefinition politicsSupportStatusDefinition in this.politicsSupportStatusDefinitionDatabase)
        {
            foreach (SimulationDescriptor simulationDescriptor in politicsSupportStatusDefinition.GetDescriptors())
            {
                if (simulationDescriptor.SimulationModifierDescriptors != null)
                {
                    for (int j = 0; j < simulationDescriptor.SimulationModifierDescriptors.Length; j++)
                    {
                        if (simulationDescriptor.SimulationModifierDescriptors[j].TargetPropertyName == "SupportLevel")
                        {
                            // A modifier that targets SupportLevel but is not a single modifier is
                            // passed over.
                            SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = simulationDescriptor.SimulationModifierDescriptors[j] as SingleSimulationModifierDescriptor;
                            if (singleSimulationModifierDescriptor != null && singleSimulationModifierDescriptor.Value == a)
                            {
                                return politicsSupportStatusDefinition;
                            }
                        }
                    }
                }
            }
        }
        return null;
    }

    public AgePrimitiveLabel SupportValue;

    public AgeTransform PoliticsSupportGauge;

    public AgeTransform[] SupportMarkers;

    private IDatabase<PoliticsSupportStatusDefinition> politicsSupportStatusDefinitionDatabase;
}


/// <summary>
/// One-line system defense summary: the defense ratio followed by the formatted troops in
/// parentheses.
/// </summary>
public class PanelFeatureSystemDefense : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        ISystemDefenseProvider systemDefenseProvider = this.target as ISystemDefenseProvider;
        if (systemDefenseProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a GuiStarSystem.", new object[]
            {
                this.target
            });
            return;
        }
        // Only colonized systems have defense to show; others hide the feature.
        if (systemDefenseProvider.ColonizedStarSystem == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        this.Value.Text = string.Format("{0} ({1})", systemDefenseProvider.DefenseRatio.ToString(0, true, false), systemDefenseProvider.FormatTroops());
        base.AgeTransform.FitToLastVisibleChildVertically();
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }

    public AgePrimitiveLabel Value;
}


/// <summary>
/// Detailed defense view: the ratio with stock over maximum, the net change per turn, and one line
/// per troop type the owning empire has unlocked.
/// </summary>
public class PanelFeatureSystemDefenseDetailed : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        // The provider is stored in a field, not a local, because RefreshTroopLine reads it while
        // the troop table refreshes. It is set before that refresh and cleared at the end.
        this.defenseProvider = (this.target as ISystemDefenseProvider);
        if (this.defenseProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a GuiStarSystem.", new object[]
            {
                this.target
            });
            return;
        }
        if (this.defenseProvider.ColonizedStarSystem == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        this.DefenseRatio.Text = string.Format("{0} ({1}/{2} [systemDefense])", this.defenseProvider.DefenseRatio.ToString(0, true, false), this.defenseProvider.DefenseStock.ToString(0, false, false), this.defenseProvider.DefenseMax.ToString(0, false, false));
        float defenseNet = this.defenseProvider.DefenseNet;
        // A net of exactly zero hides the net line. Any other value shows it, colored positive
        // above zero and negative below.
        if (defenseNet != 0f)
        {
            this.NetGroup.Visible = true;
            this.DefenseNet.TintColor = ((defenseNet <= 0f) ? Gui.GetColor("ColorGrowthNegative", false) : Gui.GetColor("ColorGrowthPositive", false));
            this.DefenseNet.Text = string.Format("{0} [blue-gray][systemDefense]/[turn]", this.defenseProvider.DefenseNet.ToString(1, false, true));
        }
        else
        {
            this.NetGroup.Visible = false;
        }
        // The list is reused across binds, so it is cleared before being rebuilt from the enum.
        this.troopsTypes.Clear();
        DepartmentOfDefense departmentOfDefense = this.defenseProvider.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
        // Every troop type value from 0 up to TroopTypeCount - 1 is tested against the owning
        // empire's defense agency, and only unlocked types are listed, in enum order.
        for (int i = 0; i < GroundBattle.TroopTypeCount; i++)
        {
            GroundBattleTroopType item = (GroundBattleTroopType)i;
            if (departmentOfDefense.HasUnlockedTroopType(item, null))
            {
                this.troopsTypes.Add(item);
            }
        }
        // With no unlocked type, the breakdown group is hidden and the table is left as it was.
        if (this.troopsTypes.Count > 0)
        {
            this.TroopsBreakdownGroup.Visible = true;
            this.TroopsBreakdownTable.ReserveChildren(this.troopsTypes.Count, this.TroopsLinePrefab, "Troop");
            this.TroopsBreakdownTable.RefreshChildrenIList<GroundBattleTroopType>(this.troopsTypes, new AgeTransform.RefreshTableItem<GroundBattleTroopType>(this.RefreshTroopLine));
            this.TroopsBreakdownTable.ArrangeChildren(false);
            this.TroopsBreakdownGroup.FitToLastVisibleChildVertically();
        }
        else
        {
            this.TroopsBreakdownGroup.Visible = false;
        }
        base.AgeTransform.ArrangeChildren(false);
        this.defenseProvider = null;
    }

    /// <summary>
    /// Table refresh callback that fills one troop row with its type and the provider's count. It
    /// depends on defenseProvider still being set, so it only works during Bind.
    /// </summary>
    private void RefreshTroopLine(AgeTransform tableItem, GroundBattleTroopType type, int index)
    {
        TroopBreakdownLine component = tableItem.GetComponent<TroopBreakdownLine>();
        component.Refresh(type, this.defenseProvider.GetTroopCount(type));
    }

    public AgePrimitiveLabel DefenseRatio;

    public AgeTransform NetGroup;

    public AgePrimitiveLabel DefenseNet;

    public AgeTransform TroopsBreakdownGroup;

    public AgeTransform TroopsBreakdownTable;

    public Transform TroopsLinePrefab;

    private ISystemDefenseProvider defenseProvider;

    private List<GroundBattleTroopType> troopsTypes = new List<GroundBattleTroopType>();
}


/// <summary>
/// Shows a colonized system's population growth: stock over maximum, the net gain, the turns until
/// the next change, and which population changes next.
/// </summary>
public class PanelFeatureSystemGrowth : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        ISystemGrowthProvider systemGrowthProvider = this.target as ISystemGrowthProvider;
        if (systemGrowthProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a ISystemGrowthProvider.", new object[]
            {
                this.target
            });
            return;
        }
        // The feature hides when there is no colonized system, when the maximum is negative, or
        // when no population type in the system should grow.
        if (systemGrowthProvider.ColonizedStarSystem == null || systemGrowthProvider.RelativeSystemGrowthMax < 0f)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        if (systemGrowthProvider.ColonizedStarSystem.PopulationTypesWhichShouldGrowCount == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        this.StockValue.Text = string.Format("{0}/{1}", systemGrowthProvider.RelativeSystemGrowthStock.ToString(0, false, false), systemGrowthProvider.RelativeSystemGrowthMax.ToString(0, false, false));
        PopulationChange nextChange = systemGrowthProvider.NextChange;
        float netSystemGrowth = systemGrowthProvider.NetSystemGrowth;
        // Zero net growth shows the grey no-progress text instead of a number and, on the next
        // statement, also hides the turns line.
        if (netSystemGrowth == 0f)
        {
            this.GainValue.Text = "%PanelFeatureGrowthNoProgressTitle";
            this.GainValue.TintColor = Color.grey;
        }
        else
        {
            this.GainValue.Text = netSystemGrowth.ToString(0, false, true);
            this.GainValue.TintColor = ((netSystemGrowth <= 0f) ? Gui.GetColor("ColorGrowthNegative", false) : Gui.GetColor("ColorGrowthPositive", false));
        }
        this.GrowthTurnsLine.Visible = (netSystemGrowth != 0f);
        int turnsBeforeChange = systemGrowthProvider.TurnsBeforeChange;
        if (this.GrowthTurnsLine.Visible)
        {
            // A negative turn count means no change is coming. It shows the planets-full text when
            // the system already has population, and "--" when it has none.
            if (turnsBeforeChange < 0)
            {
                if (systemGrowthProvider.PopulationCount > 0)
                {
                    this.TurnsValue.Text = "%PanelFeatureGrowthNextPopulationPlanetsFullTitle";
                }
                else
                {
                    this.TurnsValue.Text = "--[turnColored]";
                }
            }
            else
            {
                // For example, 5 turns gives the text "5[turnColored]".
                this.TurnsValue.Text = turnsBeforeChange.ToString() + "[turnColored]";
            }
            // Only a loss uses the loss title; a gain and any other value use the gain title.
            switch (nextChange)
            {
                case PopulationChange.Gain:
                    this.TurnsTitle.Text = "%PanelFeatureGrowthTurnsGainTitle";
                    break;
                case PopulationChange.Loss:
                    this.TurnsTitle.Text = "%PanelFeatureGrowthTurnsLossTitle";
                    break;
                default:
                    this.TurnsTitle.Text = "%PanelFeatureGrowthTurnsGainTitle";
                    break;
            }
        }
        // The next-population line needs both a visible turns line and a turn count of zero or
        // more. For example, net growth 2 with turns -1 shows the turns line but not this one.
        this.NextPopulationLine.Visible = (this.GrowthTurnsLine.Visible && turnsBeforeChange >= 0);
        if (this.NextPopulationLine.Visible)
        {
            switch (nextChange)
            {
                case PopulationChange.Gain:
                    this.NextPopulationTitle.Text = "%PanelFeatureGrowthNextPopulationGainTitle";
                    break;
                case PopulationChange.Loss:
                    this.NextPopulationTitle.Text = "%PanelFeatureGrowthNextPopulationLossTitle";
                    break;
                case PopulationChange.None:
                    this.NextPopulationTitle.Text = "%PanelFeatureGrowthNextPopulationNoneTitle";
                    break;
            }
            Population nextChangingPopulation = systemGrowthProvider.NextChangingPopulation;
            // The population name is only written when a next changing population exists.
            if (nextChangingPopulation != null)
            {
                GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(nextChangingPopulation.Affinity);
                this.NextPopulationValue.Text = guiPopulationDefinition.GetFullTitle(true, true);
            }
        }
        base.AgeTransform.ArrangeChildren(false);
    }

    public AgeTransform GrowthStockLine;

    public AgePrimitiveLabel StockTitle;

    public AgePrimitiveLabel StockValue;

    public AgeTransform GrowthGainLine;

    public AgePrimitiveLabel GainTitle;

    public AgePrimitiveLabel GainValue;

    public AgeTransform GrowthTurnsLine;

    public AgePrimitiveLabel TurnsTitle;

    public AgePrimitiveLabel TurnsValue;

    public AgeTransform NextPopulationLine;

    public AgePrimitiveLabel NextPopulationTitle;

    public AgePrimitiveLabel NextPopulationValue;
}


/// <summary>
/// Shows a technology's status as a localized title built from the status value.
/// </summary>
public class PanelFeatureTechnologyStatus : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        IStatusProvider statusProvider = this.target as IStatusProvider;
        if (statusProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a IStatusProvider.", new object[]
            {
                this.target
            });
            return;
        }
        // The key is assembled around the status text, so a status S is looked up as
        // "%TechnologyStatusSTitle".
        this.StatusLabel.Text = Gui.Localize("%TechnologyStatus" + statusProvider.Status + "Title");
        base.AgeTransform.FitToLastVisibleChildVertically();
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }

    public AgePrimitiveLabel StatusLabel;
}


/// <summary>
/// Container that lists the unlocks of a technology as embedded sub-features, leaving out those
/// whose availability prerequisites fail.
/// </summary>
public class PanelFeatureTechnologyUnlocks : GuiPanelFeatureContainer
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        // Cleared before any check, so a failed or empty bind leaves no entries from an earlier
        // bind.
        this.subPanelFeaturesParams.Clear();
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        ITechnologyUnlocksProvider technologyUnlocksProvider = target as ITechnologyUnlocksProvider;
        if (technologyUnlocksProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a ITechnologyUnlocksProvider.", new object[]
            {
                this.target
            });
            return;
        }
        if (technologyUnlocksProvider.TechnologyUnlocks.Count == 0)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        foreach (GuiUnlock guiUnlock in technologyUnlocksProvider.TechnologyUnlocks)
        {
            // An unlock is filtered only when it has prerequisites and the context is a
            // SimulationObjectWrapper. Otherwise it is always listed, unchecked.
            IPrerequisiteProvider prerequisiteProvider = guiUnlock.Unlock as IPrerequisiteProvider;
            SimulationObjectWrapper simulationObjectWrapper = this.context as SimulationObjectWrapper;
            if (prerequisiteProvider != null && simulationObjectWrapper != null && !Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(simulationObjectWrapper.SimulationObject, prerequisiteProvider, ConstructionFlags.UnlockAvailability))
            {
                continue;
            }
            // Each kept unlock becomes one entry that uses the TechnologyUnlockEmbedded
            // description, the unlock's name, the unlock itself and the shared context.
            this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("TechnologyUnlockEmbedded"), guiUnlock.Name, guiUnlock, this.context));
        }
    }
}


/// <summary>
/// Shows what a terraformation would change on a planet: the planet's properties, each FIDSI value
/// change, and the population change when the context is a colonized planet.
/// </summary>
public class PanelFeatureTerraformationEffects : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        ITerraformationConstructibleProvider terraformationConstructibleProvider = this.target as ITerraformationConstructibleProvider;
        if (terraformationConstructibleProvider == null)
        {
            this.FailAndHide("Target '{0}' is not an ITerraformationConstructibleProvider.", new object[]
            {
                this.target
            });
            return;
        }
        List<StaticString> planetProperties = terraformationConstructibleProvider.PlanetGameplayTypes;
        // The planet type goes to the front of the gameplay types. The insert works on the list
        // the provider returned.
        planetProperties.Insert(0, terraformationConstructibleProvider.PlanetType);
        ColonizedPlanet colonizedPlanet = context as ColonizedPlanet;
        if (colonizedPlanet != null)
        {
            // The planet size is inserted at index 0 after the type, so the order ends as size,
            // type, then the gameplay types. For example, with gameplay types [A, B], the list
            // becomes [size, type, A, B].
            planetProperties.Insert(0, colonizedPlanet.Planet.Size);
            this.PlanetPopulationGroup.Visible = true;
            this.MaxPopulationLabel.Text = terraformationConstructibleProvider.GetPopulationDelta(colonizedPlanet);
        }
        else
        {
            this.PlanetPopulationGroup.Visible = false;
        }
        this.PlanetPropertiesTable.ReserveChildren(planetProperties.Count, this.PlanetPropertyPrefab, "PlanetProperty");
        this.PlanetPropertiesTable.RefreshChildrenIList<StaticString>(planetProperties, new AgeTransform.RefreshTableItem<StaticString>(this.RefreshPlanetGameplayTypeItem));
        this.PlanetPropertiesTable.ArrangeChildren(false);
        // The enumerator builds its FIDSI rows first. The loop below then overwrites each row's
        // value with the delta for the property at the same position.
        this.FidsiEnumerator.LoadTerraformation(null, AgeTooltipAnchorMode.e_UseParentPrefix);
        IEnumerable<ValueDuplet> children = this.FidsiEnumerator.FidsiGroup.GetChildren<ValueDuplet>(true);
        int fidsiIndex = 0;
        // Rows are matched to FidsiProperties by position, so the child order must follow the
        // property order. The planet passed in is null when the context is not a colonized planet.
        foreach (ValueDuplet valueDuplet in children)
        {
            valueDuplet.Value.Text = terraformationConstructibleProvider.GetFidsiDelta(colonizedPlanet, this.FidsiEnumerator.FidsiProperties[fidsiIndex++]);
        }
        base.AgeTransform.ArrangeChildren(false);
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }

    /// <summary>
    /// Table refresh callback that binds one planet property name to its row, and skips rows
    /// without a PlanetGameplayTypeItem.
    /// </summary>
    private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
    {
        PlanetGameplayTypeItem component = tableItem.GetComponent<PlanetGameplayTypeItem>();
        if (component != null)
        {
            component.Bind(planetGameplayTypeName, null);
        }
    }

    public Transform PlanetPropertyPrefab;

    public AgeTransform PlanetPropertiesTable;

    public FidsiEnumerator FidsiEnumerator;

    public AgeTransform PlanetPopulationGroup;

    public AgePrimitiveLabel MaxPopulationLabel;
}


/// <summary>
/// Time bubble header: a title of at most two lines before truncation, and the creating empire when
/// the bubble has one.
/// </summary>
public class PanelFeatureTimeBubbleHeader : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        ITitleProvider titleProvider = this.target as ITitleProvider;
        if (titleProvider == null)
        {
            // A target without a title logs a warning and shows its own text followed by " Title"
            // instead of hiding.
            Gui.LogWarning(base.GetType() + ": Target '{0}' is not a ITitleProvider.", new object[]
            {
                this.target
            });
            this.TitleLabel.Text = target.ToString() + " Title";
            return;
        }
        this.TitleLabel.WordWrap = true;
        // Truncation is off while the text is set, so the full wrapped line count can be measured.
        // It is then enabled only when the text takes more than two lines.
        this.TitleLabel.AutoTruncate = false;
        this.TitleLabel.Text = titleProvider.Title;
        this.TitleLabel.AutoTruncate = (this.TitleLabel.TextLines.Count > 2);
        this.TitleLabel.AgeTransform.PercentBottom = 100f;
        IEmpireProvider empireProvider = this.target as IEmpireProvider;
        // Cleared first, so a bubble without an empire shows no creator left from a previous bind.
        this.CreatedByLabel.Text = string.Empty;
        // A bubble still in stock (a definition only) has no empire yet.
        if (empireProvider != null && empireProvider.Empire != null)
        {
            GuiEmpire guiEmpire = new GuiEmpire(empireProvider.Empire);
            this.CreatedByLabel.Text = Gui.Localize("%PanealFeatureTimeBubbleCreatedByTitle") + " " + GuiEmpire.Colorize(empireProvider.Empire, guiEmpire.LocalizedName);
        }
    }

    public AgePrimitiveLabel TitleLabel;

    public AgePrimitiveLabel CreatedByLabel;
}


/// <summary>
/// Container that adds one embedded sub-feature per time bubble supplied by the target.
/// </summary>
public class PanelFeatureTimeBubblesContainer : GuiPanelFeatureContainer
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        this.subPanelFeaturesParams.Clear();
        ITimeBubblesProvider timeBubblesProvider = target as ITimeBubblesProvider;
        if (timeBubblesProvider == null)
        {
            this.FailAndHide("Expects ITimeBubblesProvider target. Got {0}.", new object[]
            {
                (target != null) ? target.GetType() : null
            });
            return;
        }
        // The feature starts hidden and becomes visible as soon as the loop sees a bubble, so an
        // empty enumeration leaves it hidden.
        base.AgeTransform.Visible = false;
        foreach (GuiTimeBubble guiTimeBubble in timeBubblesProvider.GetTimeBubbles())
        {
            base.AgeTransform.Visible = true;
            // Each bubble becomes an entry that uses the TimeBubbleEmbedded description, the
            // bubble's name, the bubble itself and the shared context.
            this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("TimeBubbleEmbedded"), guiTimeBubble.Name, guiTimeBubble, this.context));
        }
    }
}


/// <summary>
/// Plain title line taken from the target's ITitleProvider.
/// </summary>
public class PanelFeatureTitle : GuiPanelFeature
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        ITitleProvider titleProvider = this.target as ITitleProvider;
        if (titleProvider == null)
        {
            // The fallback text is set without resizing, so the height stays as it was. Only a
            // real title goes through the fit and minimum-height step.
            Gui.LogWarning(base.GetType() + ": Target '{0}' is not a ITitleProvider.", new object[]
            {
                this.target
            });
            this.TitleLabel.Text = target.ToString() + " Title";
            return;
        }
        this.TitleLabel.Text = titleProvider.Title;
        base.AgeTransform.FitToLastVisibleChildVertically();
        // The height fits the last visible child but is never less than minimumHeight.
        base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
    }

    public AgePrimitiveLabel TitleLabel;
}
