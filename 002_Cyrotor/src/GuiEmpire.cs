/*
 * Wraps a simulation empire for the user interface, turning its faction, diplomacy, alliance and
 * simulation properties into display names, images, trait lists and gauge values. The constructor
 * resolves the faction wrapper, the foreign-affairs agency and the alliance service once, then
 * subscribes to the empire's faction-change event; the handler rebinds the wrapper and swaps the
 * faction wrapper, and the finalizer removes the subscription. The name and symbol methods first
 * give lesser and pirate empires fixed titles. They then ask IsKnownByLookingPlayer whether the
 * viewing empire may see the real identity, and fall back to the unknown-empire key if not. The
 * gauge methods read pressure from the diplomatic simulation object in peace and war exhaustion
 * from the war repository in war, multiplying both by 0.01.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using UnityEngine;

public class GuiEmpire : GuiWrapper
{
    public static readonly StaticString EmpireUnknownKey = new StaticString("EmpireUnknown");

    public static readonly StaticString EmpirePirateKey = new StaticString("EmpirePirate");

    /// <summary>
    /// Joined with an ability name to form the gui element name that GetDiplomaticAbilities looks
    /// up when filtering for displayable abilities.
    /// </summary>
    public static readonly string DiplomaticAbilityPrefix = "DiplomaticAbility";

    public static readonly StaticString MetaplotWonDescriptorName = new StaticString("MetaplotWon");

    public static readonly StaticString AcademyDestroyedPropertyName = new StaticString("AcademyDestroyed");

    public static readonly StaticString AcademyRestoredPropertyName = new StaticString("AcademyRestored");

    /// <summary>
    /// Reused scratch buffer for GetActiveTraits. It is cleared before each fill, so descriptors
    /// never carry over from an earlier call or from the other fill in the same call.
    /// </summary>
    private List<SimulationDescriptor> descriptorWorkingList = new List<SimulationDescriptor>();

    private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;

    /// <summary>
    /// Resolved once in the constructor. Alliance queries it again on every read and caches
    /// nothing.
    /// </summary>
    private IAllianceRepositoryService allianceRepositoryService;

    public GuiEmpire(Empire empire) : base(empire.Faction.Name)
    {
        this.Empire = empire;
        // Pirate empires take the shared pirate faction wrapper instead of a wrapper for their own
        // faction name.
        this.GuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(empire is PirateEmpire ? Faction.PirateFaction : this.Empire.Faction.Name, false);
        this.DepartmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
        this.allianceRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        // Keeps GuiFaction and the bound element in step when the empire's faction changes. The
        // finalizer removes this handler.
        this.Empire.OnFactionChanged += this.Empire_OnFactionChanged;
    }

    ~GuiEmpire()
    {
        // The null check covers a constructor that failed before Empire was assigned.
        if (this.Empire != null)
        {
            this.Empire.OnFactionChanged -= this.Empire_OnFactionChanged;
        }
    }

    public Empire Empire { get; private set; }

    public GuiFaction GuiFaction { get; private set; }

    public DepartmentOfForeignAffairs DepartmentOfForeignAffairs
    {
        get
        {
            return this.privateDepartmentOfForeignAffairs;
        }

        set
        {
            this.privateDepartmentOfForeignAffairs = value;
        }
    }

    public int Index
    {
        get { return this.Empire.Index; }
    }

    public bool IsMajor
    {
        get { return this.Empire is MajorEmpire; }
    }

    /// <summary>
    /// Computed on every read. AllianceEmpire treats a null result as membership in no alliance.
    /// </summary>
    public Alliance Alliance
    {
        get { return this.allianceRepositoryService.FindAllianceOf(this.Empire); }
    }

    public AllianceEmpire AllianceEmpire
    {
        get
        {
            // Alliance is read twice here, so the alliance service is queried twice per access.
            if (this.Alliance != null)
            {
                return this.Alliance.GetAllianceEmpire(this.Empire);
            }
            return null;
        }
    }

    public override string Title
    {
        get { return this.LocalizedName; }
    }

    public string LocalizedName
    {
        get { return this.Empire.LocalizedName; }
    }

    public override Color Color
    {
        get { return this.Empire.Color; }
    }

    public string InitialFactionNameSimple
    {
        get
        {
            // Custom factions show the empire's short affinity mapping. Otherwise every occurrence
            // of "Faction" is removed from the initial faction name, so "FactionAlpha" becomes
            // "Alpha".
            if (this.Empire.Faction.IsCustom)
            {
                return this.Empire.ShortAffinityMapping;
            }
            else
            {
                return this.Empire.InitialFactionName.ToString().Replace("Faction", string.Empty);
            }
        }
    }

    public bool HasDestroyedAcademy
    {
        get
        {
            // The property is used as a flag and is true only when its value is within
            // float.Epsilon of 1. A value of 1.0 gives true, while 0 or 2 gives false.
            return Math.Abs(this.Empire.GetPropertyValue(GuiEmpire.AcademyDestroyedPropertyName) - 1.0f) < float.Epsilon;
        }
    }

    public bool HasRestoredAcademy
    {
        get
        {
            // Uses the same exact-one test as HasDestroyedAcademy, applied to the restored
            // property.
            return Math.Abs(this.Empire.GetPropertyValue(GuiEmpire.AcademyRestoredPropertyName) - 1.0f) < float.Epsilon;
        }
    }

    public bool HasWonMetaplot
    {
        get
        {
            // True as soon as any attached simulation descriptor carries the metaplot-won name. No
            // property value is consulted.
            return this.Empire.GetSimulationDescriptors().Any(simulationDescriptor => simulationDescriptor.Name == GuiEmpire.MetaplotWonDescriptorName);
        }
    }

    public static string Colorize(Empire empire, string name)
    {
        // Places the empire colour as a hex markup key before the name and appends the #REVERT#
        // marker, so that only name is tinted when the result sits inside a longer string.
        return AgeUtils.ColorToHexaKey(empire.Color) + name + "#REVERT#";
    }

    /// <summary>
    /// Decides whether empireLooking may see the identity of empire. A null viewer sees everything,
    /// and an empire, compared by Index, always knows itself. Otherwise the viewer's relation
    /// toward empire must lack the Unknown ability. A viewer with no foreign-affairs agency, or
    /// with no relation to empire, does not know it.
    /// </summary>
    public static bool IsKnownByLookingPlayer(Empire empire, Empire empireLooking)
    {
        if (empireLooking == null)
        {
            return true;
        }

        if (empire.Index == empireLooking.Index)
        {
            return true;
        }

        DepartmentOfForeignAffairs departmentOfForeignAffairs = empireLooking.GetAgency<DepartmentOfForeignAffairs>();
        if (departmentOfForeignAffairs != null)
        {
            DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(empire);
            if (diplomaticRelation != null)
            {
                DiplomaticAbility diplomaticAbility = null;
                // A false result means the Unknown ability is absent, so the empire counts as
                // known.
                return diplomaticRelation.TryFindDiplomaticAbility(DiplomaticAbilityDefinition.Names.Unknown, out diplomaticAbility) == false;
            }
        }

        return false;
    }

    public static DiplomaticRelationState GetDiplomaticRelationStateFromDatabase(StaticString stateName)
    {
        IDatabase<DiplomaticRelationState> diplomaticRelationStates = Databases.GetDatabase<DiplomaticRelationState>(true);
        DiplomaticRelationState result = null;
        // An unknown state name logs a warning and yields null instead of throwing, so
        // GetRelationStateWith can also return null.
        if (!diplomaticRelationStates.TryGetValue(stateName, out result))
        {
            Gui.LogWarning("Could not find any DiplomaticRelationState named '{0}'", new object[] { stateName });
            return null;
        }

        return result;
    }

    public string GetLocalizedAttitudeNameWith(Empire otherEmpire)
    {
        // These asserts state that the wrapper needs a foreign-affairs agency and a relation with
        // otherEmpire, because the relation is dereferenced directly below.
        Gui.AssertNotNull(this.DepartmentOfForeignAffairs);
        DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
        Gui.AssertNotNull(diplomaticRelation);
        string attitudeLocalizationKeySuffix = diplomaticRelation.GetAttitudeLocalizationKeySuffix();
        if (string.IsNullOrEmpty(attitudeLocalizationKeySuffix))
        {
            return Gui.Localize("%EmpireAttitudeUnset");
        }

        // The key is "%EmpireAttitude" plus the relation's suffix, so the suffix "X" gives
        // "%EmpireAttitudeX". A null or empty suffix takes the unset key instead.
        return Gui.Localize("%EmpireAttitude" + attitudeLocalizationKeySuffix);
    }

    public string[] GetLocalizedAttitudeAnnotationsWith(Empire otherEmpire)
    {
        Gui.AssertNotNull(this.DepartmentOfForeignAffairs);
        DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
        Gui.AssertNotNull(diplomaticRelation);
        List<string> localizedAnnotations = new List<string>();
        // Each non-empty suffix becomes one localized "%EmpireAttitudeAnnotations" key, in array
        // order. A null array, or one holding only empty entries, yields an empty array, never
        // null.
        string[] annotationKeySuffixes = diplomaticRelation.AttitudeAnnotations;
        if (annotationKeySuffixes != null)
        {
            for (int i = 0; i < annotationKeySuffixes.Length; i++)
            {
                if (!string.IsNullOrEmpty(annotationKeySuffixes[i]))
                {
                    localizedAnnotations.Add(Gui.Localize("%EmpireAttitudeAnnotations" + annotationKeySuffixes[i]));
                }
            }
        }

        return localizedAnnotations.ToArray();
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<DiplomaticAbility> GetDiplomaticAbilities(Empire otherEmpire, bool displayableOnly = false)
    {
        Gui.AssertNotNull(this.DepartmentOfForeignAffairs);
        DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
        Gui.AssertNotNull(diplomaticRelation);
        // With displayableOnly set, only abilities that have a gui element named
        // DiplomaticAbilityPrefix plus the ability name are kept, in a new read-only list.
        // Otherwise the relation's own collection is returned as it is.
        if (displayableOnly)
        {
            List<DiplomaticAbility> displayableAbilities = new List<DiplomaticAbility>();
            for (int i = 0; i < diplomaticRelation.DiplomaticAbilities.Count; i++)
            {
                if (Gui.GetGuiElement(GuiEmpire.DiplomaticAbilityPrefix + diplomaticRelation.DiplomaticAbilities[i].Name) != null)
                {
                    displayableAbilities.Add(diplomaticRelation.DiplomaticAbilities[i]);
                }
            }

            return displayableAbilities.AsReadOnly();
        }

        return diplomaticRelation.DiplomaticAbilities;
    }

    public override Texture2D GetImage(StaticString size)
    {
        // Views the empire through its own eyes, so the first knowledge test in GetImageTexture
        // always passes and the result depends on whether the local player knows the empire.
        return this.GetImageTexture(size, this.Empire);
    }

    public Texture2D GetImageTexture(StaticString size, Empire empireLooking)
    {
        bool eliminated = this.Empire.HasBeenEliminated;
        bool known = false;
        // The empire is known only if a faction wrapper exists, empireLooking knows the empire,
        // and the local player knows it too; that last test is skipped when empireLooking is the
        // local player. With a null empireLooking, the first test passes and only the local
        // player's knowledge counts.
        if (this.GuiFaction != null && GuiEmpire.IsKnownByLookingPlayer(this.Empire, empireLooking))
        {
            if ((empireLooking != null && empireLooking.Index == Gui.PlayerEmpire.Index) || GuiEmpire.IsKnownByLookingPlayer(this.Empire, Gui.PlayerEmpire))
            {
                known = true;
            }
        }

        // Elimination is checked before knowledge, so an eliminated empire shows the eliminated
        // texture even when it is unknown. The texture name is "EmpireEliminated" followed by the
        // size key.
        if (eliminated)
        {
            return AgeManager.Instance.FindDynamicTexture("EmpireEliminated" + size, false, false);
        }

        if (known)
        {
            return this.GuiFaction.GetImage(size);
        }

        return Gui.GetTexture(GuiEndGameSummary.FactionUnknown, size, null);
    }

    /// <summary>
    ///   Returns the list of this empire's active faction traits, including assimilation traits...
    /// </summary>
    /// <returns>The list of traits.</returns>
    public List<GuiFactionTrait> GetActiveTraits()
    {
        List<GuiFactionTrait> result = new List<GuiFactionTrait>();
        this.descriptorWorkingList.Clear();
        // Fills the shared buffer with the empire's descriptors of type FactionTrait, right after
        // clearing it.
        this.Empire.SimulationObject.FillDescriptorListFromType("FactionTrait", ref this.descriptorWorkingList);
        for (int i = 0; i < this.descriptorWorkingList.Count; ++i)
        {
            GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(descriptorWorkingList[i].Name);
            // Traits in the home-system-type sub-category are left out of the returned list.
            if (guiFactionTrait.FactionTrait.SubCategory == FactionTrait.SubCategoryHomeSystemType)
            {
                continue;
            }

            result.Add(guiFactionTrait);
        }

        // Assimilation.
        if (this.Empire is MajorEmpire)
        {
            // Count how many minor empires share benefits, grouped by their trait.
            Dictionary<StaticString, List<MinorEmpire>> assimilationData = new Dictionary<StaticString, List<MinorEmpire>>();
            DepartmentOfForeignAffairs doa = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
            if (doa != null)
            {
                for (int i = 0; i < doa.DiplomaticRelations.Count; ++i)
                {
                    DiplomaticRelation relation = doa.DiplomaticRelations[i];
                    // A relation counts only when it grants shared empire traits and the other
                    // side is a minor empire. For example, two such minors with the same minor
                    // trait produce one key holding both empires.
                    if (relation.HasAbility(DiplomaticAbilityDefinition.Names.SharedEmpireTraits))
                    {
                        MinorEmpire otherEmpire = relation.GetOtherEmpire() as MinorEmpire;
                        if (otherEmpire != null)
                        {
                            StaticString key = otherEmpire.MinorFaction.MinorTrait.Name;
                            if (!assimilationData.ContainsKey(key))
                            {
                                assimilationData[key] = new List<MinorEmpire>();
                            }

                            assimilationData[key].Add(otherEmpire);
                        }
                    }
                }

                IDatabase<FactionTrait> factionTraitDatabase = Databases.GetDatabase<FactionTrait>(false);
                Game.AssertNotNull(factionTraitDatabase);
                foreach (KeyValuePair<StaticString, List<MinorEmpire>> item in assimilationData)
                {
                    // GetValue is used, so each grouped trait name is expected to exist in the
                    // database. One assimilation trait, carrying its contributing minors, is added
                    // for each distinct minor trait.
                    FactionTrait factionTrait = factionTraitDatabase.GetValue(item.Key);
                    Game.AssertNotNull(factionTrait);
                    result.Add(new GuiAssimilationTrait(factionTrait, item.Value));
                }
            }
        }
        else
        {
            // Non-major empires list their minor-faction traits instead, refilling the buffer
            // after clearing it.
            this.descriptorWorkingList.Clear();
            this.Empire.SimulationObject.FillDescriptorListFromType("FactionTraitMinor", ref this.descriptorWorkingList);
            for (int i = 0; i < this.descriptorWorkingList.Count; ++i)
            {
                GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(descriptorWorkingList[i].Name);
                result.Add(guiFactionTrait);
            }
        }

        return result;
    }

    /// <summary>
    /// Picks the name in priority order. Lesser and pirate empires get fixed titles. Next comes the
    /// "you" key, when useYou is set and the viewer is this empire. Known viewers then get the real
    /// name; everyone else gets the unknown title. Major empires show their own localized name and
    /// other empires their faction title. iconPrefix puts the faction symbol and a space in front,
    /// centered if requested. Colouring is applied last, whichever name was chosen.
    /// </summary>
    public string GetLeaderName(Empire empireLooking, bool useYou = false, bool colorized = true, bool iconPrefix = true, bool centeredIconPrefix = false, string useYouKey = "%EmpireYouTitle")
    {
        string name = string.Empty;
        if (this.Empire is LesserEmpire)
        {
            name = Gui.GetLocalizedTitle(GuiEmpire.EmpireUnknownKey);
        }
        else if (this.Empire is PirateEmpire)
        {
            name = Gui.GetLocalizedTitle(GuiEmpire.EmpirePirateKey);
        }
        else if (useYou && this.Empire == empireLooking)
        {
            name = Gui.Localize(useYouKey);
        }
        else if (empireLooking == null || GuiEmpire.IsKnownByLookingPlayer(this.Empire, empireLooking))
        {
            string cleanTitle = string.Empty;
            if (this.IsMajor)
            {
                cleanTitle = this.LocalizedName;
            }
            else
            {
                cleanTitle = this.GuiFaction.Title;
            }

            if (iconPrefix)
            {
                name = (centeredIconPrefix ? Gui.GetCenteredSymbolString(this.GuiFaction.GetSymbolString(false)) : this.GuiFaction.GetSymbolString(false)) + " " + cleanTitle;
            }
            else
            {
                name = cleanTitle;
            }
        }
        else
        {
            name = Gui.GetLocalizedTitle(GuiEmpire.EmpireUnknownKey);
        }

        return colorized ? Colorize(this.Empire, name) : name;
    }

    public string GetLeaderName(GameEntityGUID contextGUID, Empire empireLooking, bool useYou = false, bool colorized = true, bool iconPrefix = true, string useYouKey = "%EmpireYouTitle")
    {
        string name = string.Empty;
        LesserEmpire lesserEmpire = this.Empire as LesserEmpire;
        // A lesser empire takes its name from the entity given by contextGUID, or the unknown
        // title when no name comes back. Every other empire defers to the viewer-based overload,
        // with no centered icon.
        if (lesserEmpire != null)
        {
            string lesserName = lesserEmpire.GetLesserName(contextGUID);
            if (lesserName != null)
            {
                name = Gui.Localize(lesserName);
            }
            else
            {
                name = Gui.GetLocalizedTitle(GuiEmpire.EmpireUnknownKey);
            }

            return colorized ? GuiEmpire.Colorize(this.Empire, name) : name;
        }

        return this.GetLeaderName(empireLooking, useYou, colorized, iconPrefix, false, useYouKey);
    }

    public string GetLeaderName(GameEntityGUID[] contextGUIDs, Empire empireLooking, bool useYou = false, bool colorized = true, bool iconPrefix = true, string useYouKey = "%EmpireYouTitle")
    {
        string name = string.Empty;
        LesserEmpire lesserEmpire = this.Empire as LesserEmpire;
        // Leading null names are skipped. Once a name is held, any later value that differs, null
        // included, switches to the various-empires key and stops the scan. Names A, A, B give
        // "%VariousEmpiresTitle"; null, A give A; an empty array gives the unknown title. A null
        // contextGUIDs goes to the viewer-based overload.
        if ((lesserEmpire != null) && (contextGUIDs != null))
        {
            string lesserName = null;
            for (int index = 0; index < contextGUIDs.Length; index++)
            {
                string nextLesserName = lesserEmpire.GetLesserName(contextGUIDs[index]);

                if (lesserName == null)
                {
                    lesserName = nextLesserName;
                }
                else if (nextLesserName != lesserName)
                {
                    lesserName = "%VariousEmpiresTitle";
                    break;
                }
            }

            if (lesserName != null)
            {
                name = Gui.Localize(lesserName);
            }
            else
            {
                name = Gui.GetLocalizedTitle(GuiEmpire.EmpireUnknownKey);
            }

            return colorized ? GuiEmpire.Colorize(this.Empire, name) : name;
        }

        return this.GetLeaderName(empireLooking, useYou, colorized, iconPrefix, false, useYouKey);
    }

    /// <summary>
    /// Follows the same priority order as GetLeaderName. Known majors show "name (faction)" and
    /// other known empires the bare faction name, which stays empty when no faction wrapper exists.
    /// The "you" case also appends the faction in parentheses.
    /// </summary>
    public string GetLeaderAndFaction(Empire empireLooking, bool useYou = false, bool colorized = true)
    {
        string name = string.Empty;
        if (this.Empire is LesserEmpire)
        {
            name = Gui.GetLocalizedTitle(GuiEmpire.EmpireUnknownKey);
        }
        else if (this.Empire is PirateEmpire)
        {
            name = Gui.GetLocalizedTitle(GuiEmpire.EmpirePirateKey);
        }
        else if (useYou && this.Empire == empireLooking)
        {
            name = Gui.Localize("%EmpireYouTitle") + " (" + this.GuiFaction.LocalizedName + ")";
        }
        else if (empireLooking == null || GuiEmpire.IsKnownByLookingPlayer(this.Empire, empireLooking))
        {
            if (this.IsMajor)
            {
                name = this.LocalizedName + " (" + this.GuiFaction.LocalizedName + ")";
            }
            else if (this.GuiFaction != null)
            {
                name = this.GuiFaction.LocalizedName;
            }
        }
        else
        {
            name = Gui.GetLocalizedTitle(GuiEmpire.EmpireUnknownKey);
        }

        return colorized ? Colorize(this.Empire, name) : name;
    }

    public string GetLeaderAndFaction(GameEntityGUID contextGUID, Empire empireLooking, bool useYou = false, bool colorized = true)
    {
        string name = string.Empty;
        LesserEmpire lesserEmpire = this.Empire as LesserEmpire;
        // Resolves the lesser name as the matching GetLeaderName overload does, but the fallback
        // is the "EmpireUnknown" title and the chosen text passes through Localize before
        // colouring.
        if (lesserEmpire != null)
        {
            string lesserName = lesserEmpire.GetLesserName(contextGUID);
            if (lesserName != null)
            {
                name = Gui.Localize(lesserName);
            }
            else
            {
                name = Gui.GetTitle("EmpireUnknown");
            }

            return colorized ? GuiEmpire.Colorize(this.Empire, Gui.Localize(name)) : Gui.Localize(name);
        }

        return this.GetLeaderAndFaction(empireLooking, useYou, colorized);
    }

    public string GetLeaderAndFaction(GameEntityGUID[] contextGUIDs, Empire empireLooking, bool useYou = false, bool colorized = true)
    {
        string name = string.Empty;
        LesserEmpire lesserEmpire = this.Empire as LesserEmpire;
        // Applies the same multi-entity scan as the GetLeaderName array overload: leading nulls
        // are skipped and the first differing name yields the various-empires key. The result then
        // passes through Localize before colouring.
        if ((lesserEmpire != null) && (contextGUIDs != null))
        {
            string lesserName = null;
            for (int index = 0; index < contextGUIDs.Length; index++)
            {
                string nextLesserName = lesserEmpire.GetLesserName(contextGUIDs[index]);

                if (lesserName == null)
                {
                    lesserName = nextLesserName;
                }
                else if (nextLesserName != lesserName)
                {
                    lesserName = "%VariousEmpiresTitle";
                    break;
                }
            }

            if (lesserName != null)
            {
                name = Gui.Localize(lesserName);
            }
            else
            {
                name = Gui.GetTitle("EmpireUnknown");
            }

            return colorized ? GuiEmpire.Colorize(this.Empire, Gui.Localize(name)) : Gui.Localize(name);
        }

        return this.GetLeaderAndFaction(empireLooking, useYou, colorized);
    }

    /// <summary>
    /// Lesser and pirate empires get their fixed symbols. An empire the viewer does not know yields
    /// an empty string rather than an unknown symbol.
    /// </summary>
    public string GetSymbolString(Empire empireLooking, bool colorized = true)
    {
        if (this.Empire is LesserEmpire)
        {
            return Gui.GetSymbolString(GuiEmpire.EmpireUnknownKey, colorized, false);
        }
        else if (this.Empire is PirateEmpire)
        {
            return Gui.GetSymbolString(GuiEmpire.EmpirePirateKey, colorized, false);
        }
        else if (empireLooking == null || GuiEmpire.IsKnownByLookingPlayer(this.Empire, empireLooking))
        {
            return this.GuiFaction.GetSymbolString(colorized);
        }
        else
        {
            return string.Empty;
        }
    }

    public DiplomaticRelationState GetRelationStateWith(GuiEmpire otherGuiEmpire)
    {
        if (this.DepartmentOfForeignAffairs != null)
        {
            // The relation is looked up by the other wrapper's index. With no agency or no
            // relation, the result falls back to the database's unknown state, taking the major or
            // minor variant from the other empire's type.
            DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherGuiEmpire.Index);
            if (diplomaticRelation != null)
            {
                return diplomaticRelation.State;
            }
        }

        return GuiEmpire.GetDiplomaticRelationStateFromDatabase(otherGuiEmpire.Empire is MajorEmpire ? DiplomaticRelationState.Names.Major.Unknown : DiplomaticRelationState.Names.Minor.Unknown);
    }

    public float GetScore()
    {
        return this.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireGlobalScore);
    }

    /// <summary>
    /// Get the current displayed level of gauge between this player and a given player
    /// </summary>
    /// <param name="otherEmpire">Displayed in the widget</param>
    /// <returns>The level of the gauge, between 0 and 1</returns>
    public float GetDiplomaticGaugeLevelWith(Empire otherEmpire)
    {
        // Both levels are computed first. Then the relation state picks exhaustion during war and
        // pressure otherwise.
        float pressureLevel = this.GetPressureLevelWith(otherEmpire);
        float exhaustLevel = this.GetExhaustLevelWith(otherEmpire);

        DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
        if (diplomaticRelation.State.IsWarState)
        {
            return exhaustLevel;
        }

        return pressureLevel;
    }

    /// <summary>
    /// Get the current displayed trend of gauge between this player and a given player
    /// </summary>
    /// <param name="otherEmpire">Displayed in the widget</param>
    /// <returns>The current trend of the diplomatic gauge, between -1 and 1</returns>
    public float GetDiplomaticGaugeTrendWith(Empire otherEmpire)
    {
        DiplomaticRelation diplomaticRelation = this.DepartmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire);
        // A missing relation or state counts as peace and selects the pressure trend.
        if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.IsWarState)
        {
            return this.GetExhaustTrendWith(otherEmpire);
        }

        return this.GetPressureTrendWith(otherEmpire);
    }

    /// <summary>
    /// Get the current pressure value between this player and a given player
    /// </summary>
    /// <param name="otherEmpire">Displayed in the widget</param>
    /// <returns>The pressure value, between 0 and 1</returns>
    public float GetPressureLevelWith(Empire otherEmpire)
    {
        SimulationObjectWrapper diplomaticSimulationObject = this.DepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
        Gui.AssertNotNull(diplomaticSimulationObject);
        // The stored property is multiplied by 0.01, so a value of 75 gives 0.75.
        return 0.01f * diplomaticSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.PressureValue);
    }

    /// <summary>
    /// Get the current pressure trend between this player and a given player
    /// </summary>
    /// <param name="otherEmpire">Displayed in the widget</param>
    /// <returns>The current trend of pressure, between -1 and 1</returns>
    public float GetPressureTrendWith(Empire otherEmpire)
    {
        SimulationObjectWrapper diplomaticSimulationObject = this.DepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
        Gui.AssertNotNull(diplomaticSimulationObject);
        return 0.01f * diplomaticSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.PressureTrend);
    }

    /// <summary>
    /// Get the cap on pressure trend between this player and a given player
    /// </summary>
    /// <param name="otherEmpire">Displayed in the widget</param>
    /// <param name="isMinimumCap">True if we are talking about the minimum cap on positive trends, false if it's about the maximum cap on negative trends</param>
    /// <returns>The minimum cap if isMinimumCap is true or the maximum cap if isMinimumCap is false</returns>
    public float GetPressureTrendCap(Empire otherEmpire, bool isMinimumCap)
    {
        SimulationObjectWrapper diplomaticSimulationObject = this.DepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
        Gui.AssertNotNull(diplomaticSimulationObject);
        SimulationProperty simulationProperty = diplomaticSimulationObject.SimulationObject.GetProperty(SimulationProperties.Diplomacy.PressureTrend);
        Gui.AssertNotNull(simulationProperty);
        // Returns the bounds of the trend property's descriptor, not its current value. These
        // bounds are not multiplied by 0.01, unlike the value from GetPressureTrendWith.
        return isMinimumCap ? simulationProperty.PropertyDescriptor.MinValue : simulationProperty.PropertyDescriptor.MaxValue;
    }

    /// <summary>
    /// Get the current displayed level of war exhaust between this player and another player.
    /// Should only be used if these 2 players are actually in a war, in peace time you must use GetPressureLevelWith instead.
    /// </summary>
    /// <param name="otherEmpire">The other empire involved in the war.</param>
    /// <returns>The level of war exhaust with the other empire</returns>
    public float GetExhaustLevelWith(Empire otherEmpire)
    {
        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
        WarInstance warInstance;
        // With no war between the two empires the level is 0. Otherwise the exhaustion of this
        // empire's war group is multiplied by 0.01, so 40 becomes 0.4.
        if (diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.Empire, otherEmpire, out warInstance))
        {
            return 0.01f * warInstance.GetWarGroup(this.Empire.Index).WarExhaust;
        }

        return 0.0f;
    }

    /// <summary>
    /// Get the current displayed trend of war exhaust between this player and another player.
    /// Should only be used if these 2 players are actually in a war, in peace time you must use GetPressureTrendWith instead.
    /// </summary>
    /// <param name="otherEmpire">The other empire involved in the war.</param>
    /// <returns>The war points trend of this empire's side in the war with the other empire</returns>
    public float GetExhaustTrendWith(Empire otherEmpire)
    {
        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
        WarInstance warInstance;
        if (diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.Empire, otherEmpire, out warInstance))
        {
            // The trend is the one for this empire's role in the war, multiplied by 0.01. With no
            // opposing war the trend is 0.
            return 0.01f * warInstance.GetWarPointsTrend(warInstance.GetRole(this.Empire));
        }

        return 0.0f;
    }

    public override string ToString()
    {
        return "Empire#" + this.Index + "(" + this.GuiFaction.Title + ")";
    }

    private void Empire_OnFactionChanged()
    {
        // Rebinds the wrapper to the new faction name, then replaces GuiFaction so that both
        // follow the empire's current faction.
        this.Bind(this.Empire.Faction.Name);
        this.GuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(this.Empire.Faction.Name, false);
    }
}
