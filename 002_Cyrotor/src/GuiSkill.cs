/*
 * Wraps a hero's skill for the GUI and exposes its level, the skill tree that holds it, and the
 * descriptor effects of its current and next level. The owning tree is found by scanning the
 * hero's trees, and the first tree found is cached. GetDescriptorSet picks a level definition
 * through CurrentSkillLevelDefinition or NextSkillLevelDefinition. Both index the definition's
 * SkillLevels by HeroSkill.Level, so one level value drives both the current and the next effects.
 * The chosen level's descriptors are then grouped by the kind of object they affect.
 */
#define ENABLE_DIAGNOSTICS
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiSkill : GuiWrapper, ISkillTreeNameProvider, IDescriptorEffectSetProvider, ISkillLevelProvider
{
    /// <summary>
    /// Backing field for HeroSkillTreeDefinition; it stays null until a containing tree is found.
    /// </summary>
    HeroSkillTreeDefinition privateHeroSkillTreeDefinition;

    /// <summary>
    /// The wrapper's name is the skill definition's name, which is also the key that
    /// FindFirstContainingSkillTree matches on.
    /// </summary>
    public GuiSkill(HeroSkill heroSkill, Hero hero) : base(heroSkill.Definition.Name)
    {
        this.HeroSkill = heroSkill;
        this.Hero = hero;
    }

    public HeroSkill HeroSkill { get; private set; }

    public Hero Hero { get; private set; }

    public HeroSkillTreeDefinition HeroSkillTreeDefinition
    {
        get
        {
            // Only a non-null result is kept, so for a skill that is in none of this hero's trees
            // the full search runs again on every read.
            if (this.privateHeroSkillTreeDefinition == null)
                this.privateHeroSkillTreeDefinition = this.FindFirstContainingSkillTree();
            return this.privateHeroSkillTreeDefinition;
        }
    }

    public StaticString SkillTreeName
    {
        get
        {
            // A skill outside every tree yields StaticString.Empty rather than null.
            if (this.HeroSkillTreeDefinition != null)
                return this.HeroSkillTreeDefinition.Name;
            else
                return StaticString.Empty;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "HeroSkill";
        }
    }

    public int Level
    {
        get
        {
            return this.HeroSkill.Level;
        }
    }

    public bool HasPendingLevels
    {
        get
        {
            return false;
        }
    }

    public HeroSkillDefinition.HeroSkillLevelDefinition CurrentSkillLevelDefinition
    {
        get
        {
            // Level is used directly as the index, so level 0 maps to the first entry of
            // SkillLevels.
            if (this.HeroSkill.Definition.SkillLevels != null)
                return this.HeroSkill.Definition.SkillLevels[this.Level];
            return null;
        }
    }

    public HeroSkillDefinition.HeroSkillLevelDefinition NextSkillLevelDefinition
    {
        get
        {
            // The bound check makes the top level return null; for example, with three entries and
            // Level 2, index 3 is not below 3, so there is no next level.
            if (this.HeroSkill.Definition.SkillLevels != null && 1 + this.Level < this.HeroSkill.Definition.SkillLevels.Length)
                return this.HeroSkill.Definition.SkillLevels[1 + this.Level];
            return null;
        }
    }

    /// <summary>
    /// Returns null when the demanded set is neither the current nor the next level, with a
    /// warning, or when that level definition is missing. Otherwise it returns a list, which is
    /// empty if the level carries no descriptors.
    /// </summary>
    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        HeroSkillDefinition.HeroSkillLevelDefinition heroSkillLevelDefinition = null;
        switch (demandedSet)
        {
            case PanelFeatureEffectsSets.EffectSet.SkillCurrentLevel:
                heroSkillLevelDefinition = this.CurrentSkillLevelDefinition;
                break;
            case PanelFeatureEffectsSets.EffectSet.SkillNextLevel:
                heroSkillLevelDefinition = this.NextSkillLevelDefinition;
                break;
            default:
                Gui.LogWarning("GuiSkill '{0}' could not provide descriptor set '{1}'.", this.Name, demandedSet);
                return null;
        }
        if (heroSkillLevelDefinition == null)
            return null;

        // Each entry pairs a localization key with the descriptor class for its target. Entries
        // are added in the fixed order hero, senate, ship, system, and only for non-empty arrays.
        List<DescriptorEffectSet> list = new List<DescriptorEffectSet>();

        if (heroSkillLevelDefinition.HeroDescriptors != null && heroSkillLevelDefinition.HeroDescriptors.Length > 0)
            list.Add(new DescriptorEffectSet("%OnHero", "ClassHero", heroSkillLevelDefinition.HeroDescriptors));
        if (heroSkillLevelDefinition.SenateDescriptors != null && heroSkillLevelDefinition.SenateDescriptors.Length > 0)
            list.Add(new DescriptorEffectSet("%OnSenate", "ClassCharacterSenator", heroSkillLevelDefinition.SenateDescriptors));
        if (heroSkillLevelDefinition.ShipDescriptors != null && heroSkillLevelDefinition.ShipDescriptors.Length > 0)
            list.Add(new DescriptorEffectSet("%OnShip", "ClassShip", heroSkillLevelDefinition.ShipDescriptors));
        if (heroSkillLevelDefinition.SystemDescriptors != null && heroSkillLevelDefinition.SystemDescriptors.Length > 0)
            list.Add(new DescriptorEffectSet("%OnSystem", "ClassColonizedStarSystem", heroSkillLevelDefinition.SystemDescriptors));
        return list;
    }

    /// <summary>
    /// Walks trees, then stages, then skills in order, skipping null stage or skill arrays. It
    /// returns the first tree that holds a skill whose definition, as resolved for this hero, has
    /// the same name as this skill.
    /// </summary>
    HeroSkillTreeDefinition FindFirstContainingSkillTree()
    {
        if (this.Hero.SkillTrees != null)
        {
            for (int i = 0; i < this.Hero.SkillTrees.Length; i++)
            {
                if (this.Hero.SkillTrees[i].Stages != null)
                {
                    for (int j = 0; j < this.Hero.SkillTrees[i].Stages.Length; j++)
                    {
                        if (this.Hero.SkillTrees[i].Stages[j].Skills != null)
                        {
                            for (int k = 0; k < this.Hero.SkillTrees[i].Stages[j].Skills.Length; k++)
                            {
                                if (this.Hero.SkillTrees[i].Stages[j].Skills[k].GetSkillDefinitionForHero(this.Hero).Name == this.HeroSkill.Definition.Name)
                                    return this.Hero.SkillTrees[i];
                            }
                        }
                    }
                }
            }
        }
        return null;
    }
}
