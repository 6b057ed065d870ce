/*
 * Lets the player pick a custom faction's population: a name, an icon, an affinity modifier,
 * primary and secondary modifiers, one major and two minor political traits, and an empire
 * collection bonus. OnBind builds a list per category from the traits marked ShowInCustom, with a
 * null "none" entry at index 0 of each optional list, and fills each droplist from its list.
 * ResetFaction then copies the initial population's traits into a seven-slot array and moves the
 * droplists to match. Pick callbacks write the chosen entry into its slot and notify the client,
 * which reads the slots back through FillPopulationTraitsList, ComputePopulationCost and
 * CreatePopulationDefinition. Between binds, the client's affinity and name events update slot 0
 * and the name field.
 */
#define ENABLE_DIAGNOSTICS

using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Xml;

public class CustomFactionPopulationPanel : CustomFactionSubPanel
{
    /// <summary>
    /// Never assigned in this class, so it holds 0, the index where each optional trait list keeps
    /// its null "none" entry; every "none" check and canBeNone fallback depends on that position.
    /// </summary>
    private readonly int noneIndex;
    /// <summary>
    /// Picker lists rebuilt on each bind; a list index equals the index of the matching droplist
    /// item, so callbacks read the chosen trait directly by SelectedItem.
    /// </summary>
    private List<GuiPopulationModifiersTrait> primaryModifiers = new List<GuiPopulationModifiersTrait>();
    private List<GuiPopulationModifiersTrait> secondaryModifiers = new List<GuiPopulationModifiersTrait>();
    /// <summary>
    /// The major list has no null entry, so its droplist always maps to a real trait; the minor
    /// list is shared by both minor droplists, so equal indices in them mean the same trait.
    /// </summary>
    private List<GuiPopulationPoliticalTrait> majorPoliticalTraits = new List<GuiPopulationPoliticalTrait>();
    private List<GuiPopulationPoliticalTrait> minorPoliticalTraits = new List<GuiPopulationPoliticalTrait>();
    private List<GuiPopulationCollectionBonusTrait> collectionBonusTraits = new List<GuiPopulationCollectionBonusTrait>();
    private FactionAffinityMapping affinityMapping;
    private PopulationDefinition initialPopulation;
    /// <summary>
    /// Set once the user types in the name field; while it is false, names pushed by the client
    /// replace the field text. ResetFaction clears it.
    /// </summary>
    private bool hasEditedName;

    /// <summary>
    /// Scratch buffers for FillDroplist and FillIconDroplist, emptied after use so the next
    /// droplist starts from nothing.
    /// </summary>
    private List<string> droplistLabelsTmp = new List<string>();
    private List<AgeTooltipTarget> droplistTooltipsTmp = new List<AgeTooltipTarget>();
    private List<bool> droplistEnablesTmp = new List<bool>();
    /// <summary>
    /// Current selection, one slot per category: 0 affinity, 1 primary, 2 secondary, 3 major
    /// political, 4 and 5 minor political, 6 collection bonus. Null marks an empty slot; the typed
    /// properties below read with 'as', so a slot holding another trait type reads as null.
    /// </summary>
    private PopulationTrait[] modifiersTraits = new PopulationTrait[7];

    public AgeControlTextField NameTextField;
    public AgeControlDropList IconDroplist;
    public AgeControlDropList MajorTraitsDroplist;
    public AgeControlDropList Minor1TraitsDroplist;
    public AgeControlDropList Minor2TraitsDroplist;
    public AgeControlDropList EmpireCollectionDroplist;
    public AgeControlDropList PrimaryBonusDroplist;
    public AgeControlDropList SecondaryBonusDroplist;

    /// <summary>
    /// Whatever the name field currently shows; CreatePopulationDefinition stores this as the
    /// population's name.
    /// </summary>
    public string LocalizedName
    {
        get
        {
            return this.NameTextField.Label.Text;
        }
    }

