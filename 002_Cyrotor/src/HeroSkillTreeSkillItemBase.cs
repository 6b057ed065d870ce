/*
 * Shared binding for skill nodes: records the tree skill, hero and tree name, tints the background
 * in the tree's colour and picks the definition to display. Refresh hides the node when the hero's
 * level in that skill is below zero.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroSkillTreeSkillItemBase : GuiBehaviour
{
	public AgePrimitive Background;

	public HeroSkillTreeSkill HeroSkillTreeSkill { get; private set; }

	public HeroSkillDefinition HeroSkillDefinition { get; private set; }

	public GuiHero InspectedHero { get; private set; }

	public StaticString SkillTreeName { get; private set; }

	public virtual void Bind(HeroSkillTreeSkill heroSkillTreeSkill, GuiHero hero, SkillTreeBasePanel parentWindow, StaticString skillTreeName)
	{
		this.HeroSkillTreeSkill = heroSkillTreeSkill;
		this.InspectedHero = hero;
		this.SkillTreeName = skillTreeName;
		this.Background.TintColor = Gui.GetColor(skillTreeName, false);
		if (this.InspectedHero.Hero == null && this.HeroSkillTreeSkill.Alternatives != null && this.HeroSkillTreeSkill.Alternatives.Length > 0)
		{
			Gui.LogWarning("Definition-only InspectedHero {0}: Cannot display Skill {1}'s Alternatives. Use the BaseSkill by default.", new object[]
			{
				this.InspectedHero.Name,
				this.HeroSkillTreeSkill.SkillDefinition.Name
			});
		}
		// A live Hero gets the definition the tree skill chooses for that hero, possibly an
		// alternative; a definition-only hero gets the base SkillDefinition, which the warning
		// above reports.
		this.HeroSkillDefinition = ((this.InspectedHero.Hero != null) ? this.HeroSkillTreeSkill.GetSkillDefinitionForHero(this.InspectedHero.Hero) : heroSkillTreeSkill.SkillDefinition);
		Gui.Assert(this.HeroSkillDefinition != null);
	}

	public virtual void Refresh()
	{
		base.AgeTransform.Visible = (this.InspectedHero.GetHeroSkillLevel(this.HeroSkillDefinition) >= 0);
	}

	public virtual void Unbind()
	{
		this.HeroSkillTreeSkill = null;
		this.InspectedHero = null;
		this.HeroSkillDefinition = null;
	}
}
