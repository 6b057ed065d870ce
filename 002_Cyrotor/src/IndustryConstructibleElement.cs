/*
 * Describes a constructible read from XML, with flags for how often it may be built, the names of
 * the elements it upgrades into, and a static index from a descriptor name to the names of the
 * constructibles carrying that descriptor. The index lives in static fields shared by every
 * instance. It is built from the IndustryConstructibleElement database on the first lookup, and
 * UninitializeConstructibleReferences drops it so the next lookup rebuilds it. Upgrade names
 * arrive as plain strings through the XML property, which mirrors them into StaticString values.
 * PostDeserialization then turns a missing list into an empty one and logs any entry that names
 * the element itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Xml serializable class automatically instanced by deserialization of <see cref="IndustryConstructibleElementDatabase"/>.
/// </summary>
public class IndustryConstructibleElement : ConstructibleElement
{
    #region StaticString SubCategory

    public static readonly StaticString SubCategoryOutpost = "SubCategoryOutpost";
    public static readonly StaticString SubCategoryColony = "SubCategoryColony";
    public static readonly StaticString SubCategoryTradingCompanyStructure = "SubCategoryTradingCompanyStructure";

    #endregion

    #region constructibleNamesByDescriptorName

    /// <summary>
    /// Both are shared by all instances: the flag guards the build, and the map stays null until
    /// the first build, so lookups go through the initializer.
    /// </summary>
    private static bool hasBeenInitialized = false;
    private static Dictionary<StaticString, List<StaticString>> constructibleNamesByDescriptorName = null;

    #endregion

    /// <summary>
    /// Holds the raw upgrade names as read from XML; the setter below keeps NextUpgradeName in step
    /// with it.
    /// </summary>
    private string[] nextUpgradeName;

    public IndustryConstructibleElement()
        : base()
    { }

    [XmlAttribute, DefaultValue(false)]
    public bool IsUnique { get; set; }

    /// <summary>
    /// Gets or sets a boolean indicating whether this colony building can only be built once.
    /// </summary>
    [XmlAttribute, DefaultValue(false)]
    public bool BuiltOnce { get; set; }

    /// <summary>
    /// Gets or sets a boolean indicating whether this colony building can only exist in one copy for the whole game.
    /// </summary>
    [XmlAttribute, DefaultValue(false)]
    public bool OncePerWorld { get; set; }

    /// <summary>
    /// Indicate if this special can have its constructible be refunded.
    /// </summary>
    [XmlAttribute, DefaultValue(false)]
    public bool IsRefundable { get; set; }

    [XmlIgnore]
    public StaticString[] NextUpgradeName { get; private set; }

    [XmlElement("NextUpgradeName")]
    public string[] XmlSerializableNextUpgradeName
    {
        get
        {
            return this.nextUpgradeName;
        }

        set
        {
            // Each assignment rebuilds the StaticString copy: {"A","B"} gives a two-entry
            // NextUpgradeName, and null sets it to null.
            this.nextUpgradeName = value;
            if (value != null)
            {
                this.NextUpgradeName = new StaticString[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    this.NextUpgradeName[i] = value[i];
                }
            }
            else
            {
                this.NextUpgradeName = null;
            }
        }
    }

    /// <summary>
    /// Gets a boolean indicating if this industry constructible element is a wonder, same thing as <see cref="OncePerWorld"/>
    /// </summary>
    [XmlIgnore]
    public bool IsWonder
    {
        get
        {
            return this.OncePerWorld;
        }
    }

    /// <summary>
    /// Returns the cached list itself rather than a copy, so a caller that changes it changes the
    /// index. A null or empty name, or a name no visible constructible carries, gives null.
    /// </summary>
    public static List<StaticString> GetConstructibleNamesByDescriptorName(StaticString descriptorName)
    {
        if (string.IsNullOrEmpty(descriptorName))
        {
            return null;
        }

        if (!hasBeenInitialized)
        {
            InitializeConstructibleReferences();
        }

        if (constructibleNamesByDescriptorName.ContainsKey(descriptorName))
        {
            return constructibleNamesByDescriptorName[descriptorName];
        }

        return null;
    }

    #region Difference Simulation - Bloc de code à synchroniser

    public static void InitializeConstructibleReferences()
    {
        if (hasBeenInitialized)
        {
            return;
        }

        var staticStringDatabase = Databases.GetDatabase<IndustryConstructibleElement>();

        Game.AssertNotNull(staticStringDatabase);

        // The flag is set before the map is filled, so a second call returns at once. Hidden
        // constructibles are skipped, and each name is added at most once per descriptor even if
        // that descriptor repeats.
        hasBeenInitialized = true;

        constructibleNamesByDescriptorName = new Dictionary<StaticString, List<StaticString>>();

        var constructibles = staticStringDatabase.GetValues();

        Game.AssertNotNull(constructibles);

        foreach (var constructible in constructibles)
        {
            if (constructible.Hidden)
            {
                continue;
            }

            var descriptors = constructible.GetDescriptors();

            foreach (var descriptor in descriptors)
            {
                List<StaticString> constructiblesWithThisDescriptor;

                // A new list is stored in the map only when its first name is added below; a fresh
                // list is empty, so that always happens.
                if (constructibleNamesByDescriptorName.ContainsKey(descriptor.Name))
                {
                    constructiblesWithThisDescriptor = constructibleNamesByDescriptorName[descriptor.Name];
                }
                else
                {
                    constructiblesWithThisDescriptor = new List<StaticString>();
                }

                if (!constructiblesWithThisDescriptor.Contains(constructible.Name))
                {
                    constructiblesWithThisDescriptor.Add(constructible.Name);
                    constructibleNamesByDescriptorName[descriptor.Name] = constructiblesWithThisDescriptor;
                }
            }
        }
    }

    /// <summary>
    /// Clears the map and resets the flag, so the next lookup or Initialize call rebuilds it from
    /// the current database contents.
    /// </summary>
    public static void UninitializeConstructibleReferences()
    {
        if (constructibleNamesByDescriptorName != null)
        {
            constructibleNamesByDescriptorName.Clear();
        }
        hasBeenInitialized = false;
    }

    #endregion

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // A missing NextUpgradeName element becomes an empty array, and through the setter
        // NextUpgradeName becomes empty too, so later code can iterate it without a null check.
        if (this.XmlSerializableNextUpgradeName == null)
        {
            this.XmlSerializableNextUpgradeName = new string[0];
        }
        else
        {
            for (int i = 0; i < this.NextUpgradeName.Length; i++)
            {
                // A self-reference is only reported; the entry stays in the list.
                if (this.Name == this.NextUpgradeName[i])
                {
                    Data.LogError("{0} '{1}' NextUpgrade cannot be itself.", this.GetType(), this.Name);
                }
            }
        }
    }
}