    public PopulationModifiersTrait AffinityModifier
    {
        get
        {
            return modifiersTraits[0] as PopulationModifiersTrait;
        }
        private set
        {
            modifiersTraits[0] = value;
        }
    }

    public PopulationModifiersTrait PrimaryModifier
    {
        get
        {
            return modifiersTraits[1] as PopulationModifiersTrait;
        }
        private set
        {
            modifiersTraits[1] = value;
        }
    }

    public PopulationModifiersTrait SecondaryModifier
    {
        get
        {
            return modifiersTraits[2] as PopulationModifiersTrait;
        }
        private set
        {
            modifiersTraits[2] = value;
        }
    }

    public PopulationPoliticalTraitDefinition MajorPoliticalTrait
    {
        get
        {
            return modifiersTraits[3] as PopulationPoliticalTraitDefinition;
        }
        private set
        {
            modifiersTraits[3] = value;
        }
    }


    public PopulationPoliticalTraitDefinition MinorPoliticalTrait1
    {
        get
        {
            return modifiersTraits[4] as PopulationPoliticalTraitDefinition;
        }
        private set
        {
            modifiersTraits[4] = value;
        }
    }

    public PopulationPoliticalTraitDefinition MinorPoliticalTrait2
    {
        get
        {
            return modifiersTraits[5] as PopulationPoliticalTraitDefinition;
        }
        private set
        {
            modifiersTraits[5] = value;
        }
    }

    public PopulationCollectionBonusTrait CollectionBonusTrait
    {
        get
        {
            return modifiersTraits[6] as PopulationCollectionBonusTrait;
        }
        private set
        {
            modifiersTraits[6] = value;
        }
    }

    /// <summary>
    /// Restores the panel to the bound faction. The base Bind calls it after OnBind, which sets
    /// initialPopulation. The droplists are moved only after ResetTraits because they read the
    /// slots. In creation mode the name starts empty, otherwise it starts with the population's
    /// name, and the client is notified last, once everything matches.
    /// </summary>
    public override void ResetFaction()
    {
        // Cleared before the lookup, which fills it through the ref argument.
        this.affinityMapping = null;
        XmlNamedReference.GetInstanceFromXmlReference(this.InitialFaction.AffinityMapping, ref this.affinityMapping);
        this.ResetTraits();
        this.RefreshDroplists();
        this.hasEditedName = false;
        this.NameTextField.ReplaceInputText(this.CreationMode ? string.Empty : this.initialPopulation.LocalizedName);
        this.Client.NotifyCustomPopulationChanged();
    }

    /// <summary>
    /// Replaces the caller's list contents with the non-null slots in slot order; e.g. affinity,
    /// major and one minor give three items, with affinity first.
    /// </summary>
    public void FillPopulationTraitsList(List<PopulationTrait> traits)
    {
        traits.Clear();

        for (int i = 0; i < this.modifiersTraits.Length; i++)
        {
            if (this.modifiersTraits[i] != null)
            {
                traits.Add(this.modifiersTraits[i]);
            }
        }
    }

    /// <summary>
    /// Sums Cost over filled slots only; e.g. slots costing 2 and 3 with the rest empty give 5, and
    /// an all-empty array gives 0.
    /// </summary>
    public int ComputePopulationCost()
    {
        int cost = 0;
        for (int i = 0; i < this.modifiersTraits.Length; i++)
        {
            cost += this.modifiersTraits[i] != null ? this.modifiersTraits[i].Cost : 0;
        }
        return cost;
    }

