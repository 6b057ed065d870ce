/*
 * Describes a hero template loaded from XML. It names its affinity, class and politics definitions
 * by reference and resolves them only when first read. It merges their skills with its own into
 * the default unlocked skill list. GetDescriptorSet turns the level-0 descriptors of those skills
 * into effect sets, one per target kind. Skill trees and the level-up rule are resolved from their
 * references on each call.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

public class HeroDefinition : HeroSkillProviderDefinition, IDescriptorEffectSetProvider, IPrerequisiteProvider
{
    private HeroAffinityDefinition heroAffinityDefinition;

    private HeroClassDefinition heroClassDefinition;

    private HeroPoliticsDefinition heroPoliticsDefinition;

    #region Persistent properties

    public static readonly StaticString ReadOnlyCategory = "CategoryHero";

    [DefaultValue(false)]
    [XmlAttribute]
    public bool Hidden
    {
        get; set;
    }

    /// <summary>
    /// The localization key is built from Name, e.g. Name "Hero01" gives the key "%Hero01Title".
    /// </summary>
    [XmlIgnore]
    public string LocalizedName
    {
        get { return Gui.Localize("%" + Name + "Title"); }
    }

    [XmlIgnore]
    public HeroAffinityDefinition HeroAffinity
    {
        // Returns the cached field once it is set. Otherwise it resolves AffinityReference through
        // GetInstanceFromXmlReference, which receives the cache field by ref. Class and
        // HeroPolitics below follow the same pattern.
        get { return this.heroAffinityDefinition ?? XmlNamedReference.GetInstanceFromXmlReference<HeroAffinityDefinition>(new XmlNamedReference(AffinityReference), ref this.heroAffinityDefinition); }
    }

    [XmlIgnore]
    public StaticString Affinity
    {
        // Reading this resolves HeroAffinity first, so AffinityReference must name an existing
        // affinity definition.
        get { Game.AssertNotNull(HeroAffinity); return HeroAffinity.Affinity; }
    }

    [XmlIgnore]
    public HeroClassDefinition Class
    {
        get { return this.heroClassDefinition ?? XmlNamedReference.GetInstanceFromXmlReference<HeroClassDefinition>(new XmlNamedReference(ClassReference), ref this.heroClassDefinition); }
    }

    [XmlIgnore]
    public HeroPoliticsDefinition HeroPolitics
    {
        get { return this.heroPoliticsDefinition ?? XmlNamedReference.GetInstanceFromXmlReference<HeroPoliticsDefinition>(new XmlNamedReference(PoliticsReference), ref this.heroPoliticsDefinition); }
    }

    [XmlIgnore]
    public StaticString Politics
    {
        get { Game.AssertNotNull(HeroPolitics); return HeroPolitics.Politics; }
    }

    /// <summary>
    /// Each XmlElement maps one element name to a Prerequisite subclass, so a mix of these elements
    /// deserializes into this single array.
    /// </summary>
    [DefaultValue(null)]
    [XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
    [XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
    [XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
    [XmlElement(Type = typeof(StatisticPrerequisite), ElementName = "StatisticPrerequisite")]
    public Prerequisite[] Prerequisites { get; set; }

    /// <summary>
    /// These name references are only stored here; the HeroAffinity, Class and HeroPolitics
    /// properties resolve them to definitions.
    /// </summary>
    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "Affinity")]
    public XmlNamedReference AffinityReference { get; set; }  

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "Class")]
    public XmlNamedReference ClassReference { get; set; }  

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "Politics")]
    public XmlNamedReference PoliticsReference { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "ShipDesign")]
    public XmlNamedReference ShipDesignReference { get; set; }

    /// <summary>
    /// Repeated "SkillTree" elements collect into this array; GetSkillTrees resolves them.
    /// </summary>
    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "SkillTree")]
    public XmlNamedReference[] SkillTreesReferences { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "LevelUpRuleReference")]
    public XmlNamedReference LevelUpRuleReference { get; set; }

    #endregion

    public override DownloadableContentRestrictionCategory DownloadableContentRestrictionCategory
    {
        get
        {
            return DownloadableContentRestrictionCategory.Hero;
        }
    }

    public override string ToString()
    {
        return string.Format("{0}", this.LocalizedName, this.HeroAffinity, this.Class);
    }

    /// <summary>
    /// Unlike the lazy properties, this resolves LevelUpRuleReference on every call without
    /// caching, and yields null when nothing is found.
    /// </summary>
    public LevelUpRuleDefinition GetLevelUpRule()
    {
        LevelUpRuleDefinition result = null;
        XmlNamedReference.GetInstanceFromXmlReference(this.LevelUpRuleReference, ref result);
        if (result != null)
        {
            return result;
        }

        return null;
    }

    /// <summary>
    /// Falls back to an empty array, so callers such as GetMaximumMasteryLevel can loop without a
    /// null check.
    /// </summary>
    public HeroSkillTreeDefinition[] GetSkillTrees()
    {
        HeroSkillTreeDefinition[] result = null;
        XmlNamedReference.GetInstancesFromXmlReferences(this.SkillTreesReferences, ref result);
        if (result != null)
        {
            return result;
        }

        return new HeroSkillTreeDefinition[0];
    }

    /// <summary>
    /// Sums the maximum for masteryName over every skill tree and every skill the hero defines
    /// directly, e.g. trees giving 2 and 1 plus one own skill giving 1 return 4. The result is 0
    /// when nothing matches.
    /// </summary>
    public int GetMaximumMasteryLevel(StaticString masteryName)
    {
        HeroSkillTreeDefinition[] trees = this.GetSkillTrees();

        int result = 0;
        for (int i = 0; i < trees.Length; i++)
        {
            result += trees[i].GetMaximumMasteryLevel(masteryName);
        }

        if (SkillDefinitions != null)
        {
            for (int i = 0; i < this.SkillDefinitions.Length; i++)
            {
                result += this.SkillDefinitions[i].GetMaximumMasteryLevel(masteryName);
            }
        }

        return result;
    }

    /// <summary>
    /// Collects skills in a fixed order: the hero's own skills, then affinity, then class, then
    /// politics. A skill listed by more than one source is added again each time. Each provider is
    /// resolved here, so all three references must resolve.
    /// </summary>
    public List<HeroSkillDefinition> GetDefaultUnlockedSkills()
    {
        List<HeroSkillDefinition> list = new List<HeroSkillDefinition>();
        if (this.SkillDefinitions != null)
        {
            list.AddRange(this.SkillDefinitions);
        }

        Game.AssertNotNull(this.HeroAffinity);
        if (this.HeroAffinity.SkillDefinitions != null)
        {
            list.AddRange(this.HeroAffinity.SkillDefinitions);
        }

        Game.AssertNotNull(this.Class);
        if (this.Class.SkillDefinitions != null)
        {
            list.AddRange(this.Class.SkillDefinitions);
        }

        Game.AssertNotNull(this.HeroPolitics);
        if (this.HeroPolitics.SkillDefinitions != null)
        {
            list.AddRange(this.HeroPolitics.SkillDefinitions);
        }
        
        return list;
    }

    /// <summary>
    /// Only the Hero effect set is supported; any other request logs an error and returns null.
    /// </summary>
    public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
    {
        if (demandedSet != PanelFeatureEffectsSets.EffectSet.Hero)
        {
            Game.LogError("A HeroDefinition cannot provide Descriptor effect sets for something else than a hero.");
        }
        else
        {
            List<HeroSkillDefinition> defaultUnlockedSkills = this.GetDefaultUnlockedSkills();

            List<SimulationDescriptor> heroSimulationDescriptors = new List<SimulationDescriptor>();
            List<SimulationDescriptor> senateSimulationDescriptors = new List<SimulationDescriptor>();
            List<SimulationDescriptor> shipSimulationDescriptors = new List<SimulationDescriptor>();
            List<SimulationDescriptor> systemSimulationDescriptors = new List<SimulationDescriptor>();

            for (int i = 0; i < defaultUnlockedSkills.Count; i++)
            {
                // Level 0 is passed for every skill, so the sets show each default skill's
                // first-level effects.
                heroSimulationDescriptors.AddRange(defaultUnlockedSkills[i].GetHeroDescriptors(0));
                senateSimulationDescriptors.AddRange(defaultUnlockedSkills[i].GetSenateDescriptors(0));
                shipSimulationDescriptors.AddRange(defaultUnlockedSkills[i].GetShipDescriptors(0));
                systemSimulationDescriptors.AddRange(defaultUnlockedSkills[i].GetSystemDescriptors(0));
            }

            // One DescriptorEffectSet is added per target whose list is not empty, in the order
            // hero, senate, ship, system. For example, skills that only give ship descriptors
            // yield a single "%OnShip" set.
            List<DescriptorEffectSet> effectSets = new List<DescriptorEffectSet>();
            if (heroSimulationDescriptors.Count > 0)
            {
                effectSets.Add(new DescriptorEffectSet("%OnHero", "ClassHero", heroSimulationDescriptors));
            }

            if (senateSimulationDescriptors.Count > 0)
            {
                effectSets.Add(new DescriptorEffectSet("%OnSenate", "ClassCharacterSenator", senateSimulationDescriptors));
            }

            if (shipSimulationDescriptors.Count > 0)
            {
                effectSets.Add(new DescriptorEffectSet("%OnShip", "ClassShip", shipSimulationDescriptors));
            }

            if (systemSimulationDescriptors.Count > 0)
            {
                effectSets.Add(new DescriptorEffectSet("%OnSystem", "ClassColonizedStarSystem", systemSimulationDescriptors));
            }

            // When no target received descriptors the method returns null instead of an empty
            // list.
            if (effectSets.Count > 0)
            {
                return effectSets;
            }
        }

        return null;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
    }
}
