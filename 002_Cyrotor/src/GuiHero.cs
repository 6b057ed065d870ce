/*
 * Wraps a hero for the GUI, either around a live Hero or around only a HeroDefinition looked up by
 * name, and exposes the values that tooltips and panels display. Most properties ask the live Hero
 * first. When there is none, they fall back to definition data, fixed defaults, or the academy
 * level captured at construction. Simulation property values come from the hero first and then
 * from its ship. The ship design comes from the hero's ship or, for definition-only wrappers, from
 * the ship design repository through the definition's reference.
 */
using System.Collections.Generic;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game;

public class GuiHero : GuiWrapper, IHeroShipProvider, IImageProvider, IDescriptorEffectSetProvider, IPropertiesProvider
{
    /// <summary>
    /// Name of the GUI element that AssignmentGuiElement returns when the hero has no role or no
    /// assignation.
    /// </summary>
    private static readonly StaticString HeroAssignmentNoneGuiElementName = "HeroAssignmentNone";

    /// <summary>
    /// Set only by the definition-name constructor and stays 0 for wrappers built from a live Hero.
    /// Level falls back to it when there is no hero and no positive explicit level.
    /// </summary>
    private int academyLevel;

    /// <summary>
    /// Explicit level from the three-argument constructor; Level uses it only when it is above
    /// zero.
    /// </summary>
    private int level;

    /// <summary>
    /// Live-hero wrapper: both Hero and HeroDefinition are set, and every hero-backed property
    /// reads the live object.
    /// </summary>
    public GuiHero(Hero hero) : base(hero.Definition.Name)
    {
        this.Hero = hero;
        this.HeroDefinition = hero.Definition;
    }

    /// <summary>
    /// Definition-only wrapper: Hero stays null. A missing definition is logged, not thrown, so
    /// HeroDefinition can be null and the properties that check it return their last default.
    /// </summary>
    public GuiHero(StaticString heroDefinitionName) : base(heroDefinitionName)
    {
        IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(true);
        Game.AssertNotNull(database);
        HeroDefinition heroDefinition;
        if (!database.TryGetValue(heroDefinitionName, out heroDefinition))
        {
            Gui.LogError("Could not find Hero definition '{0}'", new object[] { heroDefinitionName });
        }
        this.HeroDefinition = heroDefinition;
        // The academy level is copied once here, so later academy changes do not reach this
        // wrapper's Level.
        IGameService gameService = Services.GetService<IGameService>();
        Gui.Assert(gameService != null);
        Game game = gameService.Game as Game;
        Gui.Assert(game != null);
        Academy academy = game.Academy;
        Gui.Assert(academy != null);
        this.academyLevel = academy.Level;
    }

    /// <summary>
    /// Chains to the name constructor, so the definition lookup and academy snapshot still happen
    /// before level is stored.
    /// </summary>
    public GuiHero(StaticString heroDefinitionName, int level) : this(heroDefinitionName)
    {
        this.level = level;
    }

    public Hero Hero { get; private set; }

    public HeroDefinition HeroDefinition { get; private set; }