    /// <summary>
    /// Builds a new definition from the current selection. Creation mode gets a fresh GUID as its
    /// serializable name and no file name; editing keeps the initial population's name and file. It
    /// needs affinityMapping and initialPopulation set, since both are read even in creation mode,
    /// and it needs a major and an affinity trait chosen.
    /// </summary>
    public PopulationDefinition CreatePopulationDefinition()
    {
        PopulationDefinition population = new PopulationDefinition();
        population.LocalizedName = this.LocalizedName;
        if (this.CreationMode)
        {
            population.XmlSerializableName = System.Guid.NewGuid().ToString();
            population.FileName = string.Empty;
        }
        else
        {
            population.XmlSerializableName = this.initialPopulation.Name.ConvertToString();
            population.FileName = this.initialPopulation.FileName;
        }
        population.AffinityMapping = new XmlNamedReference(this.affinityMapping.Name);
        population.UniquePopulationId = this.IconDroplist.SelectedItem;
        // Trait references are written in a fixed order: major, minor 1, minor 2, affinity,
        // primary, secondary, collection bonus; empty optional slots are skipped.
        List<XmlNamedReference> xmlSerializableTraits = new List<XmlNamedReference>();

        Gui.AssertNotNull(this.MajorPoliticalTrait); // forcing selection for major trait
        xmlSerializableTraits.Add(new XmlNamedReference(this.MajorPoliticalTrait.Name));
        Gui.Assert(this.MajorPoliticalTrait.PoliticalType != null);
        // The major trait's political type becomes the single default politics entry.
        population.DefaultPolitics = new PopulationDefinition.PopulationPoliticsDefinition[] { new PopulationDefinition.PopulationPoliticsDefinition(this.MajorPoliticalTrait.PoliticalType, 1f, 0f) };

        if (this.MinorPoliticalTrait1 != null)
        {
            xmlSerializableTraits.Add(new XmlNamedReference(this.MinorPoliticalTrait1.Name));
        }

        if (this.MinorPoliticalTrait2 != null)
        {
            xmlSerializableTraits.Add(new XmlNamedReference(this.MinorPoliticalTrait2.Name));
        }

        Gui.AssertNotNull(this.AffinityModifier); // this trait is compulsory
        xmlSerializableTraits.Add(new XmlNamedReference(this.AffinityModifier.Name));

        if (this.PrimaryModifier != null)
        {
            xmlSerializableTraits.Add(new XmlNamedReference(this.PrimaryModifier.Name));
        }

        if (this.SecondaryModifier != null)
        {
            xmlSerializableTraits.Add(new XmlNamedReference(this.SecondaryModifier.Name));
        }

        if (this.CollectionBonusTrait != null)
        {
            xmlSerializableTraits.Add(new XmlNamedReference(this.CollectionBonusTrait.Name));
        }

        population.XmlSerializableTraits = xmlSerializableTraits.ToArray();
        // Growth boost options have no control here, so they are copied into a new array from the
        // initial population.
        population.GrowthBoostLuxuryOptions = new string[this.initialPopulation.GrowthBoostLuxuryOptions.Length];
        System.Array.Copy(this.initialPopulation.GrowthBoostLuxuryOptions, population.GrowthBoostLuxuryOptions,
                          this.initialPopulation.GrowthBoostLuxuryOptions.Length);
        return population;
    }

    /// <summary>
    /// Subscriptions made here must stay mirrored in OnUnload, which the base class runs before it
    /// drops Client.
    /// </summary>
    protected override void OnLoad()
    {
        this.Client.VisualAffinityChanged += this.Client_PopulationChanged;
        this.Client.LocalizedNameChanged += this.Client_LocalizedNameChanged;
    }

    protected override void OnUnload()
    {
        this.Client.VisualAffinityChanged -= this.Client_PopulationChanged;
        this.Client.LocalizedNameChanged -= this.Client_LocalizedNameChanged;
    }

