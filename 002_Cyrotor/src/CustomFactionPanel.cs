/*
 * Drives a faction editor with four sub-panels: details, start setup, population and traits. They
 * are loaded with this panel as their argument, bound to a faction being created or edited, and
 * report every edit back through the notify methods. Those methods recompute the trait list, point
 * costs and the validate button's state and tooltip. Names already in the faction and population
 * databases when the panel is shown count as taken, except the edited faction's own. Validating
 * builds a MajorFaction and a PopulationDefinition from the sub-panels, writes both as XML files,
 * adds them to the databases and raises FactionCreated before CloseRequested. Load must run before
 * Bind, because Load fills the sub-panel list that Bind walks.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;

#pragma warning disable 162, 429

/// <summary>
/// Implements ICustomFactionCreator, the interface its sub-panels call into when the player edits
/// something.
/// </summary>
public class CustomFactionPanel : GuiPanel, ICustomFactionCreator
{
    /// <summary>
    /// Holds the faction pool minus the current total trait cost, as stored by OnFactionChanged; it
    /// is read and written through SpentFactionPoints.
    /// </summary>
    private int spentFactionPoints;

    /// <summary>
    /// Holds the population panel's cost plus the visual affinity mapping's cost, as set by
    /// OnPopulationChanged.
    /// </summary>
    private int spentPopulationPoints;

    public CustomFactionDetailsPanel DetailsPanel;

    public CustomFactionStartSetupPanel StartSetupPanel;

    public CustomFactionPopulationPanel PopulationPanel;

    public CustomFactionTraitsSelectionPanel TraitSelectionPanel;

    public AgeControlButton ValidateButton;

    /// <summary>
    /// Composite format with two slots, the second shown in square brackets.
    /// </summary>
    public static readonly string TraitCostFormat = "{0} [{1}]";

    /// <summary>
    /// Registry key for the default number of major population units a new faction starts with;
    /// Load reads it into majorPopulationInitialCount.
    /// </summary>
    public static readonly StaticString MajorPopulationInitialCountRegistryPath = new StaticString("Gameplay/CustomFaction/MajorPopulationInitialCount/Default");
    /// <summary>
    /// The {0} slot takes the gameplay affinity's name. CreateFaction reads this per-affinity key
    /// first and passes majorPopulationInitialCount as its default.
    /// </summary>
    public static readonly string MajorPopulationInitialCountOverrideRegistryPath = "Gameplay/CustomFaction/MajorPopulationInitialCount/{0}";

    /// <summary>
    /// Faction passed to Bind. In edit mode its name, file name and major population are reused,
    /// and its own names are exempt from the taken-name checks. It is null after Unbind.
    /// </summary>
    private Faction initialFaction;

    /// <summary>
    /// Localized names of every faction in the database, rebuilt in OnBeginShow and updated after
    /// each save, so a duplicate name is rejected.
    /// </summary>
    private HashSet<string> invalidFactionNames = new HashSet<string>();

    private HashSet<string> invalidPopulationNames = new HashSet<string>();

    /// <summary>
    /// OnFactionChanged does nothing until Bind sets this, so sub-panel notifications during
    /// loading or after Unbind do not recompute costs.
    /// </summary>
    private bool bound;

    /// <summary>
    /// Decides whether Reset and Cancel ask for confirmation first. OnFactionChanged sets it; Bind
    /// and ResetFaction clear it.
    /// </summary>
    private bool changesDone;

    /// <summary>
    /// Names of traits that go ahead of the player's choices in every trait list; MandatoryTraits
    /// resolves them on first use.
    /// </summary>
    private readonly StaticString[] mandatoryTraitsName = new StaticString[]
    {
        FactionTrait.MajorFactionTrait
    };

    /// <summary>
    /// Bailiff names copied, in this order, into every faction that CreateFaction builds.
    /// </summary>
    private readonly StaticString[] defaultBailiffRef = new StaticString[]
    {
        "DefaultMoneyBailiff",
        "DefaultEmpirePointBailiff"
    };

    /// <summary>
    /// Load fills this in a fixed order: details, start setup, population, traits. Bind, Unload and
    /// ResetFaction walk it in that order.
    /// </summary>
    private List<CustomFactionSubPanel> subPanels = new List<CustomFactionSubPanel>();

    /// <summary>
    /// Stays at int.MaxValue unless Load finds a registry value.
    /// </summary>
    private int populationPointPool = int.MaxValue;

    /// <summary>
    /// Fallback starting population count; Load may replace it from the registry, and CreateFaction
    /// may override it per affinity.
    /// </summary>
    private int majorPopulationInitialCount = 2;

    /// <summary>
    /// True when Bind was asked to create a new faction, false when it was asked to edit
    /// initialFaction.
    /// </summary>
    private bool creationMode = true;

    private FactionTrait[] mandatoryTraits;

    /// <summary>
    /// Reused list that UpdateTraitCache rebuilds: mandatory traits, selected traits, the home
    /// planet type trait and optionally the starting senate trait.
    /// </summary>
    private List<FactionTrait> finalTraitsCache = new List<FactionTrait>();

    /// <summary>
    /// Scratch list for turning traits into name references; CreateFaction empties it again right
    /// after use.
    /// </summary>
    private List<XmlNamedReference> finalTraitsReferenceCache = new List<XmlNamedReference>();

    /// <summary>
    /// The population panel fills this in IsPopulationValid for the population cost check.
    /// </summary>
    private List<PopulationTrait> populationTraitsCache = new List<PopulationTrait>();

    public event Action<string> LocalizedNameChanged;

    public event Action<FactionAffinity> AffinityChanged;

    public event Action<PopulationDefinition, FactionAffinityMapping> VisualAffinityChanged;

    public event Action<List<FactionTrait>> TraitsChanged;

    public event Action CloseRequested;

    public event Action<Faction> FactionCreated;

    public event Action<int> FactionPointsSpent;

    public event Action<int> PopulationPointsSpent;

    /// <summary>
    /// The setter raises FactionPointsSpent on every assignment, even when the value has not
    /// changed.
    /// </summary>
    public int SpentFactionPoints
    {
        get
        {
            return this.spentFactionPoints;
        }
        private set
        {
            this.spentFactionPoints = value;
            if (this.FactionPointsSpent != null)
            {
                this.FactionPointsSpent(this.spentFactionPoints);
            }
        }
    }

    /// <summary>
    /// Returns the gameplay affinity's Cost, or 0 while no affinity is chosen. For example, a cost
    /// of 10 with traits totalling 7 leaves SpentFactionPoints at 3.
    /// </summary>
    public int TotalFactionPointsPool
    {
        get
        {
            FactionAffinity affinityGameplay = this.DetailsPanel.AffinityGameplay;
            return (!(affinityGameplay != null)) ? 0 : affinityGameplay.Cost;
        }
    }

    /// <summary>
    /// Bind resets this to MaxFactionTraitsCount; OnFactionChanged then sets it to the remaining
    /// count from Faction.WouldBeValidCustomFaction.
    /// </summary>
    public int RemainingFactionTraitsCount
    {
        get;
        private set;
    }

    public int MaxFactionTraitsCount
    {
        get
        {
            return  Faction.MaxTraitsCount;
        }
    }

    /// <summary>
    /// The setter raises PopulationPointsSpent with the new value on every assignment.
    /// </summary>
    public int SpentPopulationPoints
    {
        get
        {
            return this.spentPopulationPoints;
        }
        private set
        {
            this.spentPopulationPoints = value;
            if (this.PopulationPointsSpent != null)
            {
                this.PopulationPointsSpent(value);
            }
        }
    }

    public int TotalPopulationPointsPool
    {
        get 
        {
            return this.populationPointPool; 
        }
    }

    /// <summary>
    /// Looks the names up in the FactionTrait database on first access and caches the array in that
    /// order. Each entry is whatever GetValue returns for its name.
    /// </summary>
    private FactionTrait[] MandatoryTraits
    {
        get
        {
            if (this.mandatoryTraits == null)
            {
                this.mandatoryTraits = new FactionTrait[this.mandatoryTraitsName.Length];
                IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(false);
                for (int i = 0; i < this.mandatoryTraits.Length; i++)
                {
                    this.mandatoryTraits[i] = database.GetValue(this.mandatoryTraitsName[i]);
                }
            }
            return this.mandatoryTraits;
        }
    }

    /// <summary>
    /// For an empty name, or a name held by another faction, appends the separator and an error key
    /// to error and returns false. With ',' an empty name turns "" into ",FactionEmptyName".
    /// </summary>
    public bool IsValidFactionLocalizedName(string name, ref string error, char separator)
    {
        if (string.IsNullOrEmpty(name))
        {
            error += separator + "FactionEmptyName";
            return false;
        }
        bool isOccupiedFactionName = this.invalidFactionNames.Contains(name);
        // In edit mode the faction's own current name is already in the set, so keeping it must
        // not count as taken.
        if (isOccupiedFactionName && !this.creationMode && this.initialFaction.LocalizedName == name)
        {
            isOccupiedFactionName = false;
        }
        if (isOccupiedFactionName)
        {
            error += separator + "FactionOccupiedName";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Follows the same rule as faction names, but the edit-mode exemption compares against the
    /// edited faction's major population.
    /// </summary>
    public bool IsValidPopulationLocalizedName(string name, ref string error, char separator)
    {
        if (string.IsNullOrEmpty(name))
        {
            error += separator + "PopulationEmptyName";
            return false;
        }
        bool isOccupiedName = this.invalidPopulationNames.Contains(name);
        if (isOccupiedName)
        {
            // The population is looked up only when the name is already taken.
            PopulationDefinition populationDef = this.initialFaction.FindMajorPopulation();
            if (!this.creationMode && populationDef.LocalizedName == name)
            {
                isOccupiedName = false;
            }
        }
        if (isOccupiedName)
        {
            error += separator + "PopulationOccupiedName";
            return false;
        }
        return true;
    }

    /// <summary>
    /// These explicit interface members are how sub-panels report edits. A name change only
    /// refreshes the button, because names do not affect costs.
    /// </summary>
    void ICustomFactionCreator.NotifyLocalizedNameChanged(string newName)
    {
        this.UpdateValidateButton();
        if (this.LocalizedNameChanged != null)
        {
            this.LocalizedNameChanged(newName);
        }
    }

    void ICustomFactionCreator.NotifyAffinityChanged(FactionAffinity newAffinity)
    {
        // Listeners see the new affinity before costs are recomputed.
        if (this.AffinityChanged != null)
        {
            this.AffinityChanged(newAffinity);
        }
        this.OnFactionChanged();
    }

    /// <summary>
    /// The visual affinity mapping enters both the faction cost check and the population cost, so
    /// both are refreshed.
    /// </summary>
    void ICustomFactionCreator.NotifyVisualAffinityChanged(PopulationDefinition populationModel, FactionAffinityMapping affinityMapping)
    {
        if (this.VisualAffinityChanged != null)
        {
            this.VisualAffinityChanged(populationModel, affinityMapping);
        }
        this.OnFactionChanged();
        this.OnPopulationChanged();
    }

    void ICustomFactionCreator.NotifyCustomPopulationChanged()
    {
        this.OnPopulationChanged();
    }

    void ICustomFactionCreator.NotifyInitialPlanetChanged()
    {
        this.OnFactionChanged();
    }

    /// <summary>
    /// OnFactionChanged picks up the new government from StartSetupPanel when it rebuilds the
    /// senate trait.
    /// </summary>
    void ICustomFactionCreator.NotifyInitialGovernmentChanged(GovernmentDefinition government)
    {
        this.OnFactionChanged();
    }

    void ICustomFactionCreator.NotifyTraitsChanged(List<FactionTrait> traits)
    {
        if (this.TraitsChanged != null)
        {
            this.TraitsChanged(traits);
        }
        this.OnFactionChanged();
    }

    /// <summary>
    /// Reads the registry budgets, fills and loads the sub-panels, then imports previously saved
    /// files.
    /// </summary>
    public override void Load()
    {
        base.Load();
        // The current field values serve as defaults when the registry has no entry.
        this.populationPointPool = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(PopulationDefinition.PopulationPoolPointRegistryPath, this.populationPointPool);
        this.majorPopulationInitialCount = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(CustomFactionPanel.MajorPopulationInitialCountRegistryPath, this.majorPopulationInitialCount);
        this.subPanels.Clear();
        this.subPanels.Add(this.DetailsPanel);
        this.subPanels.Add(this.StartSetupPanel);
        this.subPanels.Add(this.PopulationPanel);
        this.subPanels.Add(this.TraitSelectionPanel);
        // Each sub-panel is loaded with this panel as its argument, so its later notifications
        // come back here.
        this.subPanels.ForEach(delegate (CustomFactionSubPanel obj)
        {
            obj.Load(this);
        });
        // The factions and populations that the panel saved are read back into their databases, so they are listed again at
        // the next start; the player's own files stay editable.
        IDatabase<PopulationDefinition> populationDatabase = Databases.GetDatabase<PopulationDefinition>(false);
        // Populations are added before factions, because a faction names its population in
        // MajorPopulationAffinity.
        foreach (PopulationDefinition populationDef in this.LoadFromFiles<PopulationDefinition>(Cyrotor.Unity.Framework.Application.CustomPopulationDirectory))
        {
            populationDatabase.Touch(populationDef);
        }
        IDatabase<MajorFaction> majorFactionDatabase = Databases.GetDatabase<MajorFaction>(false);
        IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
        foreach (MajorFaction faction in this.LoadFromFiles<MajorFaction>(Cyrotor.Unity.Framework.Application.CustomFactionDirectory))
        {
            // Matches the IsEditable flag that CreateFaction sets on new factions.
            faction.IsEditable = true;
            majorFactionDatabase.Touch(faction);
            // A saved faction goes into both the MajorFaction and the Faction database, as after a
            // save.
            factionDatabase.Touch(faction);
        }
        // The GUI wrappers are refreshed so the loaded entries appear in lists.
        Gui.GuiWrapperProviderService.RefreshGuiPopulationDefinitions();
        Gui.GuiWrapperProviderService.RefreshGuiFactions();
    }

    public override void Unload()
    {
        // Sub-panels unload before the base panel does.
        this.subPanels.ForEach(delegate (CustomFactionSubPanel obj)
        {
            obj.Unload();
        });
        base.Unload();
    }

    /// <summary>
    /// Prepares the panel for one faction: resets the counters, binds every sub-panel, then marks
    /// the panel bound and computes costs once.
    /// </summary>
    public void Bind(GuiFaction editedFaction, bool isCreation)
    {
        Gui.AssertNotNull(editedFaction);
        this.initialFaction = editedFaction.Faction;
        this.creationMode = isCreation;
        // The trait count and spent points start fresh for each bound faction.
        this.RemainingFactionTraitsCount = this.MaxFactionTraitsCount;
        this.SpentFactionPoints = 0;
        this.subPanels.ForEach(delegate (CustomFactionSubPanel obj)
        {
            obj.Bind(this.initialFaction, this.creationMode);
        });
        this.UpdateValidateButton();
        // Must be set before OnFactionChanged, which otherwise returns at once.
        this.bound = true;
        this.OnFactionChanged();
        // Cleared after the call above, so a freshly bound faction counts as unchanged.
        this.changesDone = false;
    }

    public void Unbind()
    {
        // Cleared first, so notifications raised while sub-panels unbind are ignored by
        // OnFactionChanged.
        this.bound = false;
        this.TraitSelectionPanel.Unbind();
        this.StartSetupPanel.Unbind();
        this.DetailsPanel.Unbind();
        this.initialFaction = null;
    }

    internal void SaveToFile<T>(T customizableElement, string directoryName) where T : ICustomizableElement
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
        if (!directoryInfo.Exists)
        {
            directoryInfo.Create();
        }
        // An element that already has a FileName, such as one being edited, keeps it, so its
        // existing file is overwritten.
        if (string.IsNullOrEmpty(customizableElement.FileName))
        {
            customizableElement.FileName = customizableElement.LocalizedName;
            char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidFileNameChars)
            {
                customizableElement.FileName = customizableElement.FileName.Replace(invalidChar, '@');
            }
            customizableElement.FileName = System.IO.Path.Combine(directoryInfo.FullName, customizableElement.FileName);
            customizableElement.FileName = System.IO.Path.ChangeExtension(customizableElement.FileName, ".xml");
        }
        Gui.Assert(!string.IsNullOrEmpty(customizableElement.FileName), "No FileName found for {0}", new object[]
        {
            customizableElement.LocalizedName
        });
        ISerializationService serializationService = Services.GetService<ISerializationService>();
        // Nothing is written when no serialization service or no serializer for T is available.
        if (serializationService != null)
        {
            XmlSerializer xmlSerializer = serializationService.GetXmlSerializer<T>();
            if (xmlSerializer != null)
            {
                // FileMode.Create truncates an existing file before writing.
                using (Stream stream = File.Open(customizableElement.FileName, FileMode.Create))
                {
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xmlSerializer.Serialize(xmlTextWriter, customizableElement);
                }
            }
        }
    }

    // What SaveToFile wrote in the folder, each element with its file's name.
    private IEnumerable<T> LoadFromFiles<T>(string directoryName) where T : ICustomizableElement
    {
        // The method is lazy: nothing is read until it is enumerated, and a missing folder yields
        // nothing. Each *.xml file is deserialized on its own; a file that fails to deserialize
        // throws out of the caller's loop.
        if (!Directory.Exists(directoryName))
        {
            yield break;
        }
        XmlSerializer xmlSerializer = Services.GetService<ISerializationService>().GetXmlSerializer<T>();
        foreach (string fileName in Directory.GetFiles(directoryName, "*.xml"))
        {
            T customizableElement;
            using (Stream stream = File.OpenRead(fileName))
            {
                customizableElement = (T)xmlSerializer.Deserialize(stream);
            }
            // Keeping the full path means a later save overwrites the same file instead of
            // deriving a new name.
            customizableElement.FileName = fileName;
            yield return customizableElement;
        }
    }

    /// <summary>
    /// Rebuilds both taken-name sets from the databases each time the panel is shown, so entries
    /// added since the last show count as taken.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.invalidFactionNames.Clear();
        IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
        foreach (Faction faction in database)
        {
            this.invalidFactionNames.Add(faction.LocalizedName);
        }
        this.invalidPopulationNames.Clear();
        IDatabase<PopulationDefinition> populationDatabase = Databases.GetDatabase<PopulationDefinition>(false);
        foreach (PopulationDefinition pop in populationDatabase)
        {
            this.invalidPopulationNames.Add(pop.LocalizedName);
        }
    }

    /// <summary>
    /// Lets each sub-panel reset, recomputes costs, then marks the faction as unchanged.
    /// </summary>
    private void ResetFaction()
    {
        this.subPanels.ForEach(delegate (CustomFactionSubPanel obj)
        {
            obj.ResetFaction();
        });
        this.OnFactionChanged();
        this.changesDone = false;
    }

    /// <summary>
    /// Uses the same naming rule as SaveToFile, fixed to the custom faction folder, but serializes
    /// through the Faction serializer directly to the stream.
    /// </summary>
    private void SaveFaction(MajorFaction faction)
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(Cyrotor.Unity.Framework.Application.CustomFactionDirectory);
        if (!directoryInfo.Exists)
        {
            directoryInfo.Create();
        }
        if (string.IsNullOrEmpty(faction.FileName))
        {
            faction.FileName = faction.LocalizedName;
            char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidFileNameChars)
            {
                faction.FileName = faction.FileName.Replace(invalidChar, '@');
            }
            faction.FileName = System.IO.Path.Combine(directoryInfo.FullName, faction.FileName);
            faction.FileName = System.IO.Path.ChangeExtension(faction.FileName, ".xml");
        }
        Gui.Assert(!string.IsNullOrEmpty(faction.FileName), "No FileName found for {0}", new object[]
        {
            faction.LocalizedName
        });
        ISerializationService serializationService = Services.GetService<ISerializationService>();
        if (serializationService != null)
        {
            XmlSerializer xmlSerializer = serializationService.GetXmlSerializer<Faction>();
            if (xmlSerializer != null)
            {
                using (Stream stream = File.Open(faction.FileName, FileMode.Create))
                {
                    xmlSerializer.Serialize(stream, faction);
                }
            }
        }
    }

    /// <summary>
    /// Builds both objects, writes them to their folders, registers them in the databases and
    /// updates the taken-name sets before raising FactionCreated.
    /// </summary>
    private void SaveFactionAndPopulation()
    {
        MajorFaction faction = null;
        PopulationDefinition populationDef = null;
        // On failure nothing is written and FactionCreated is not raised.
        if (!this.CreateFaction(out faction, out populationDef))
        {
            Gui.LogError("Something went wrong when creating {0} ({1})", new object[]
            {
                this.DetailsPanel.LocalizedName,
                this.PopulationPanel.LocalizedName
            });
            return;
        }
        this.SaveToFile<MajorFaction>(faction, Cyrotor.Unity.Framework.Application.CustomFactionDirectory);
        this.SaveToFile<PopulationDefinition>(populationDef, Cyrotor.Unity.Framework.Application.CustomPopulationDirectory);

        IDatabase<MajorFaction> majorFactionDatabase = Databases.GetDatabase<MajorFaction>(false);
        IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
        IDatabase<PopulationDefinition> populationDatabase = Databases.GetDatabase<PopulationDefinition>(false);
        // The entries are touched after saving, so their FileName already holds the full path for
        // the next edit.
        populationDatabase.Touch(populationDef);
        majorFactionDatabase.Touch(faction);
        factionDatabase.Touch(faction);
        if (this.creationMode)
        {
            Gui.GuiWrapperProviderService.RefreshGuiFactions();
        }
        else
        {
            Gui.GuiWrapperProviderService.RefreshGuiFactions();
            // When editing, the old faction and population names are freed first, so a renamed
            // faction no longer blocks its old names.
            PopulationDefinition oldPopulationDef = this.initialFaction.FindMajorPopulation();
            this.invalidFactionNames.Remove(this.initialFaction.LocalizedName);
            this.invalidPopulationNames.Remove(oldPopulationDef.LocalizedName);
        }
        // The saved names become taken for later edits in this session.
        this.invalidFactionNames.Add(faction.LocalizedName);
        this.invalidPopulationNames.Add(populationDef.LocalizedName);
        Gui.GuiWrapperProviderService.RefreshGuiPopulationDefinitions();

        if (this.FactionCreated != null)
        {
            this.FactionCreated(faction);
        }
    }

    /// <summary>
    /// Builds the list in this order: mandatory traits, the player's selected traits, the home
    /// planet type trait, then the senate trait when requested.
    /// </summary>
    private void UpdateTraitCache(bool withStartingSenate = true)
    {
        this.finalTraitsCache.Clear();
        for (int i = 0; i < this.MandatoryTraits.Length; i++)
        {
            this.finalTraitsCache.Add(this.MandatoryTraits[i]);
        }
        for (int j = 0; j < this.TraitSelectionPanel.SelectedTraitsList.Count; j++)
        {
            this.finalTraitsCache.Add(this.TraitSelectionPanel.SelectedTraitsList[j]);
        }
        this.finalTraitsCache.Add(this.StartSetupPanel.InitialHomePlanetTypeTrait);
        if (withStartingSenate)
        {
            // CreateStartingSenateTrait may return null, and that null is added as an entry.
            this.finalTraitsCache.Add(this.CreateStartingSenateTrait());
        }
    }

    /// <summary>
    /// New factions get a fresh GUID as their serializable name and an empty FileName, so
    /// SaveToFile derives a file name. Edits reuse the initial faction's name and file, so saving
    /// replaces it.
    /// </summary>
    private bool CreateFaction(out MajorFaction newFaction, out PopulationDefinition newPopulation)
    {
        newFaction = new MajorFaction();
        if (this.creationMode)
        {
            newFaction.XmlSerializableName = Guid.NewGuid().ToString();
            newFaction.FileName = string.Empty;
        }
        else
        {
            newFaction.XmlSerializableName = this.initialFaction.Name.ConvertToString();
            newFaction.FileName = this.initialFaction.FileName;
        }

        newFaction.LocalizedName = this.DetailsPanel.LocalizedName;
        newFaction.LocalizedDescription = this.DetailsPanel.LocalizedDescription;
        newFaction.Author = this.DetailsPanel.Author;

        // If the population panel returns null, the method fails and newFaction is set to null as
        // well.
        newPopulation = this.PopulationPanel.CreatePopulationDefinition();
        Gui.AssertNotNull(newPopulation);
        if (newPopulation == null)
        {
            newFaction = null;
            return false;
        }

        newFaction.MajorPopulationAffinity = new Faction.StartingPopulation();
        newFaction.MajorPopulationAffinity.Affinity = newPopulation.Name;
        // For example, with gameplay affinity X this reads .../MajorPopulationInitialCount/X,
        // falling back to majorPopulationInitialCount (2 unless Load read the default key).
        newFaction.MajorPopulationAffinity.Count = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(string.Format(CustomFactionPanel.MajorPopulationInitialCountOverrideRegistryPath, this.DetailsPanel.AffinityGameplay.Name), this.majorPopulationInitialCount);
        newFaction.TraitStartingSenate = this.CreateStartingSenateTrait();
        newFaction.Affinity = new XmlNamedReference(this.DetailsPanel.AffinityGameplay.Name);
        // Passing false leaves the senate trait out of TraitReferences, since it is stored
        // separately in TraitStartingSenate.
        this.UpdateTraitCache(false);
        this.finalTraitsReferenceCache.Clear();
        for (int i = 0; i < this.finalTraitsCache.Count; i++)
        {
            this.finalTraitsReferenceCache.Add(new XmlNamedReference(this.finalTraitsCache[i].Name));
        }
        newFaction.TraitReferences = this.finalTraitsReferenceCache.ToArray();
        // Cleared again so the scratch list keeps no references between calls.
        this.finalTraitsReferenceCache.Clear();
        newFaction.BailiffReferences = new XmlNamedReference[this.defaultBailiffRef.Length];
        for (int j = 0; j < this.defaultBailiffRef.Length; j++)
        {
            newFaction.BailiffReferences[j] = new XmlNamedReference(this.defaultBailiffRef[j]);
        }
        newFaction.IsStandard = false;
        newFaction.IsHidden = false;
        newFaction.IsEditable = true;
        newFaction.IsCustom = true;
        return true;
    }

    /// <summary>
    /// Gives the population's political type weight 2 and its opposed politics weight 1, or 0 under
    /// the read-only dictatorship government. Every other non-neutral politics gets weight 0, and
    /// neutral ones get no entry. Returns null when either politics is missing from the database.
    /// </summary>
    private FactionTraitStartingSenate CreateStartingSenateTrait()
    {
        FactionTraitStartingSenate traitStartingSenate = null;
        IDatabase<PoliticsDefinition> politicsDb = Databases.GetDatabase<PoliticsDefinition>(false);
        GovernmentDefinition startingGovernment = this.StartSetupPanel.InitialGovernment;
        int opponentSenatorCount = startingGovernment.Name != GovernmentDefinition.ReadOnlyDictatorshipName ? 1 : 0;
        PoliticsDefinition initialPolitics;
        PoliticsDefinition opponentInitialPolitics;
        // The opposed politics is looked up only after the population's own politics is found.
        if (politicsDb.TryGetValue(this.PopulationPanel.MajorPoliticalTrait.PoliticalType, out initialPolitics) && politicsDb.TryGetValue(initialPolitics.OpposedPoliticsDefinition.Name, out opponentInitialPolitics))
        {
            List<FactionTraitStartingSenate.PoliticsWeight> weights = new List<FactionTraitStartingSenate.PoliticsWeight>();
            foreach (PoliticsDefinition politicsDef in politicsDb)
            {
                if (!politicsDef.IsNeutral)
                {
                    float weight = 0f;
                    if (politicsDef.Name == initialPolitics.Name)
                    {
                        weight = 2f;
                    }
                    else if (politicsDef.Name == opponentInitialPolitics.Name)
                    {
                        weight = opponentSenatorCount;
                    }
                    weights.Add(new FactionTraitStartingSenate.PoliticsWeight(politicsDef.Name, weight));
                }
            }
            traitStartingSenate = new FactionTraitStartingSenate(startingGovernment, weights.ToArray());
            traitStartingSenate.Priority = 100;
        }
        return traitStartingSenate;
    }

    /// <summary>
    /// Rebuilds the traits including the senate trait, gets the total cost and remaining trait
    /// slots from Faction.WouldBeValidCustomFaction, and stores pool minus cost. For example, a
    /// pool of 10 and a cost of 12 gives -2.
    /// </summary>
    private void OnFactionChanged()
    {
        if (!this.bound)
        {
            return;
        }
        this.UpdateTraitCache(true);
        int totalCost = 0;
        int remaining = 0;
        Faction.WouldBeValidCustomFaction(this.DetailsPanel.AffinityGameplay, this.DetailsPanel.AffinityMapping, this.finalTraitsCache, true, out totalCost, out remaining);
        this.RemainingFactionTraitsCount = remaining;
        this.SpentFactionPoints = this.TotalFactionPointsPool - totalCost;
        this.UpdateValidateButton();
        this.changesDone = true;
    }

    private void OnPopulationChanged()
    {
        // This is not gated by bound. It sums the panel's trait cost and the visual mapping's
        // cost, then refreshes the button.
        this.SpentPopulationPoints = this.PopulationPanel.ComputePopulationCost() + this.DetailsPanel.AffinityMapping.Cost;
        this.UpdateValidateButton();
    }

    /// <summary>
    /// Error keys accumulate as ",Key1,Key2". Splitting on ',' gives an empty first element, so the
    /// loop starts at 1. Each key becomes a colour-tagged localized line below the base
    /// description; NotEnoughPoint, for example, looks up
    /// %CustomFactionCreateButtonDescriptionErrorNotEnoughPoint.
    /// </summary>
    private void UpdateValidateButton()
    {
        string error = string.Empty;
        char separator = ',';
        this.ValidateButton.Enable = this.IsFactionValid(ref error, separator);
        AgeTooltip tooltip = this.ValidateButton.AgeTransform.AgeTooltip;
        tooltip.Content = Gui.Localize("%CustomFactionCreateButtonDescription");
        if (!this.ValidateButton.Enable)
        {
            string[] errorArray = error.Split(new char[]
            {
                separator
            });
            for (int i = 1; i < errorArray.Length; i++)
            {
                tooltip.Content += "\n#E73C3C#" + Gui.Localize(string.Format("%CustomFactionCreateButtonDescriptionError{0}", errorArray[i])) + Gui.RevertString;
            }
        }
    }

    /// <summary>
    /// Appends errors for the name, invalid traits or a negative cost, then returns true only while
    /// error is still empty. Errors already added by the faction checks therefore also make it
    /// return false.
    /// </summary>
    private bool IsPopulationValid(ref string error, char separator)
    {
        this.IsValidPopulationLocalizedName(this.PopulationPanel.LocalizedName, ref error, separator);
        int totalCost = 0;
        this.PopulationPanel.FillPopulationTraitsList(this.populationTraitsCache);
        if (!PopulationDefinition.WouldBeValidCustomPopulation(this.DetailsPanel.AffinityMapping, this.populationTraitsCache, out totalCost))
        {
            error += separator + "InvalidPopulationTraits";
            //Debugging
            Gui.Assert(false, "Further investigation required...", new object[0]);
            Gui.LogWarning("AffinityVisual: {0}", this.DetailsPanel.AffinityMapping != null ? this.DetailsPanel.AffinityMapping.Name.ConvertToString() : "null"); 
            for (int i = 0; i < this.populationTraitsCache.Count; i++)
            {
                Gui.LogWarning("Trait #{0}: {1}", i, this.populationTraitsCache[i].Name);
            }

        }
        else if (totalCost < 0)
        {
            error += separator + "PopulationNotEnoughPoint";
        }
        return string.IsNullOrEmpty(error);
    }

    /// <summary>
    /// The checks run in a fixed order and each appends its own key, so the tooltip lists name,
    /// trait, point, count and then population problems. The name check's return value is not used;
    /// only the error string decides the result.
    /// </summary>
    private bool IsFactionValid(ref string error, char separator)
    {
        this.IsValidFactionLocalizedName(this.DetailsPanel.LocalizedName, ref error, separator);
        // Rebuilds the traits including the senate trait, so the check matches the cost shown by
        // OnFactionChanged.
        this.UpdateTraitCache(true);
        int totalCost = 0;
        int remaining = 0;
        if (!Faction.WouldBeValidCustomFaction(this.DetailsPanel.AffinityGameplay, this.DetailsPanel.AffinityMapping, this.finalTraitsCache, true, out totalCost, out remaining))
        {
            error += separator + "InvalidTraits";
            //Debugging 
            Gui.Assert(false, "Further investigation required...", new object[0]);
            Gui.LogWarning("AffinityGameplay: {0}", this.DetailsPanel.AffinityGameplay != null ? this.DetailsPanel.AffinityGameplay.Name.ConvertToString() : "null"); 
            Gui.LogWarning("AffinityVisual: {0}", this.DetailsPanel.AffinityMapping != null ? this.DetailsPanel.AffinityMapping.Name.ConvertToString() : "null"); 
            for (int i = 0; i < this.TraitSelectionPanel.SelectedTraitsList.Count; i++)
            {
                Gui.LogWarning("Trait #{0}: {1}", i, this.TraitSelectionPanel.SelectedTraitsList[i].Name);
            }
        }
        else if (totalCost < 0)
        {
            error += separator + "NotEnoughPoint";
        }
        // Checked even when the traits are invalid, so TooManyTraits can appear together with
        // InvalidTraits.
        if (remaining < 0)
        {
            error += separator + "TooManyTraits";
        }
        this.IsPopulationValid(ref error, separator);
        return string.IsNullOrEmpty(error);
    }

    /// <summary>
    /// Checks validity again before saving. On success it saves, asks the owner to close, then
    /// resets the sub-panels for the next faction.
    /// </summary>
    private void OnValidateCb(GameObject sender = null)
    {
        string error = string.Empty;
        char separator = ',';
        bool valid = this.IsFactionValid(ref error, separator);
        Gui.Assert(valid);
        if (!valid)
        {
            Gui.LogWarning("InvalidFaction: {0}", error);
            return;
        }
        this.SaveFactionAndPopulation();

        // CloseRequested must have a subscriber; invoking it with none throws a
        // NullReferenceException.
        Gui.AssertNotNull(this.CloseRequested);
        this.CloseRequested();
        this.ResetFaction();
    }

    private void OnResetCb(GameObject sender = null)
    {
        // Asks for confirmation only when changesDone is set; OnResetConfirmationCb resets only on
        // Ok.
        if (this.changesDone)
        {
            Gui.GuiService.ShowMessage(Gui.Localize("%CustomFactionResetConfirmation"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnResetConfirmationCb), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
        }
        else
        {
            this.ResetFaction();
        }
    }

    private void OnResetConfirmationCb(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            this.ResetFaction();
        }
    }

    private void OnCancelCb(GameObject sender = null)
    {
        // Closes at once when nothing has changed. Otherwise it closes only when the player
        // confirms, and dismissing the dialog leaves the edits in place.
        if (this.changesDone)
        {
            Gui.GuiService.ShowMessage(Gui.Localize("%CustomFactionCancelConfirmation"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnCancelConfirmationCb), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
        }
        else
        {
            Gui.AssertNotNull(this.CloseRequested);
            this.CloseRequested();
        }
    }

    private void OnCancelConfirmationCb(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            Gui.AssertNotNull(this.CloseRequested);
            this.CloseRequested();
        }
    }
}
