/*
 * Describes a researchable element and keeps four static lookup tables shared by every instance:
 * unlocks per technology, technology names per descriptor name, required technologies per
 * technology, and incompatible technologies per technology. InitializeTechnologyReferences builds
 * all four in one pass from the science, unlock and technology link databases. Each public lookup
 * builds them on first use when the flag is unset. UninitializeUnlocksByTechnology clears the flag
 * so the next lookup rebuilds them. Separately, IsResearched tests an instance's descriptors
 * against a research simulation object.
 */
#region
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
#endregion

public class ScienceConstructibleElement : ConstructibleElement
{
    public enum State
    {
        NotAvailable = 0,
        Available = 1,
        Disabled = 2,
        Queued = 3,
        InProgress = 4,
        Researched = 5,
    }

    /// <summary>
    /// Bit flags, so one technology can carry Affinity and Quest at once, with value 3.
    /// </summary>
    [Flags]
    public enum TechnologyFlag
    {
        None = 0,
        Affinity = 1,
        Quest = 2,
    }

    /// <summary>
    /// Pairs an unlock datatable element with the UnlockHidden setting of the technology
    /// prerequisite that linked it.
    /// </summary>
    public class Unlockable
    {
        public Unlockable(UnlockDatatableElement element, bool hidden)
        {
            this.Element = element;
            this.Hidden = hidden;
        }
        public UnlockDatatableElement Element { get; private set; }
        public StaticString Name { get { return Element.Name; } }
        public bool Hidden { get; private set; }
    }

    /// <summary>
    /// Keyed by technology name and filled from the non-inverted technology prerequisites of unlock
    /// elements.
    /// </summary>
    private static Dictionary<StaticString, List<Unlockable>> unlocksByTechnologies;
    /// <summary>
    /// Keyed by descriptor name; each list holds a given technology name at most once.
    /// </summary>
    private static Dictionary<StaticString, List<StaticString>> technologyNamesByDescriptorNames;
    /// <summary>
    /// Keyed by target technology name; holds the sources of every dependency link that targets it.
    /// </summary>
    private static Dictionary<StaticString, List<ScienceConstructibleElement>> requiredTechnologiesByTechnologyName;
    private static Dictionary<StaticString, List<ScienceConstructibleElement>> incompatibleTechnologiesByTechnologyName;

    /// <summary>
    /// Set before the tables are filled, so a nested call made during filling returns early;
    /// cleared by UninitializeUnlocksByTechnology.
    /// </summary>
    private static bool hasBeenInitialized = false;

    /// <summary>
    /// One path per descriptor, built on the first IsResearched call and reused after, so later
    /// changes to Descriptors are not seen.
    /// </summary>
    private SimulationPath[] simulationPaths;

    public ScienceConstructibleElement()
        : base()
    { }

    [XmlAttribute("TechnologyFlags")]
    [DefaultValue(TechnologyFlag.None)]
    public TechnologyFlag TechnologyFlags { get; set; }
    [XmlAttribute("AutoUnlock")]
    [DefaultValue(false)]
    public bool AutoUnlock { get; set; }

    /// <summary>
    /// Returns the table's own list, not a copy, so a caller that changes it changes the shared
    /// table. Returns null for a null or empty name, or for a descriptor that no listed technology
    /// carries.
    /// </summary>
    public static List<StaticString> GetTechnologyNamesByDescriptor(StaticString descriptorName)
    {
        if (string.IsNullOrEmpty(descriptorName))
        { return null; }
        if (!ScienceConstructibleElement.hasBeenInitialized)
        { ScienceConstructibleElement.InitializeTechnologyReferences(); }
        if (ScienceConstructibleElement.technologyNamesByDescriptorNames.ContainsKey(descriptorName))
        { return ScienceConstructibleElement.technologyNamesByDescriptorNames[descriptorName]; }
        return null;
    }

