/*
 * Draws one skill mastery row for a hero: its icon and title, a "level/maximum" label and two
 * gauges. Bind stores the hero and builds a GuiHeroSkillMastery from the name; Refresh reads both,
 * so Bind must come first. Unbind releases the tooltip data and drops both references.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;
public class HeroMasteryLine : GuiBehaviour
{
    public void Bind(GuiHero guiHero, StaticString masteryName)
    {
        this.guiHero = guiHero;
        this.guiHeroSkillMastery = new GuiHeroSkillMastery(masteryName);
        this.ClassIcon.Image = this.guiHeroSkillMastery.GetImage(Gui.ImageSize.Category);
        if (this.ClassTitle != null)
        {
            this.ClassTitle.Text = this.guiHeroSkillMastery.Title;
        }
    }
    public void Refresh()
    {
        this.Tooltip.Class = this.guiHeroSkillMastery.TooltipClass;
        this.Tooltip.Content = this.guiHeroSkillMastery.Name;
        this.Tooltip.Target = this.guiHeroSkillMastery;
        float maximumMasteryLevel = this.guiHero.HeroDefinition.GetMaximumMasteryLevel(this.guiHeroSkillMastery.Name);
        // The level is 0 when there is no Hero instance and is capped at the hero definition's
        // maximum for this mastery.
        float masteryLevel = Math.Min((this.guiHero.Hero != null) ? this.guiHero.Hero.GetMasteryLevel(this.guiHeroSkillMastery.Name) : 0f, maximumMasteryLevel);
        this.LevelLabel.Text = string.Format("{0}/{1}", masteryLevel, maximumMasteryLevel);
        // The outer gauge shows the hero's maximum against the game-wide cap, and the inner one
        // shows the current level against that maximum. For example, a cap of 10, a maximum of 6
        // and a level of 4 give a label "4/6" and widths of 60 and about 66.7 percent; a zero
        // divisor gives 0.
        this.Gauge.PercentRight = ((this.heroMaximumMaximumClassLevel > 0f) ? (100f * (maximumMasteryLevel / this.heroMaximumMaximumClassLevel)) : 0f);
        this.GaugeStock.PercentRight = ((maximumMasteryLevel > 0f) ? (100f * (masteryLevel / maximumMasteryLevel)) : 0f);
    }
    public void Unbind()
    {
        this.Tooltip.ReleaseData();
        this.guiHero = null;
        this.guiHeroSkillMastery = null;
    }
    public AgePrimitiveLabel LevelLabel;
    public AgePrimitiveImage ClassIcon;
    public AgePrimitiveLabel ClassTitle;
    public AgeTransform Gauge;
    public AgeTransform GaugeStock;
    public AgeTooltip Tooltip;
    private GuiHero guiHero;
    private GuiHeroSkillMastery guiHeroSkillMastery;
    /// <summary>
    /// Read once, as an int from the runtime registry, when the component is constructed, then
    /// stored as a float.
    /// </summary>
    private float heroMaximumMaximumClassLevel = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Gameplay/Academy/HeroMaximumMaximumClassLevel");
}
