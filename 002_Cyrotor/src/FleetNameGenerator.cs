/*
 * Produces a sequence of fleet names from a FleetNameMappingDefinition, where each name is a
 * digit, an adjective and a title, all held as localization keys. FindFleetNameMappingDefinition
 * picks a faction's definition from the database and falls back to the "Default" entry; the
 * constructor pairs that definition with fresh Settings. Each GenerateFleetName call reads the
 * cursor held in Settings and then advances it. The adjective index steps through the chosen
 * title's adjectives, and each time it wraps, the digit steps modulo 10. The definition and the
 * cursor are both saved, so a reloaded generator continues the same sequence.
 */
#region Using Directives

using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using Cyrotor.Utilities;


#endregion

public class FleetNameGenerator : ISerializable
{
    #region Constants

    /// <summary>
    /// Database key used for every PirateFaction in place of the faction's own affinity mapping
    /// name.
    /// </summary>
    public static readonly StaticString AffinityMappingPirates = "AffinityMappingMinorFactionPirates";

    /// <summary>
    /// Fallback key, used when a faction has no affinity mapping or no definition matches it.
    /// </summary>
    private static readonly StaticString ReadOnlyDefaultDefinition = "Default";

    /// <summary>
    /// Keeps the digit in 0..9; the digit advances by one for each full pass over a title's
    /// adjectives.
    /// </summary>
    private const int FleetNameDigitModulo = 10;

    #endregion

    /// <summary>
    /// Cursor into the definition; GenerateFleetName advances it and SerializeElements persists it.
    /// </summary>
    private FleetNameGenerator.Settings settings;

    private FleetNameMappingDefinition definition;

    public FleetNameGenerator(FleetNameMappingDefinition definition)
    {
        if (definition == null)
            throw new ArgumentNullException("definition");
        this.definition = definition;
        this.settings = new FleetNameGenerator.Settings();
    }

    /// <summary>
    /// Leaves both fields null; SerializeElements is what fills them, so GenerateFleetName needs
    /// that call first on an instance built this way.
    /// </summary>
    private FleetNameGenerator()
    {
    }

    /// <summary>
    /// Returns null only when neither the faction's key nor "Default" is in the database. Every
    /// fallback is logged: an error when null is returned, a warning when the default is used.
    /// </summary>
    public static FleetNameMappingDefinition FindFleetNameMappingDefinition(Faction faction)
    {
        IDatabase<FleetNameMappingDefinition> database = Databases.GetDatabase<FleetNameMappingDefinition>(false);
        FleetNameMappingDefinition nameMappingDefinition = null;
        if (faction.AffinityMapping == null)
        {
            if (!database.TryGetValue(FleetNameGenerator.ReadOnlyDefaultDefinition, out nameMappingDefinition))
            {
                Gui.LogError("AffinityMapping is null (save compatibility). No default definition either.");
                return null;
            }
            Gui.LogWarning("AffinityMapping is null (save compatibility). Fallbacked to default definition.");
            return nameMappingDefinition;
        }
        else
        {
            // All pirate factions share one mapping, whatever their affinity mapping is named.
            StaticString key = faction is PirateFaction ? AffinityMappingPirates : faction.AffinityMapping.Name;
            if (!database.TryGetValue(key, out nameMappingDefinition))
            {
                if (!database.TryGetValue(FleetNameGenerator.ReadOnlyDefaultDefinition, out nameMappingDefinition))
                {
                    Gui.LogError("No FleetNameMappingDefinition matching '{0}'. No default definition either.", new object[1] { faction.AffinityMapping.Name });
                    return null;
                }
                Gui.LogWarning("No FleetNameMappingDefinition matching '{0}'. Fallbacked to default definition.", new object[1] { faction.AffinityMapping.Name });
                return nameMappingDefinition;
            }
            else
                return nameMappingDefinition;
        }
    }

