/*
 * Wraps a hero skill definition inside a skill-tree editing panel. Current level, next level,
 * total level and the pending check all come from the parent SkillTreeEditionPanel, so the wrapper
 * depends on that panel and its GuiHero. Tooltip effect sets are built from the chosen level's
 * hero, senate, ship and system descriptors. A starting-skill flag replaces the title with a fixed
 * localized one, empties the description, and shows the first mastery's texture as the image.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiHeroSkill : GuiWrapper, ISkillTreeNameProvider, IDescriptorEffectSetProvider, ISkillLevelProvider
{
    /// <summary>
    /// Fixed at construction; Title, Description and GetImage branch on it.
    /// </summary>
    private bool isStartingSkill;

    public GuiHeroSkill(HeroSkillDefinition definition, string skillTreeName, SkillTreeEditionPanel uglyParentWindow, bool isStartingSkill = false) : base(definition.Name)
    {
        this.HeroSkillDefinition = definition;
        SkillTreeName = skillTreeName;
        UglyParentWindow = uglyParentWindow;
        this.isStartingSkill = isStartingSkill;
    }

    public SkillTreeEditionPanel UglyParentWindow { get; private set; }

    public HeroSkillDefinition HeroSkillDefinition { get; private set; }

    public HeroSkillDefinition.HeroSkillLevelDefinition CurrentSkillLevel
    {
        get { return UglyParentWindow.GetCurrentSkillLevelFromDefinition(HeroSkillDefinition); }
    }

    public HeroSkillDefinition.HeroSkillLevelDefinition NextSkillLevel
    {
        get { return UglyParentWindow.GetNextSkillLevelFromDefinition(HeroSkillDefinition); }
    }

    public override string Category
    {
        // Category key is "Category" plus the tree name; for example, tree name Alpha gives
        // CategoryAlpha.
        get { return "Category" + SkillTreeName; }
    }

    public override string TooltipClass
    {
        get { return "HeroSkill"; }
    }

    public override string Title
    {
        get 
        {
            if (isStartingSkill)
            {
                return Gui.Localize("%HeroSkillStartingSkillTitle");
            } 
            return base.Title; 
        }
    }

    public override string Description
    {
        get 
        {
            if (isStartingSkill)
            {
                return string.Empty;
            }
            return base.Description; 
        }
    }

    public int Level
    {
        get
        {
            return UglyParentWindow.GetTotalSkillLevel(HeroSkillDefinition);
        }
    }

    /// <summary>
    /// True when the panel's total level for this skill is above the hero's own skill level.
    /// Without a live hero that level is -1, so any total of 0 or more counts as pending.
    /// </summary>
    public bool HasPendingLevels
    {
        get
        {
            return UglyParentWindow.GuiHero.GetHeroSkillLevel(HeroSkillDefinition) < UglyParentWindow.GetTotalSkillLevel(HeroSkillDefinition);
        }
    }

    public StaticString SkillTreeName { get; private set; }

    /// <summary>
    /// Only SkillCurrentLevel and SkillNextLevel are supported; any other set logs an error and
    /// returns null. Null also comes back when the panel has no such level. Otherwise each
    /// non-empty descriptor group becomes one effect set with its label key and default simulation
    /// class.
    /// </summary>
    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        HeroSkillDefinition.HeroSkillLevelDefinition heroSkillLevelDefinition = null;
        switch (demandedSet)
        {
            case PanelFeatureEffectsSets.EffectSet.SkillCurrentLevel:
                heroSkillLevelDefinition = CurrentSkillLevel;
                break;
            case PanelFeatureEffectsSets.EffectSet.SkillNextLevel:
                heroSkillLevelDefinition = NextSkillLevel;
                break;
            default:
                Gui.LogError("HeroSkillTreeSkillItems can not provide '{0}' descriptor sets.", new object[]
                {
					demandedSet
				});
                return null;
        }
        if (heroSkillLevelDefinition != null)
        {
            List<DescriptorEffectSet> effectSets = new List<DescriptorEffectSet>();
            if (heroSkillLevelDefinition.HeroDescriptors != null && heroSkillLevelDefinition.HeroDescriptors.Length > 0)
            {
                effectSets.Add(new DescriptorEffectSet("%OnHero", "ClassHero", heroSkillLevelDefinition.HeroDescriptors));
            }
            if (heroSkillLevelDefinition.SenateDescriptors != null && heroSkillLevelDefinition.SenateDescriptors.Length > 0)
            {
                effectSets.Add(new DescriptorEffectSet("%OnSenate", "ClassCharacterSenator", heroSkillLevelDefinition.SenateDescriptors));
            }
            if (heroSkillLevelDefinition.ShipDescriptors != null && heroSkillLevelDefinition.ShipDescriptors.Length > 0)
            {
                effectSets.Add(new DescriptorEffectSet("%OnShip", "ClassShip", heroSkillLevelDefinition.ShipDescriptors));
            }
            if (heroSkillLevelDefinition.SystemDescriptors != null && heroSkillLevelDefinition.SystemDescriptors.Length > 0)
            {
                effectSets.Add(new DescriptorEffectSet("%OnSystem", "ClassColonizedStarSystem", heroSkillLevelDefinition.SystemDescriptors));
            }
            // Always in the order hero, senate, ship, system; the list is empty if every group is
            // null or empty.
            return effectSets;
        }
        return null;
    }

    /// <summary>
    /// Starting skills show the first mastery of the panel's current level. If the panel reports no
    /// current level, they use the definition's first level. Other skills use the base image.
    /// </summary>
    public override Texture2D GetImage(StaticString size)
    {
        if (this.isStartingSkill)
        {
            StaticString name;
            if (CurrentSkillLevel != null)
            {
                name = CurrentSkillLevel.MasteryLevels[0].MasteryName;
            }
            else
            {
                name = HeroSkillDefinition.SkillLevels[0].MasteryLevels[0].MasteryName;
            }
            return Gui.GetTexture(name, size, null);
        }
        return base.GetImage(size);
    }
}