    /// <summary>
    /// Builds the trait lists, then fills the droplists from them; the two minor droplists get the
    /// same list so their indices line up. initialPopulation is set here because ResetFaction,
    /// which the base Bind calls next, reads it.
    /// </summary>
    protected override void OnBind()
    {
        this.InitializeAllCaches();
        this.FillDroplist<GuiPopulationModifiersTrait>(this.PrimaryBonusDroplist, this.primaryModifiers);
        this.FillDroplist<GuiPopulationModifiersTrait>(this.SecondaryBonusDroplist, this.secondaryModifiers);
        this.FillDroplist<GuiPopulationCollectionBonusTrait>(this.EmpireCollectionDroplist, this.collectionBonusTraits);
        this.FillDroplist<GuiPopulationPoliticalTrait>(this.MajorTraitsDroplist, this.majorPoliticalTraits);
        this.FillDroplist<GuiPopulationPoliticalTrait>(this.Minor1TraitsDroplist, this.minorPoliticalTraits);
        this.FillDroplist<GuiPopulationPoliticalTrait>(this.Minor2TraitsDroplist, this.minorPoliticalTraits);
        this.FillIconDroplist();
        this.initialPopulation = this.InitialFaction.FindMajorPopulation();
    }

    /// <summary>
    /// Drops everything tied to the bound faction, including all selections, so a later Bind starts
    /// again from the databases.
    /// </summary>
    protected override void OnUnbind()
    {
        this.ResetAllCaches();
        this.initialPopulation = null;
        this.affinityMapping = null;
        System.Array.Clear(this.modifiersTraits, 0, this.modifiersTraits.Length);
    }

    private void InitializeAllCaches()
    {
        this.ResetAllCaches();
        this.InitializeModifiersCache();
        this.InitializeTraitsCache();
        this.InitializeCollectionBonusCache();
    }

    /// <summary>
    /// Index 0 of both lists is the null none entry. Only ShowInCustom modifiers in the primary or
    /// secondary subcategory are listed; affinity modifiers never appear in a droplist and reach
    /// slot 0 only from the initial population or the client's affinity event.
    /// </summary>
    private void InitializeModifiersCache()
    {
        IDatabase<PopulationModifiersTrait> modifiersDatabase = Databases.GetDatabase<PopulationModifiersTrait>(false);
        primaryModifiers.Add(null);
        secondaryModifiers.Add(null);
        foreach (PopulationModifiersTrait modifiersTrait in modifiersDatabase)
        {
            if (modifiersTrait.ShowInCustom)
            {
                if (PopulationModifiersTrait.SubCategoryPrimary == modifiersTrait.SubCategory)
                {
                    primaryModifiers.Add(new GuiPopulationModifiersTrait(modifiersTrait));
                }
                else if (PopulationModifiersTrait.SubCategorySecondary == modifiersTrait.SubCategory)
                {
                    this.secondaryModifiers.Add(new GuiPopulationModifiersTrait(modifiersTrait));
                }
            }
        }
    }

