/*
 * Small icon for one senate skill. Bind sets the small image and a tooltip of class
 * HeroSkillCurrentOnly that targets the skill, with the player empire as context. Unbind clears
 * the skill and releases the tooltip data.
 */
using Cyrotor.Unity.Gui;

public class SenatorSkillItem : GuiBehaviour
{
	public AgePrimitiveImage SkillIcon;

	public AgeTooltip Tooltip;

	public GuiSkill SenatorGuiSkill { get; private set; }

	public void Bind(GuiSkill senatorGuiSkill)
	{
		this.SenatorGuiSkill = senatorGuiSkill;
		this.SkillIcon.Image = senatorGuiSkill.GetImage(Gui.ImageSize.Small);
		this.Tooltip.Class = "HeroSkillCurrentOnly";
		this.Tooltip.Content = this.SenatorGuiSkill.Name;
		this.Tooltip.Target = this.SenatorGuiSkill;
		this.Tooltip.Context = Gui.PlayerEmpire;
	}

	public void Unbind()
	{
		this.SenatorGuiSkill = null;
		this.Tooltip.ReleaseData();
	}
}