    /// <summary>
    /// Reads Hero.HeroShip and is null for definition-only wrappers; GetPropertyValue uses it as
    /// the second source of simulation values.
    /// </summary>
    public Ship Ship
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.HeroShip;
            }
            return null;
        }
    }

    /// <summary>
    /// Order: the live hero's ship design, then a repository lookup by the definition's
    /// ShipDesignReference, otherwise null.
    /// </summary>
    public ShipDesign ShipDesign
    {
        get
        {
            if (this.Hero != null && this.Hero.Ship != null)
            {
                return this.Hero.Ship.ShipDesign;
            }
            if (this.HeroDefinition != null)
            {
                IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
                ShipDesign result = null;
                if (shipDesignRepositoryService.TryGetValue(this.HeroDefinition.ShipDesignReference, out result))
                {
                    return result;
                }
                return null;
            }
            return null;
        }
    }

    public override string TooltipClass
    {
        get { return "Hero"; }
    }

    public override string Category
    {
        get { return "CategoryHero"; }
    }

    public string ShipTitle
    {
        get { return this.ShipDesign.LocalizedName; }
    }

    public float Experience
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.Experience;
            }
            if (this.HeroDefinition != null)
            {
                return 0f;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Definition-only wrappers report a fixed 100. Together with Experience returning 0, progress
    /// reads 0 of 100.
    /// </summary>
    public float NextLevelRequestedExperience
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.NextLevelRequestedExperience;
            }
            if (this.HeroDefinition != null)
            {
                return 100f;
            }
            return 0f;
        }
    }

    /// <summary>
    /// Priority: the live hero's level, then a positive explicit level, then the academy snapshot,
    /// otherwise 0. Example: with academy level 5, GuiHero(name, 3) returns 3, while GuiHero(name)
    /// returns 5.
    /// </summary>
    public int Level
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.Level;
            }
            if (this.level > 0)
            {
                return this.level;
            }
            if (this.HeroDefinition != null)
            {
                return this.academyLevel;
            }
            return 0;
        }
    }

    public override string Title
    {
        get { return (this.Hero != null) ? this.Hero.LocalizedName : base.Title; }
    }

    public override string Description
    {
        get { return base.Description; }
    }

    /// <summary>
    /// Returns the literal "None" without a hero or owning empire. Otherwise it returns the owner's
    /// leader and faction text, built relative to the player empire.
    /// </summary>
    public string HeroOwner
    {
        get 
        {
            string text = "None";
            if (this.Hero != null && this.Hero.Empire != null)
            {
                GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.Hero.Empire);
                text = guiEmpire.GetLeaderAndFaction(Gui.PlayerEmpire, true, true);
            }
            return text;
        }
    }

    /// <summary>
    /// Builds a new GuiHeroProperty on every read, tagged with the affinity category so its tooltip
    /// groups correctly; HeroClass does the same with the class category.
    /// </summary>
    public GuiHeroProperty HeroAffinity
    {
        get
        {
            return new GuiHeroProperty(this.HeroDefinition.AffinityReference, "CategoryHeroAffinity");
        }
    }

    public GuiPolitics HeroPolitics
    {
        get
        {
            return Gui.GuiWrapperProviderService.GetGuiPolitics(this.HeroDefinition.Politics);
        }
    }

    public GuiHeroProperty HeroClass
    {
        get
        {
            return new GuiHeroProperty(this.HeroDefinition.ClassReference, "CategoryHeroClass");
        }
    }

    /// <summary>
    /// Uses the hero's next valid node position. If there is no hero, the position is invalid, or
    /// no game node exists there, it returns "-".
    /// </summary>
    public string LocationName
    {
        get
        {
            if (this.Hero != null)
            {
                NodePosition nextValidNodePosition = this.Hero.GetNextValidNodePosition();
                if (nextValidNodePosition != NodePosition.Invalid)
                {
                    IPositioningService positioningService = Services.GetService<IPositioningService>();
                    GameNode gameNode = positioningService.GetGameNode(nextValidNodePosition);
                    if (gameNode != null)
                    {
                        return Gui.Localize(gameNode.Name.ToString());
                    }
                }
            }
            return "-";
        }
    }

    /// <summary>
    /// Goes through GetPropertyValue, so the hero's own value wins over a ship property of the same
    /// name.
    /// </summary>
    public float HeroHealth
    {
        get { return this.GetPropertyValue(SimulationProperties.Hero.Health); }
    }

    /// <summary>
    /// Turns until healed, rounded up, with health measured out of 100. Example: health 70 at 6 per
    /// turn gives 30 / 6 = 5 exactly, so 5. At 4 per turn it gives 7.5, so 1 + 7 = 8.
    /// </summary>
    public int HeroRecoveryTurns
    {
        get
        {
            if (this.IsInjured)
            {
                float missingHealth = 100f - this.HeroHealth;
                float healthPerTurn = this.Hero.GetPropertyValue(SimulationProperties.Hero.HealthPerTurn);
                float turnsToHeal = missingHealth / healthPerTurn;
                // The whole-number check stops an exact division from gaining an extra turn.
                return Mathf.Round(turnsToHeal) == turnsToHeal ? (int)turnsToHeal : (1 + Mathf.FloorToInt(turnsToHeal));
            }
            return 0;
        }
    }

    /// <summary>
    /// Health and MaximumHealth look at the hero first and then the ship. ShipHealth and
    /// ShipMaximumHealth read the ship directly.
    /// </summary>
    public float Health
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.Health); }
    }

    public float MaximumHealth
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.MaximumHealth); }
    }

    public float ShipHealth
    {
        get { return this.Ship.GetPropertyValue(SimulationProperties.Ship.Health); }
    }

    public float ShipMaximumHealth
    {
        get { return this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth); }
    }

    public bool IsInjured
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.IsInjured();
            }
            return false;
        }
    }

    public float Upkeep
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.Upkeep;
            }
            return 0f;
        }
    }

    public string AssignmentName
    {
        get
        {
            if (this.Hero != null && this.Hero.Role != null && this.Hero.Role.Assignation != null)
            {
                return this.Hero.Role.Assignation.AssignmentName;
            }
            // Localization key used when there is no hero, role or assignation.
            return "%HeroAssignmentNoneTitle";
        }
    }

    public GuiElement AssignmentGuiElement
    {
        get
        {
            GuiElement result;
            if (this.Hero != null && this.Hero.Role != null && this.Hero.Role.Assignation != null)
            {
                result = Gui.GetGuiElement(this.Hero.Role.Assignation.AssignmentGuiElementName);
            }
            else
            {
                result = Gui.GetGuiElement(GuiHero.HeroAssignmentNoneGuiElementName);
            }
            return result;
        }
    }

    public int AssignmentCooldown
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.GetAssignmentCooldownTurnsRemaining();
            }
            return 0;
        }
    }

    /// <summary>
    /// True as soon as a role exists, even without an assignation. So IsAssigned can be true while
    /// AssignmentName still gives the none title.
    /// </summary>
    public bool IsAssigned
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.Role != null;
            }
            return false;
        }
    }

    public int AvailableSkillPoints
    {
        get
        {
            if (this.Hero != null)
            {
                return this.Hero.AvailableSkillPoints;
            }
            return 0;
        }
    }

    public int SpentSkillPoints
    {
        get { return (this.Hero != null) ? this.Hero.SpentSkillPoints : 0; }
    }

    /// <summary>
    /// Accepts any non-null, non-empty name; heroDefinition and localizedError are not read or
    /// changed.
    /// </summary>
    public static bool IsHeroNameValid(HeroDefinition heroDefinition, string name, ref string localizedError)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Texture of the ship design's hull GUI element at the requested size.
    /// </summary>
    public Texture2D GetShipImage(string size)
    {
        return Gui.GetTexture(this.ShipDesign.HullGuiElementName, size, null);
    }

    public int GetMasteryLevel(StaticString masteryName)
    {
        if (this.Hero != null)
        {
            return this.Hero.GetMasteryLevel(masteryName);
        }
        return 0;
    }

    /// <summary>
    /// Reads the definition, so it also works for definition-only wrappers; GetMasteryLevel returns
    /// 0 without a live hero.
    /// </summary>
    public int GetMaximumMasteryLevel(StaticString className)
    {
        if (this.HeroDefinition != null)
        {
            return this.HeroDefinition.GetMaximumMasteryLevel(className);
        }
        return 0;
    }

    /// <summary>
    /// -1 separates "no hero" from a hero at level 0; GuiHeroSkill.HasPendingLevels compares this
    /// value with the panel's total level.
    /// </summary>
    public int GetHeroSkillLevel(HeroSkillDefinition definition)
    {
        return (this.Hero != null) ? this.Hero.GetSkillLevel(definition) : -1;
    }

    /// <summary>
    /// The live hero's skill trees, otherwise the trees listed by the definition.
    /// </summary>
    public HeroSkillTreeDefinition[] GetSkillTrees()
    {
        return (this.Hero != null) ? this.Hero.SkillTrees : this.HeroDefinition.GetSkillTrees();
    }

    /// <summary>
    /// Lazily yields a GuiSkill for each unlocked skill with at least one senate descriptor.
    /// Hero.UnlockedSkills is read during enumeration, not at call time.
    /// </summary>
    public IEnumerable<GuiSkill> GetSenateGuiSkills()
    {
        for (int i = 0; i < this.Hero.UnlockedSkills.Count; i++)
        {
            HeroSkill skill = this.Hero.UnlockedSkills[i];
            if (skill.SenateDescriptors.Length > 0)
            {
                yield return new GuiSkill(skill, this.Hero);
            }
        }
        yield break;
    }

    /// <summary>
    /// Null rather than an empty list when there is no live hero.
    /// </summary>
    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        if (this.Hero != null)
        {
            return this.Hero.GetDescriptorSet(demandedSet);
        }
        return null;
    }

    /// <summary>
    /// Only a HeroGuiElement can load a model; any other or missing element gives null.
    /// </summary>
    public GameObject LoadModel()
    {
        HeroGuiElement heroGuiElement = base.guiElement as HeroGuiElement;
        if (heroGuiElement != null)
        {
            return heroGuiElement.LoadModel();
        }
        return null;
    }

    /// <summary>
    /// A hero property wins over a ship property with the same name, and 0 comes back when neither
    /// has it. Virtual so subclasses can change the lookup.
    /// </summary>
    public virtual float GetPropertyValue(StaticString propertyName)
    {
        if (this.Hero != null && this.Hero.HasProperty(propertyName))
        {
            return this.Hero.GetPropertyValue(propertyName);
        }
        if (this.Ship != null && this.Ship.HasProperty(propertyName))
        {
            return this.Ship.GetPropertyValue(propertyName);
        }
        return 0f;
    }

    /// <summary>
    /// Fills copy from the live hero, or sets it up as a dummy from the definition. global:: picks
    /// the Hero type instead of this class's Hero property.
    /// </summary>
    public void InitializeCopy(Hero copy)
    {
        if (this.Hero != null)
        {
            global::Hero.InitializeCopy(this.Hero, copy);
            return;
        }
        global::Hero.InitializeDummy(this.HeroDefinition, copy);
    }
}