    public FleetNameGenerator.Result GenerateFleetName()
    {
        // A TitleIndex of -1 (the Settings default), or one outside the current titles, picks a
        // title at random with a clock-based seed. The choice is stored, so later calls keep that
        // title.
        if (this.settings.TitleIndex < 0 || this.settings.TitleIndex >= this.definition.FleetNameTitles.Length)
        {
            Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)DateTime.Now.Ticks);
            this.settings.TitleIndex = random.Next(this.definition.FleetNameTitles.Length);
        }
        // Captured before any advance, so the returned digit belongs to this name rather than the
        // next one.
        int digitIndex = this.settings.DigitIndex;
        FleetNameMappingDefinition.FleetNameTitle fleetNameTitle = this.definition.FleetNameTitles[this.settings.TitleIndex];
        if (this.settings.AdjectiveIndex < 0 || this.settings.AdjectiveIndex > fleetNameTitle.FleetNameAdjectives.Length)
            throw new IndexOutOfRangeException();
        FleetNameMappingDefinition.FleetNameAdjective fleetNameAdjective = fleetNameTitle.FleetNameAdjectives[this.settings.AdjectiveIndex];
        // Example with 3 adjectives and digit 0: calls yield adjectives 0, 1, 2 with digit 0. The
        // third call wraps AdjectiveIndex to 0 and raises the digit to 1, so the fourth call
        // yields adjective 0 with digit 1. After digit 9 the digit returns to 0.
        this.settings.AdjectiveIndex = (this.settings.AdjectiveIndex + 1) % fleetNameTitle.FleetNameAdjectives.Length;
        if (this.settings.AdjectiveIndex == 0)
        {
            this.settings.DigitIndex = (this.settings.DigitIndex + 1) % FleetNameGenerator.FleetNameDigitModulo;
        }
        return new FleetNameGenerator.Result(digitIndex, fleetNameTitle.LocalizationKey, fleetNameAdjective.LocalizationKey);
    }

    public string GenerateLocalizedFleetName()
    {
        FleetNameGenerator.Result generateFleetName = this.GenerateFleetName();
        // The digit's key is built by appending the number to "%FleetNameDigit". The format key
        // then receives the digit, the adjective and the title, in that order.
        return Gui.Localize("%FleetNameFormat", Gui.Localize("%FleetNameDigit" + generateFleetName.DigitIndex), Gui.Localize((string)generateFleetName.AdjectiveLocalizationKey), Gui.Localize((string)generateFleetName.TitleLocalizationKey));
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The definition is written as a database reference and resolved through the
        // FleetNameMappingDefinition database on load, so this one method both saves and restores
        // both fields.
        DatabaseElementSerializer<FleetNameMappingDefinition> element = new DatabaseElementSerializer<FleetNameMappingDefinition>(this.definition, Databases.GetDatabase<FleetNameMappingDefinition>(false));
        this.definition = (FleetNameMappingDefinition)serializer.SerializeElement<DatabaseElementSerializer<FleetNameMappingDefinition>>("Definition", element);
        this.settings = serializer.SerializeElement<FleetNameGenerator.Settings>("Settings", this.settings);
    }

    /// <summary>
    /// Unlocalized parts of one name; DigitIndex is always in 0..9.
    /// </summary>
    public struct Result
    {
        public int DigitIndex;
        public StaticString TitleLocalizationKey;
        public StaticString AdjectiveLocalizationKey;

        public Result(int digitIndex, StaticString titleLocalizationKey, StaticString adjectiveLocalizationKey)
        {
            this.DigitIndex = digitIndex;
            this.TitleLocalizationKey = titleLocalizationKey;
            this.AdjectiveLocalizationKey = adjectiveLocalizationKey;
        }
    }

    /// <summary>
    /// Starts at digit 0, adjective 0 and title -1 (none chosen), so the first GenerateFleetName
    /// picks a title. All three values are stored as attributes.
    /// </summary>
    public class Settings : ISerializable
    {
        public int DigitIndex;
        public int TitleIndex;
        public int AdjectiveIndex;

        public Settings()
        {
            this.DigitIndex = 0;
            this.TitleIndex = -1;
            this.AdjectiveIndex = 0;
        }

        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.DigitIndex = serializer.SerializeAttribute<int>("DigitIndex", this.DigitIndex);
            this.TitleIndex = serializer.SerializeAttribute<int>("TitleIndex", this.TitleIndex);
            this.AdjectiveIndex = serializer.SerializeAttribute<int>("AdjectiveIndex", this.AdjectiveIndex);
        }

        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
        }
    }
}
