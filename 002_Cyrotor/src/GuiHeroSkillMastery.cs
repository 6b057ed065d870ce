/*
 * Wraps a skill mastery by name for the GUI, giving it a fixed category and tooltip class.
 */
using UnityEngine;
using Cyrotor;

public class GuiHeroSkillMastery : GuiWrapper
{
    public GuiHeroSkillMastery(StaticString masteryName) : base(masteryName)
    {
    }

    public override string Category
    {
        get { return "CategoryHeroSkillMastery"; }
    }

    public override string TooltipClass
    {
        get
        {
            return "HeroSkillMastery";
        }
    }
}
