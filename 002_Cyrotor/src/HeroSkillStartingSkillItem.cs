/*
 * Shows one starting skill as a small icon tinted with its skill tree's color, an ownership arc in
 * the same tint, and a tooltip without description; Unbind releases the tooltip data.
 */
using Cyrotor;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
public class HeroSkillStartingSkillItem : GuiBehaviour
{
    public void Bind(GuiHeroSkill guiHeroSkill)
    {
        this.Icon.Image = guiHeroSkill.GetImage(Gui.ImageSize.Small);
        this.Icon.TintColor = Gui.GetColor(guiHeroSkill.SkillTreeName, false);
        this.OwnershipArc.TintColor = this.Icon.TintColor;
        this.Tooltip.Content = guiHeroSkill.Name;
        this.Tooltip.Class = "HeroSkillNoDescription";
        this.Tooltip.Target = guiHeroSkill;
    }
    public void Unbind()
    {
        this.Tooltip.ReleaseData();
    }
    public AgePrimitiveImage Icon;
    public AgeTooltip Tooltip;
    public AgePrimitiveArc OwnershipArc;
}
