/*
 * Records one skill a hero holds at a given level. It exposes that level's descriptors and
 * encounter plays through its definition. Only the level and the definition's name are serialized.
 * After deserialization, Load must run to look the definition up by name again before any
 * descriptor property is read.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class HeroSkill : ISerializable
{
    StaticString heroSkillDefinitionReference;

    /// <summary>
    /// The definition's name is stored so that SerializeAttributes can write it without the
    /// definition object.
    /// </summary>
    public HeroSkill(HeroSkillDefinition definition, int level)
    {
        this.Definition = definition;
        this.Level = level;
        this.heroSkillDefinitionReference = this.Definition.Name;
    }

    /// <summary>
    /// Used for deserialization; Definition stays null until Load succeeds.
    /// </summary>
    protected HeroSkill()
    { }

    public HeroSkillDefinition Definition
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the <see cref="SimulationDescriptor">HeroSkillDescriptors</see> to add to a <see cref="Hero"/> for this skill at the current level.
    /// </summary>
    public SimulationDescriptor[] HeroDescriptors
    {
        // These descriptor properties all ask the definition for the current Level, so changing
        // Level changes what they return.
        get { return this.Definition.GetHeroDescriptors(this.Level); }
    }

    /// <summary>
    /// Gets the <see cref="SimulationDescriptor">HeroSkillDescriptors</see> to add to a <see cref="Senate"/> for this skill at the current level.
    /// </summary>
    public SimulationDescriptor[] SenateDescriptors
    {
        get { return this.Definition.GetSenateDescriptors(this.Level); }
    }

    public SimulationDescriptor[] ShipDescriptors
    {
        get { return this.Definition.GetShipDescriptors(this.Level); }
    }

    public SimulationDescriptor[] SystemDescriptors
    {
        get { return this.Definition.GetSystemDescriptors(this.Level); }
    }

    public EncounterPlayDefinition[] EncounterPlayDefinitions
    {
        get { return this.Definition.GetEncounterPlayDefinitions(this.Level); }
    }

    public int Level
    {
        get;
        set;
    }

    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Level = serializer.SerializeAttribute<int>("Level", this.Level);
        this.heroSkillDefinitionReference = serializer.SerializeAttribute<StaticString>("SkillDefinition", this.heroSkillDefinitionReference);
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    { }

    /// <summary>
    /// If the name is missing from the database, an error is logged and Definition keeps its
    /// previous value.
    /// </summary>
    public void Load()
    {
        Game.Assert(!string.IsNullOrEmpty(this.heroSkillDefinitionReference));

        HeroSkillDefinition heroSkillDefinition;
        IDatabase<HeroSkillDefinition> database = Databases.GetDatabase<HeroSkillDefinition>(false);
        if (database.TryGetValue(this.heroSkillDefinitionReference, out heroSkillDefinition))
        {
            this.Definition = heroSkillDefinition;
        }
        else
        {
            Game.LogError("Could not retrieve HeroSkillDefinition '{0}'", this.heroSkillDefinitionReference);
        }
    }

    public HeroSkillDefinition.HeroSkillLevelDefinition GetCurrentSkillLevelDefinition()
    {
        // Level is used directly as the array index, so level 0 is the first entry in SkillLevels.
        return this.Definition.SkillLevels[this.Level];
    }

    public HeroSkillDefinition.HeroSkillLevelDefinition GetNextSkillLevelDefinition()
    {
        // Returns null at the last level, e.g. with 3 levels and Level 2 the check 3 < 3 fails.
        if (this.Level + 1 < this.Definition.SkillLevels.Length)
        {
            return this.Definition.SkillLevels[this.Level + 1];
        }

        return null;
    }
}