    /// <summary>
    /// Only the minor list gets a null entry; the major list starts directly with its first trait,
    /// so a major trait must always be picked.
    /// </summary>
    private void InitializeTraitsCache()
    {
        IDatabase<PopulationPoliticalTraitDefinition> traitsDatabase = Databases.GetDatabase<PopulationPoliticalTraitDefinition>(false);
        minorPoliticalTraits.Add(null);
        foreach (PopulationPoliticalTraitDefinition traitDefinition in traitsDatabase)
        {
            if (traitDefinition.ShowInCustom)
            {
                switch (traitDefinition.Type)
                {
                    case PopulationPoliticalTraitDefinition.TraitType.Major:
                        majorPoliticalTraits.Add(new GuiPopulationPoliticalTrait(traitDefinition));
                        break;
                    case PopulationPoliticalTraitDefinition.TraitType.Minor:
                        minorPoliticalTraits.Add(new GuiPopulationPoliticalTrait(traitDefinition));
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Index 0 is the null none entry, followed by every ShowInCustom collection bonus in database
    /// order.
    /// </summary>
    private void InitializeCollectionBonusCache()
    {
        IDatabase<PopulationCollectionBonusTrait> collectionBonusDatabase = Databases.GetDatabase<PopulationCollectionBonusTrait>(false);
        this.collectionBonusTraits.Add(null);
        foreach (PopulationCollectionBonusTrait collectionBonusTraitDefinition in collectionBonusDatabase)
        {
            if (collectionBonusTraitDefinition.ShowInCustom)
            {
                this.collectionBonusTraits.Add(new GuiPopulationCollectionBonusTrait(collectionBonusTraitDefinition));
            }
        }
    }

    /// <summary>
    /// Empties the trait lists and the label buffer; FillDroplist empties the tooltip and enable
    /// buffers itself.
    /// </summary>
    private void ResetAllCaches()
    {
        this.ResetTraitsCache();
        this.ResetModifiersCache();
        this.ResetCollectionBonusCache();

        this.droplistLabelsTmp.Clear();
    }

    private void ResetTraitsCache()
    {
        this.majorPoliticalTraits.Clear();
        this.minorPoliticalTraits.Clear();
    }

    private void ResetModifiersCache()
    {
        this.primaryModifiers.Clear();
        this.secondaryModifiers.Clear();
    }

    private void ResetCollectionBonusCache()
    {
        this.collectionBonusTraits.Clear();
    }

    /// <summary>
    /// Builds three parallel lists, one item per list entry, and hands them to the droplist. A null
    /// entry becomes an enabled "%None" item with no tooltip. Other entries are enabled only if
    /// their trait is included in the downloadable content, and any failure info is formatted into
    /// their tooltip.
    /// </summary>
    private void FillDroplist<T>(AgeControlDropList droplist, List<T> traitsList) where T : GuiPopulationTrait
    {
        AgePrimitiveLabel tmplabel = droplist.CurrentItem.GetComponent<AgePrimitiveLabel>();

        for (int i = 0; i < traitsList.Count; i++)
        {
            GuiPopulationTrait guitrait = traitsList[i];
            FailureInfo failureInfo = null;
            this.droplistEnablesTmp.Add(guitrait == null || guitrait.Trait.IsIncludedInDownloadableContent(out failureInfo));

            this.droplistLabelsTmp.Add(guitrait != null ? guitrait.GetFullTitle(true, true, tmplabel) : "%None");
            this.droplistTooltipsTmp.Add(guitrait != null ?
                                         new AgeTooltipTarget(guitrait, guitrait.TooltipClass, null, Gui.FormatFailureInfo(string.Empty, failureInfo)) :
                                         null);
        }

        droplist.SetLabels(this.droplistLabelsTmp);
        droplist.SetTooltipTargets(this.droplistTooltipsTmp);
        droplist.SetEnables(this.droplistEnablesTmp, true);
        // Clearing here keeps the shared buffers empty for the next droplist.
        this.droplistLabelsTmp.Clear();
        this.droplistTooltipsTmp.Clear();
        this.droplistEnablesTmp.Clear();
    }

    /// <summary>
    /// Probes icon elements named with the override prefix plus 0, 1, 2 and so on, and stops at the
    /// first missing one; e.g. elements 0 to 13 present and 14 missing give 14 labels. A gap in the
    /// numbering hides every icon after it. The droplist index therefore equals the icon number.
    /// </summary>
    private void FillIconDroplist()
    {
        this.droplistLabelsTmp.Clear();

        ExtendedGuiElement element = null;
        int i = 0;
        do
        {
            element = Gui.GetExtendedGuiElement(GuiPopulationDefinition.IconsOverridePrefix + i.ToString());
            if (element != null)
            {
                this.droplistLabelsTmp.Add(Gui.GetSymbolString(element, false));
            }

            ++i;
        } while (element != null);

        Gui.Assert(this.droplistLabelsTmp.Count >= 12); //12 are default ones

        this.IconDroplist.SetLabels(this.droplistLabelsTmp);
        // Starts on icon 0; RefreshDroplists later moves it to the population's own icon.
        this.IconDroplist.SelectedItem = 0;
    }

    /// <summary>
    /// Refills the slots from the initial population. For modifiers, a later trait of the same
    /// subcategory overwrites an earlier one, and other subcategories are ignored. The first minor
    /// political trait goes to slot 4 and any later one to slot 5, so a third would replace the
    /// second. The collection bonus is copied as is and adjusted in RefreshDroplists.
    /// </summary>
    private void ResetTraits()
    {
        System.Array.Clear(this.modifiersTraits, 0, modifiersTraits.Length);

        for (int i = 0; i < this.initialPopulation.ModifierTraits.Length; i++)
        {
            PopulationModifiersTrait modifiersTrait = this.initialPopulation.ModifierTraits[i];
            if (modifiersTrait.SubCategory == PopulationModifiersTrait.SubCategoryAffinity)
            {
                this.AffinityModifier = modifiersTrait;
            }
            else if (modifiersTrait.SubCategory == PopulationModifiersTrait.SubCategoryPrimary)
            {
                this.PrimaryModifier = modifiersTrait;
            }
            else if (modifiersTrait.SubCategory == PopulationModifiersTrait.SubCategorySecondary)
            {
                this.SecondaryModifier = modifiersTrait;
            }
        }

        for (int i = 0; i < this.initialPopulation.PopulationPoliticalTraitDefinitions.Length; i++)
        {
            PopulationPoliticalTraitDefinition traitDefinition = this.initialPopulation.PopulationPoliticalTraitDefinitions[i];
            switch (traitDefinition.Type)
            {
                case PopulationPoliticalTraitDefinition.TraitType.Major:
                    this.MajorPoliticalTrait = traitDefinition;
                    break;
                case PopulationPoliticalTraitDefinition.TraitType.Minor:
                    if (this.MinorPoliticalTrait1 == null)
                    {
                        this.MinorPoliticalTrait1 = traitDefinition;
                    }
                    else
                    {
                        this.MinorPoliticalTrait2 = traitDefinition;
                    }
                    break;
                default:
                    break;
            }
        }

        this.CollectionBonusTrait = this.initialPopulation.CollectionBonusTrait;
    }

    private void RefreshDroplists()
    {
        // A negative icon id falls back to icon 0; e.g. -1 gives 0.
        this.IconDroplist.SelectedItem = Mathf.Max(0, this.initialPopulation.UniquePopulationId);
        this.RefreshDroplist<GuiPopulationModifiersTrait, PopulationModifiersTrait>(this.PrimaryBonusDroplist, this.primaryModifiers, this.PrimaryModifier);
        this.RefreshDroplist<GuiPopulationModifiersTrait, PopulationModifiersTrait>(this.SecondaryBonusDroplist, this.secondaryModifiers, this.SecondaryModifier);
        // A collection bonus with a custom equivalent is swapped for that database entry when the
        // lookup succeeds, so the droplist then searches by the equivalent's name; if the lookup
        // fails, the original stays.
        if (this.CollectionBonusTrait != null && !StaticString.IsNullOrEmpty(this.CollectionBonusTrait.CustomEquivalent))
        {
            IDatabase<PopulationCollectionBonusTrait> collectionBonusDatabase = Databases.GetDatabase<PopulationCollectionBonusTrait>(false);
            PopulationCollectionBonusTrait collectionBonusTrait = null;
            if (collectionBonusDatabase.TryGetValue(this.CollectionBonusTrait.CustomEquivalent, out collectionBonusTrait))
            {
                this.CollectionBonusTrait = collectionBonusTrait;
            }

        }
        this.RefreshDroplist<GuiPopulationCollectionBonusTrait, PopulationCollectionBonusTrait>(this.EmpireCollectionDroplist,
                                                                                                this.collectionBonusTraits,
                                                                                                this.CollectionBonusTrait);
        // The major droplist uses canBeNone false because its list has no null entry: an unknown
        // major trait selects index 0, the first major trait.
        this.RefreshDroplist<GuiPopulationPoliticalTrait, PopulationPoliticalTraitDefinition>(this.MajorTraitsDroplist, this.majorPoliticalTraits, this.MajorPoliticalTrait, false);
        // RefreshDroplist only moves the droplist, so slot 3 is read back from it; if the initial
        // major trait was not in the list, slot 3 now holds the first listed one.
        this.MajorPoliticalTrait = this.majorPoliticalTraits[this.MajorTraitsDroplist.SelectedItem].PopulationPoliticalTraitDefinition;
        this.RefreshDroplist<GuiPopulationPoliticalTrait, PopulationPoliticalTraitDefinition>(this.Minor1TraitsDroplist, this.minorPoliticalTraits, this.MinorPoliticalTrait1);
        this.RefreshDroplist<GuiPopulationPoliticalTrait, PopulationPoliticalTraitDefinition>(this.Minor2TraitsDroplist, this.minorPoliticalTraits, this.MinorPoliticalTrait2);
    }

    /// <summary>
    /// Finds the entry whose Name matches selectedTrait, skipping null entries, and selects it;
    /// e.g. a match at index 3 selects 3. With no match or no trait, optional lists fall back to
    /// noneIndex and the major list to 0. The trait slots themselves are not changed here.
    /// </summary>
    private void RefreshDroplist<T, U>(AgeControlDropList droplist, List<T> traitList, U selectedTrait, bool canBeNone = true)
        where T : GuiPopulationTrait
        where U : PopulationTrait
    {
        int selectedItem = selectedTrait != null ? traitList.FindIndex(obj => (obj != null && obj.Name == selectedTrait.Name)) : -1;
        if (canBeNone)
        {
            if (selectedItem == -1)
            {
                selectedItem = this.noneIndex;
            }
        }
        else
        {
            selectedItem = Mathf.Max(0, selectedItem);
        }
        droplist.SelectedItem = selectedItem;
        T guiTrait = traitList[selectedItem];
        selectedTrait = guiTrait != null ? ((U)(object)guiTrait.Trait) : null;
    }

    /// <summary>
    /// The major list has no null entry, so every index maps to a trait.
    /// </summary>
    private void OnMajorTraitPickedCb(GameObject sender = null)
    {
        this.MajorPoliticalTrait = this.majorPoliticalTraits[this.MajorTraitsDroplist.SelectedItem].PopulationPoliticalTraitDefinition;
        this.Client.NotifyCustomPopulationChanged();
    }

    /// <summary>
    /// Picking in Minor 1 the trait already shown in Minor 2 swaps them: Minor 2 takes Minor 1's
    /// previous trait, or none if Minor 1 was empty. This must run before slot 4 is overwritten,
    /// since it reads the old value. E.g. Minor 1 on A at 2 and Minor 2 on B at 5: picking B in
    /// Minor 1 moves Minor 2 to A at 2, then slot 4 becomes B.
    /// </summary>
    private void OnMinorTrait1PickedCb(GameObject sender = null)
    {
        int selectedItem = this.Minor1TraitsDroplist.SelectedItem;
        if (selectedItem != this.noneIndex && selectedItem == this.Minor2TraitsDroplist.SelectedItem)
        {
            this.MinorPoliticalTrait2 = this.MinorPoliticalTrait1;
            this.RefreshDroplist<GuiPopulationPoliticalTrait, PopulationPoliticalTraitDefinition>(this.Minor2TraitsDroplist,
                                                                                                    this.minorPoliticalTraits,
                                                                                                    this.MinorPoliticalTrait2);
        }

        this.MinorPoliticalTrait1 = (selectedItem != this.noneIndex) ? this.minorPoliticalTraits[selectedItem].PopulationPoliticalTraitDefinition : null;
        this.Client.NotifyCustomPopulationChanged();
    }

    /// <summary>
    /// Mirror of OnMinorTrait1PickedCb with the two minor droplists swapped.
    /// </summary>
    private void OnMinorTrait2PickedCb(GameObject sender = null)
    {
        int selectedItem = this.Minor2TraitsDroplist.SelectedItem;
        if (selectedItem != this.noneIndex && this.Minor1TraitsDroplist.SelectedItem == selectedItem)
        {
            this.MinorPoliticalTrait1 = this.MinorPoliticalTrait2;
            this.RefreshDroplist<GuiPopulationPoliticalTrait, PopulationPoliticalTraitDefinition>(this.Minor1TraitsDroplist,
                                                                                                    this.minorPoliticalTraits,
                                                                                                    this.MinorPoliticalTrait1);
        }

        this.MinorPoliticalTrait2 = (selectedItem != this.noneIndex) ? this.minorPoliticalTraits[selectedItem].PopulationPoliticalTraitDefinition : null;
        this.Client.NotifyCustomPopulationChanged();
    }

    /// <summary>
    /// Selecting noneIndex, the null entry, clears the slot; any other index reads the list entry
    /// at the same position.
    /// </summary>
    private void OnPrimaryPickedCb(GameObject sender = null)
    {
        int selectedItem = this.PrimaryBonusDroplist.SelectedItem;
        this.PrimaryModifier = (selectedItem != this.noneIndex) ? this.primaryModifiers[selectedItem].ModifierTrait : null;
        this.Client.NotifyCustomPopulationChanged();
    }

    private void OnSecondaryPickedCb(GameObject sender = null)
    {
        int selectedItem = this.SecondaryBonusDroplist.SelectedItem;
        this.SecondaryModifier = (selectedItem != this.noneIndex) ? this.secondaryModifiers[selectedItem].ModifierTrait : null;
        this.Client.NotifyCustomPopulationChanged();
    }

    private void OnCollectionBonusPickedCb(GameObject sender = null)
    {
        int selectedItem = this.EmpireCollectionDroplist.SelectedItem;
        this.CollectionBonusTrait = (selectedItem != this.noneIndex) ? this.collectionBonusTraits[selectedItem].CollectionBonusTrait : null;
        this.Client.NotifyCustomPopulationChanged();
    }

    /// <summary>
    /// Marks the name as typed by the user, so later names from the client no longer overwrite it.
    /// </summary>
    private void OnLocalizedNameChangedCb(GameObject sender = null)
    {
        this.hasEditedName = true;
        this.Client.NotifyCustomPopulationChanged();
    }

    private void OnLocalizedNameFocusLostCb(GameObject sender = null)
    {
        AgeManager.Instance.FocusedControl = null;
    }

    /// <summary>
    /// Follows names from the client until the user has typed one; ResetFaction turns this
    /// following back on.
    /// </summary>
    private void Client_LocalizedNameChanged(string newName)
    {
        if (!this.hasEditedName)
        {
            this.NameTextField.ReplaceInputText(newName);
        }
    }

    /// <summary>
    /// Subscribed to the client's VisualAffinityChanged. Takes the new mapping and the first
    /// affinity-subcategory modifier of the given population into slot 0. Other traits of that
    /// population are ignored, and without an affinity modifier slot 0 keeps its previous value.
    /// </summary>
    private void Client_PopulationChanged(PopulationDefinition population, FactionAffinityMapping mapping)
    {
        this.affinityMapping = mapping;
        for (int i = 0; i < population.ModifierTraits.Length; i++)
        {
            PopulationModifiersTrait modifiersTrait = population.ModifierTraits[i];
            if (modifiersTrait.SubCategory == PopulationModifiersTrait.SubCategoryAffinity)
            {
                this.AffinityModifier = modifiersTrait;
                break;
            }
        }
        this.Client.NotifyCustomPopulationChanged();
    }
}