    /// <summary>
    /// Returns at once when already built; otherwise the flag is set before any table is filled.
    /// All four dictionaries are replaced with new ones, so a rebuild drops every earlier entry.
    /// </summary>
    public static void InitializeTechnologyReferences()
    {
        IDatabase<ScienceConstructibleElement> database = Databases.GetDatabase<ScienceConstructibleElement>(false);
        if (ScienceConstructibleElement.hasBeenInitialized)
        {
            return;
        }
        ScienceConstructibleElement.hasBeenInitialized = true;
        ScienceConstructibleElement.technologyNamesByDescriptorNames = new Dictionary<StaticString, List<StaticString>>();
        ScienceConstructibleElement.unlocksByTechnologies = new Dictionary<StaticString, List<Unlockable>>();
        ScienceConstructibleElement.requiredTechnologiesByTechnologyName = new Dictionary<StaticString, List<ScienceConstructibleElement>>();
        ScienceConstructibleElement.incompatibleTechnologiesByTechnologyName = new Dictionary<StaticString, List<ScienceConstructibleElement>>();
        ScienceConstructibleElement[] technologyValues = database.GetValues();
        IDatabase<UnlockDatatableElement> unlockDatatableElementDatabase = Databases.GetDatabase<UnlockDatatableElement>(false);
        UnlockDatatableElement[] unlockDatatableElementValues = unlockDatatableElementDatabase.GetValues();
        // Unlocks are collected only when both databases return values; otherwise the unlock table
        // stays empty.
        if (technologyValues != null && unlockDatatableElementValues != null)
        {
            for (int ii = 0; ii < unlockDatatableElementValues.Length; ii++)
            {
                UnlockDatatableElement element = unlockDatatableElementValues[ii];

                // Technology prerequisites come from the element's direct prerequisites and from
                // every prerequisite nested in its meta prerequisites; other prerequisite kinds
                // are ignored.
                var technologyPrerequisites = new List<TechnologyPrerequisite>();
                var prerequisiteProvider = element as IPrerequisiteProvider;
                if (prerequisiteProvider != null && prerequisiteProvider.Prerequisites != null)
                {
                    for (int j = 0; j < prerequisiteProvider.Prerequisites.Length; j++)
                    {
                        var prerequisite = prerequisiteProvider.Prerequisites[j] as TechnologyPrerequisite;
                        if (prerequisite != null)
                        {
                            technologyPrerequisites.Add(prerequisite);
                        }
                    }
                }
                var metaPrerequisiteProvider = element as IMetaPrerequisiteProvider;
                if (metaPrerequisiteProvider != null && metaPrerequisiteProvider.MetaPrerequisites != null)
                {
                    for (int j = 0; j < metaPrerequisiteProvider.MetaPrerequisites.Length; j++)
                    {
                        var metaPrerequisite = metaPrerequisiteProvider.MetaPrerequisites[j];
                        for (int i = 0; i < metaPrerequisite.Prerequisites.Length; i++)
                        {
                            var prerequisite = metaPrerequisite.Prerequisites[i] as TechnologyPrerequisite;
                            if (prerequisite != null)
                            {
                                technologyPrerequisites.Add(prerequisite);
                            }
                        }
                    }
                }

                for (int i = 0; i < technologyPrerequisites.Count; i++)
                {
                    TechnologyPrerequisite prerequisite = technologyPrerequisites[i];
                    // Inverted prerequisites are skipped, so they never register an unlock.
                    if (prerequisite.Inverted)
                    {
                        continue;
                    }
                    // The element is added to every technology that has a descriptor named by the
                    // prerequisite. An element that matches the same technology through two
                    // prerequisites is added twice.
                    for (int jj = 0; jj < technologyValues.Length; jj++)
                    {
                        ConstructibleElement constructibleElement = technologyValues[jj];
                        if (constructibleElement.Descriptors == null)
                        { continue; }
                        if (!Array.Exists(constructibleElement.Descriptors, delegate(SimulationDescriptor descriptorReference) { return descriptorReference.Name == prerequisite.SimulationDescriptorReference; }))
                        { continue; }
                        if (!ScienceConstructibleElement.unlocksByTechnologies.ContainsKey(constructibleElement.Name))
                        { ScienceConstructibleElement.unlocksByTechnologies[constructibleElement.Name] = new List<Unlockable>(); }
                        ScienceConstructibleElement.unlocksByTechnologies[constructibleElement.Name].Add(new Unlockable(element, prerequisite.UnlockHidden));
                    }
                }
            }
        }
        // Pageless technology definitions are left out of the descriptor table, so
        // GetTechnologyNamesByDescriptor never returns them; other elements map each of their
        // descriptor names to their own name.
        for (int ii = 0; ii < technologyValues.Length; ii++)
        {
            ScienceConstructibleElement constructibleElement = technologyValues[ii];
            TechnologyDefinition technologyDefinition = constructibleElement as TechnologyDefinition;
            if (technologyDefinition != null && technologyDefinition.Visibility == TechnologyDefinitionVisibility.Pageless)
            {
                continue;
            }

            foreach (SimulationDescriptor simulationDescriptor in constructibleElement.GetDescriptors())
            {
                if (!ScienceConstructibleElement.technologyNamesByDescriptorNames.ContainsKey(simulationDescriptor.Name))
                { ScienceConstructibleElement.technologyNamesByDescriptorNames[simulationDescriptor.Name] = new List<StaticString>(); }
                if (!ScienceConstructibleElement.technologyNamesByDescriptorNames[simulationDescriptor.Name].Contains(constructibleElement.Name))
                { ScienceConstructibleElement.technologyNamesByDescriptorNames[simulationDescriptor.Name].Add(constructibleElement.Name); }
            }
        }
        // Runs the link definitions' own initialization before their source and target references
        // are read below.
        TechnologyLinkDefinition.InitializeTechnologyReferences();
        IDatabase<TechnologyLinkDefinition> TechnologyLinkDefinitionDatabase = Databases.GetDatabase<TechnologyLinkDefinition>(false);
        Game.AssertNotNull(TechnologyLinkDefinitionDatabase);
        foreach (var technologyLinkDefinition in TechnologyLinkDefinitionDatabase.GetValues())
        {
            // A link missing either reference list adds nothing.
            if (technologyLinkDefinition.TargetTechnologyReferences == null
                || technologyLinkDefinition.SourceTechnologyReferences == null)
                continue;

                // initialize required technologies
            if (technologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeDependency)
            {
                // Dependency link: every target gets every source as a required technology. For
                // sources S1, S2 and targets T1, T2, both T1 and T2 get [S1, S2]; the same pair
                // appearing in two links is listed twice.
                for (int i = 0, s = technologyLinkDefinition.TargetTechnologyReferences.Count; i < s; i++)
                {
                    StaticString targetedTechnologyName = technologyLinkDefinition.TargetTechnologyReferences[i].Name;
                    if (!requiredTechnologiesByTechnologyName.ContainsKey(targetedTechnologyName))
                    {
                        // Initialize the list of required technologies for this target.
                        requiredTechnologiesByTechnologyName[targetedTechnologyName] = new List<ScienceConstructibleElement>();
                    }
                    for (int j = 0, realSourceCount = technologyLinkDefinition.SourceTechnologyReferences.Count; j < realSourceCount; j++)
                    {
                        var requiredTechnology = technologyLinkDefinition.SourceTechnologyReferences[j];
                        requiredTechnologiesByTechnologyName[targetedTechnologyName].Add(requiredTechnology);
                    }
                }
            }

            // initialize incompatible technologies
            else if (technologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeExclusion)
            {
                // Exclusion link: only the target list is used, and each target is made
                // incompatible with every other target of the same link. For targets A, B, C: A
                // gets [B, C], B gets [A, C], C gets [A, B].
                for (int i = 0, s = technologyLinkDefinition.TargetTechnologyReferences.Count; i < s; i++)
                {
                    StaticString sourceTechnologyName = technologyLinkDefinition.TargetTechnologyReferences[i].Name;
                    if (!incompatibleTechnologiesByTechnologyName.ContainsKey(sourceTechnologyName))
                    {
                        // Initialize the list of incompatible technologies for this source.
                        incompatibleTechnologiesByTechnologyName[sourceTechnologyName] = new List<ScienceConstructibleElement>();
                    }

                    for (int j = 0, realTargetCount = technologyLinkDefinition.TargetTechnologyReferences.Count; j < realTargetCount; j++)
                    {
                        // Skips the technology itself, so this link never lists a technology as
                        // incompatible with itself.
                        if (i == j)
                        {
                            continue;
                        }
                        var incompatibleTechnology = technologyLinkDefinition.TargetTechnologyReferences[j];
                        incompatibleTechnologiesByTechnologyName[sourceTechnologyName].Add(incompatibleTechnology);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the unlock table is cleared here; resetting the flag makes the next lookup rebuild all
    /// four tables.
    /// </summary>
    public static void UninitializeUnlocksByTechnology()
    {
        if (ScienceConstructibleElement.unlocksByTechnologies != null)
        {
            ScienceConstructibleElement.unlocksByTechnologies.Clear();
        }
        ScienceConstructibleElement.hasBeenInitialized = false;
    }

    /// <summary>
    /// True only when every bit of flag is set. With Affinity | Quest (3), asking for Quest (2)
    /// gives 3 &amp; 2 = 2, which is true. Asking for None always gives true.
    /// </summary>
    public bool HasTechnologyFlag(TechnologyFlag flag)
    {
        return (this.TechnologyFlags & flag) == flag;
    }

    /// <summary>
    /// Builds the tables if needed, then returns this technology's shared unlock list, or null when
    /// it unlocks nothing.
    /// </summary>
    public List<Unlockable> GetUnlocksByTechnology()
    {
        if (!ScienceConstructibleElement.hasBeenInitialized)
        { ScienceConstructibleElement.InitializeTechnologyReferences(); }
        if (ScienceConstructibleElement.unlocksByTechnologies == null || !ScienceConstructibleElement.unlocksByTechnologies.ContainsKey(this.Name))
        { return null; }
        return ScienceConstructibleElement.unlocksByTechnologies[this.Name];
    }

    /// <summary>
    /// Null when no exclusion link names this technology; otherwise the shared list of technologies
    /// excluded with it.
    /// </summary>
    public List<ScienceConstructibleElement> GetIncompatibleTechnologies()
    {
        if (!ScienceConstructibleElement.hasBeenInitialized)
        { ScienceConstructibleElement.InitializeTechnologyReferences(); }
        if (ScienceConstructibleElement.incompatibleTechnologiesByTechnologyName == null || !ScienceConstructibleElement.incompatibleTechnologiesByTechnologyName.ContainsKey(this.Name))
        { return null; }
        return ScienceConstructibleElement.incompatibleTechnologiesByTechnologyName[this.Name];
    }

    /// <summary>
    /// Null when no dependency link targets this technology; otherwise the shared list of its
    /// sources, duplicates included.
    /// </summary>
    public List<ScienceConstructibleElement> GetRequiredTechnologies()
    {
        if (!ScienceConstructibleElement.hasBeenInitialized)
        { ScienceConstructibleElement.InitializeTechnologyReferences(); }
        if (ScienceConstructibleElement.requiredTechnologiesByTechnologyName == null || !ScienceConstructibleElement.requiredTechnologiesByTechnologyName.ContainsKey(this.Name))
        { return null; }
        return ScienceConstructibleElement.requiredTechnologiesByTechnologyName[this.Name];
    }

    /// <summary>
    /// Science elements always report as unavailable through this context check.
    /// </summary>
    public override bool IsAvailableOnContext(Empire empire, IGameEntity context)
    {
        return false;
    }

    /// <summary>
    /// Researched only when every descriptor's path finds a valid object among all valid
    /// descendants of the wrapper; an element with no descriptors counts as researched.
    /// </summary>
    public bool IsResearched(SimulationObjectWrapper researchSimulationObjectWrapper)
    {
        bool researched = true;
        if (this.Descriptors != null)
        {
            if (this.simulationPaths == null)
            {
                this.simulationPaths = new SimulationPath[this.Descriptors.Length];
                for (int i = 0; i < this.Descriptors.Length; i++)
                {
                    this.simulationPaths[i] = new SimulationPath(this.Descriptors[i].Name);
                }
            }
            for (int i = 0; i < this.simulationPaths.Length; i++)
            {
                // Once one path fails, && stops calling IsSimulationObjectValid for the remaining
                // paths, and the result stays false.
                researched = researched && this.simulationPaths[i].IsSimulationObjectValid(researchSimulationObjectWrapper, PathNavigatorSemantic.AllValidDescendants);
            }
        }
        return researched;
    }
}
