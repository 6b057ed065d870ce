/*
 * Lets the player choose a custom faction's starting government and home planet type from two
 * droplists. OnBind lists every non-hidden government and every custom home-system-type faction
 * trait, keeping each in a list whose index matches its droplist item. ResetFaction then selects
 * the bound faction's government and home planet type and sets the matching images. The selection
 * is read back through the bounds-checked properties, and pick callbacks refresh the image and
 * notify the client.
 */
#define ENABLE_DIAGNOSTICS

using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class CustomFactionStartSetupPanel : CustomFactionSubPanel
{
    /// <summary>
    /// Parallel to the GovernmentDroplist items, index for index.
    /// </summary>
    private List<GovernmentDefinition> governments = new List<GovernmentDefinition>();
    /// <summary>
    /// Parallel to the HomePlanetDroplist items; each entry is a trait name with the
    /// home-system-type prefix removed, and planetTypeToTrait maps it back to that trait.
    /// </summary>
    private List<StaticString> planetTypes = new List<StaticString>();
    private Dictionary<StaticString, FactionTrait> planetTypeToTrait = new Dictionary<StaticString, FactionTrait>();
    private GovernmentDefinition initialGovernment;
    private FactionTrait homePlanetTypeTrait;

    public AgePrimitiveImage GovernmentImage;
    public AgeControlDropList GovernmentDroplist;

    public AgePrimitiveImage HomePlanetImage;
    public AgeControlDropList HomePlanetDroplist;

    /// <summary>
    /// Null when the droplist index is outside the list, such as -1 with nothing selected.
    /// </summary>
    public GovernmentDefinition InitialGovernment
    {
        get
        {
            int idx = this.GovernmentDroplist.SelectedItem;
            if (0 <= idx && idx < this.governments.Count)
            {
                return this.governments[idx];
            }
            return null;
        }
    }

    public StaticString InitialHomePlanetType
    {
        get
        {
            int idx = this.HomePlanetDroplist.SelectedItem;
            if (0 <= idx && idx < this.planetTypes.Count)
            {
                return this.planetTypes[idx];
            }
            return null;
        }
    }

    /// <summary>
    /// Null when no planet type is selected or the type has no entry in the map.
    /// </summary>
    public FactionTrait InitialHomePlanetTypeTrait
    {
        get
        {
            FactionTrait homePlanetTypeTrait = null;
            StaticString planetType = this.InitialHomePlanetType;
            if (planetType != null)
            {
                this.planetTypeToTrait.TryGetValue(planetType, out homePlanetTypeTrait);
            }
            return homePlanetTypeTrait;
        }
    }

    /// <summary>
    /// The government comes from the faction's starting senate trait, or else the first listed one,
    /// which needs at least one non-hidden government. The first home-system-type trait among the
    /// faction's traits picks the planet.
    /// </summary>
    public override void ResetFaction()
    {
        this.homePlanetTypeTrait = null;
        this.initialGovernment = (this.InitialFaction.TraitStartingSenate != null) ? this.InitialFaction.TraitStartingSenate.Government : this.governments[0];
        for (int i = 0; i < this.InitialFaction.Traits.Length; i++)
        {
            FactionTrait trait = this.InitialFaction.Traits[i];
            if (this.homePlanetTypeTrait == null && trait.SubCategory == FactionTrait.SubCategoryHomeSystemType)
            {
                this.homePlanetTypeTrait = trait;
                break;
            }
        }

        // restore UI
        this.GovernmentDroplist.SelectedItem = Mathf.Max(0, this.governments.IndexOf(this.initialGovernment));
        this.GovernmentImage.Image = Gui.GetTexture(this.InitialGovernment.Name, Gui.ImageSize.Large, null);

        if (this.homePlanetTypeTrait != null)
        {
            // Stripping the prefix gives the key used in planetTypes; if no entry matches, the
            // droplist and image stay as they were.
            StaticString planetType = new StaticString(this.homePlanetTypeTrait.Name.ConvertToString().Substring(FactionTrait.HomeSystemTypePrefix.Length));
            for (int i = 0; i < this.planetTypes.Count; i++)
            {
                if (this.planetTypes[i] == planetType)
                {
                    this.HomePlanetDroplist.SelectedItem = i;
                    this.HomePlanetImage.Image = Gui.GetTexture(planetType, Gui.ImageSize.Large, null);
                    break;
                }
            }
        }
        else
        {
            // Without a home planet trait, the first and most expensive type is chosen, and the
            // pick callback sets the image and notifies the client; the matched case above sends
            // no notification.
            this.HomePlanetDroplist.SelectedItem = 0;
            this.OnHomePlanetPickedCb(null);
        }
    }

    /// <summary>
    /// This panel uses no client events.
    /// </summary>
    protected override void OnLoad()
    {
    }

    protected override void OnUnload()
    {
    }

    protected override void OnBind()
    {
        IDatabase<FactionTrait> traitsDatabase = Databases.GetDatabase<FactionTrait>(false);
        this.InitializeGovernmentCache(traitsDatabase);
        this.InitializePlanetTypeCache(traitsDatabase);
    }

    protected override void OnUnbind()
    {
        this.ResetGovernmentCache();
        this.ResetPlanetTypeCache();
        this.initialGovernment = null;
        this.homePlanetTypeTrait = null;
    }

    /// <summary>
    /// Appends without clearing, so it relies on OnUnbind having emptied governments; each label is
    /// the government title with its initial cost, in the shared trait cost format.
    /// </summary>
    private void InitializeGovernmentCache(IDatabase<FactionTrait> traitsDatabase)
    {
        IDatabase<GovernmentDefinition> governmentDatabase = Databases.GetDatabase<GovernmentDefinition>(false);
        List<string> labelTmps = new List<string>();
        List<AgeTooltipTarget> tooltipTargetTmps = new List<AgeTooltipTarget>();
        foreach (GovernmentDefinition governmentDefinition in governmentDatabase)
        {
            if (governmentDefinition.Hidden == false)
            {
                GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(governmentDefinition.Name);
                this.governments.Add(governmentDefinition);
                labelTmps.Add(string.Format(CustomFactionPanel.TraitCostFormat, guiGovernment.Title, GuiFactionTrait.FormatCost(guiGovernment.Definition.InitialGovernmentCost)));
                tooltipTargetTmps.Add(new AgeTooltipTarget(guiGovernment, "GovernmentWithEffect", null, null));
            }
        }

        this.GovernmentDroplist.SetLabels(labelTmps);
        this.GovernmentDroplist.SetTooltipTargets(tooltipTargetTmps);
    }

    private void ResetGovernmentCache()
    {
        this.governments.Clear();
    }

    private void InitializePlanetTypeCache(IDatabase<FactionTrait> traitsDatabase)
    {
        this.ResetPlanetTypeCache();
        List<string> labelTmps = new List<string>();
        List<AgeTooltipTarget> tooltipTargetTmps = new List<AgeTooltipTarget>();
        List<FactionTrait> traitsTmp = new List<FactionTrait>();

        foreach (FactionTrait trait in traitsDatabase)
        {
            if (trait.IsCustom && trait.SubCategory == FactionTrait.SubCategoryHomeSystemType)
            {
                traitsTmp.Add(trait);
            }
        }

        Gui.Assert(traitsTmp.Count > 0);
        // inverted order so higher cost gets in first
        traitsTmp.Sort((lhs, rhs) => -lhs.Cost.CompareTo(rhs.Cost));
        // After the descending sort, e.g. costs 1, 5, 3 become 5, 3, 1, so item 0 is the most
        // expensive type. Dictionary.Add throws if two traits strip to the same planet type.
        for (int i = 0; i < traitsTmp.Count; i++)
        {
            FactionTrait trait = traitsTmp[i];
            GuiFactionTrait guiTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(trait.Name);
            StaticString planetTypeString = new StaticString(trait.Name.ConvertToString().Substring(FactionTrait.HomeSystemTypePrefix.Length));
            this.planetTypes.Add(planetTypeString);
            this.planetTypeToTrait.Add(planetTypeString, trait);

            GuiPlanetDefinition guiPlanet = new GuiPlanetDefinition(planetTypeString);

            labelTmps.Add(guiTrait.GetFullTitle(true, true));
            tooltipTargetTmps.Add(new AgeTooltipTarget(guiPlanet, guiPlanet.TooltipClass, null, guiPlanet.Name));
        }

        this.HomePlanetDroplist.SetLabels(labelTmps);
        this.HomePlanetDroplist.SetTooltipTargets(tooltipTargetTmps);
    }

    private void ResetPlanetTypeCache()
    {
        this.planetTypes.Clear();
        this.planetTypeToTrait.Clear();
    }

    /// <summary>
    /// Shows a transparent texture when no valid item is selected, and notifies the client either
    /// way.
    /// </summary>
    private void OnHomePlanetPickedCb(GameObject sender = null)
    {
        StaticString planetType = this.InitialHomePlanetType;
        this.HomePlanetImage.Image = (planetType != null) ? Gui.GetTexture(planetType, Gui.ImageSize.Large, null) : Gui.GetTransparentTexture();
        this.Client.NotifyInitialPlanetChanged();
    }

    /// <summary>
    /// Works like the home planet callback, but also passes the selected government, possibly null,
    /// to the client.
    /// </summary>
    private void OnGovernmentPickedCb(GameObject sender = null)
    {
        GovernmentDefinition governmentDefinition = this.InitialGovernment;
        this.GovernmentImage.Image = (governmentDefinition != null) ? Gui.GetTexture(governmentDefinition.Name, Gui.ImageSize.Large, null) : Gui.GetTransparentTexture();
        this.Client.NotifyInitialGovernmentChanged(this.InitialGovernment);
    }
}
