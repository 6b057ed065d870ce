/*
 * Runs the details page of the custom faction editor: name, author and description fields, a
 * gameplay-affinity drop list, a visual-affinity drop list and a leader portrait. Binding fills
 * two lists whose positions match the drop list items, and the selection properties turn a drop
 * list index back into an entry of those lists. ResetFaction copies an initial faction into the
 * controls, and the pick callbacks report changes to the client. The affinityMapping field caches
 * the mapping of the chosen population, so it is set to null whenever the visual selection
 * changes.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomFactionDetailsPanel : CustomFactionSubPanel {
  public AgeControlTextField NameTextField;
  public AgeControlDropList GameplayAffinityDroplist;
  public AgeControlDropList VisualAffinityDroplist;
  public AgeControlTextField AuthorTextField;
  public AgePrimitiveImage StillPortrait;
  public AnimatedPortraitDisplay AnimatedPortrait;
  public AgeControlTextArea DescriptionTextField;

  private FactionAffinityMapping affinityMapping;
  /// <summary>
  /// Item i of each drop list stands for item i of the matching list here, so both sides are filled
  /// together in InitializeAffinityCache.
  /// </summary>
  private List<FactionAffinity> gameplayAffinities = new List<FactionAffinity>();
  private List<PopulationDefinition> visualAffinities = new List<PopulationDefinition>();

  public CustomFactionDetailsPanel() {
  }

  public FactionAffinity AffinityGameplay {
    get {
      int selectedItem = this.GameplayAffinityDroplist.SelectedItem;
      // An index outside the list gives null, for example -1 for no selection, or any index after
      // OnUnbind has cleared the lists.
      if (0 <= selectedItem && selectedItem < this.gameplayAffinities.Count) {
        return this.gameplayAffinities[selectedItem];
      }
      return null;
    }
  }

  public PopulationDefinition PopulationModel {
    get {
      int selectedItem = this.VisualAffinityDroplist.SelectedItem;
      if (0 <= selectedItem && selectedItem < this.visualAffinities.Count) {
        return this.visualAffinities[selectedItem];
      }
      return null;
    }
  }

  public FactionAffinityMapping AffinityMapping {
    get {
      // The cached field is passed by reference to be filled from the chosen population's mapping
      // reference. PopulationModel must not be null here.
      XmlNamedReference.GetInstanceFromXmlReference<FactionAffinityMapping>(this.PopulationModel.AffinityMapping, ref this.affinityMapping);
      return this.affinityMapping;
    }
  }

  public string LocalizedName {
    get {
      // Name and author are trimmed; the description is returned as typed.
      return this.NameTextField.Label.Text.Trim();
    }
  }

  public string LocalizedDescription {
    get {
      return this.DescriptionTextField.Label.Text;
    }
  }

  public string Author {
    get {
      return this.AuthorTextField.Label.Text.Trim();
    }
  }

  public AffinityGuiElement AffinityGuiElement {
    get {
      if (this.AffinityMapping != null) {
        // The GUI element is found by the mapping's name. If none is found, the assert reports it
        // and null is still returned.
        AffinityGuiElement guiElement = Gui.GetGuiElement<AffinityGuiElement>(this.AffinityMapping.Name);
        Gui.Assert(guiElement != null, "No AffinityGuiElement found for {0}", new object[1] {
          this.AffinityMapping.Name
        });
        return guiElement;
      }
      return null;
    }
  }

  public override void ResetFaction() {
    // Entries can be null because each one was added with an 'as' cast, so the search skips them.
    int gameplayAffinityIndex = this.gameplayAffinities.FindIndex(obj =>
    {
        if (obj != null)
            return obj.Name == this.InitialFaction.Affinity.Name;
        return false;
    });
    Gui.Assert(gameplayAffinityIndex >= 0, "Invalid GameplayAffinity {0}", new object[1] {
      this.InitialFaction.Affinity.Name
    });
    // A failed search gives -1, which Max turns into 0, so the first gameplay item is chosen after
    // the assert.
    this.GameplayAffinityDroplist.SelectedItem = Mathf.Max(0, gameplayAffinityIndex);
    // The visual selection comes from the faction's major population and is matched by its
    // affinity mapping name.
    PopulationDefinition populationDefinition = this.InitialFaction.FindMajorPopulation();
    StaticString affinityMapping = (StaticString)populationDefinition.AffinityMapping;
    int index = this.visualAffinities.FindIndex(obj => obj.AffinityMapping.Name == affinityMapping);
    Gui.Assert(index >= 0, "Invalid VisualAffinity {0}", new object[1] {
      affinityMapping
    });
    this.VisualAffinityDroplist.SelectedItem = index;
    // Clears the cache so BindPortrait resolves the mapping of the population just selected, not
    // the one before it.
    this.affinityMapping = null;
    this.NameTextField.ReplaceInputText(this.CreationMode ? string.Empty : this.InitialFaction.LocalizedName);
    this.DescriptionTextField.Label.Text = this.CreationMode ? string.Empty : this.InitialFaction.LocalizedDescription;
    string text = this.InitialFaction.Author;
    // In creation mode the author is the Steam persona name of the session user, or empty when the
    // Steam friends interface is not available.
    if (this.CreationMode) {
      ISessionService sessionService = Services.GetService<ISessionService>();
      text = SteamAPI.SteamFriends != null ? SteamAPI.SteamFriends.GetFriendPersonaName(sessionService.Session.SteamIDUser) : string.Empty;
    }
    this.AuthorTextField.ReplaceInputText(text);
    // Runs last because the portrait depends on the visual selection made above.
    this.BindPortrait();
  }

  protected override void OnLoad() {
  }

  protected override void OnUnload() {
  }

  protected override void OnBind() {
    // The lists exist only while the panel is bound. OnUnbind clears them, so the selection
    // properties return null until the next bind.
    this.InitializeAffinityCache();
  }

  protected override void OnUnbind() {
    this.AnimatedPortrait.Unbind();
    this.ResetAffinityCache();
  }

  private void InitializeAffinityCache() {
    // Clearing first keeps a second bind from adding the entries a second time.
    this.ResetAffinityCache();
    IDatabase<FactionTrait> factionTraitDatabase = Databases.GetDatabase<FactionTrait>(false);
    IDatabase<PopulationDefinition> populationDatabase = Databases.GetDatabase<PopulationDefinition>(false);
    List<string> gameplayLabels = new List<string>();
    List<AgeTooltipTarget> gameplayTooltips = new List<AgeTooltipTarget>();
    List<bool> gameplayEnables = new List<bool>();
    List<string> visualLabels = new List<string>();
    List<AgeTooltipTarget> visualTooltips = new List<AgeTooltipTarget>();
    List<bool> visualEnables = new List<bool>();

    foreach (FactionTrait factionTrait in factionTraitDatabase)
    {
        FailureInfo failureInfo;
        // Availability is worked out for every trait before the category checks, and its
        // failureInfo goes into that entry's tooltip.
        bool isAvailable = factionTrait.IsIncludedInDownloadableContent(out failureInfo);
        if (factionTrait.Category == FactionTrait.CategoryAffinity && factionTrait.SubCategory == FactionAffinity.SubCategoryMajor) {
            // Only custom major affinities become gameplay entries, and the random one is left
            // out. The four lists are added to together, so they keep the same length and order.
            if (factionTrait.IsCustom && factionTrait.Name != FactionTrait.AffinityGameplayRandom) {
                GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(factionTrait.Name);
                this.gameplayAffinities.Add(factionTrait as FactionAffinity);
                gameplayLabels.Add(guiFactionTrait.GetFullTitle(true, false));
                gameplayTooltips.Add(new AgeTooltipTarget(guiFactionTrait, guiFactionTrait.TooltipClass, null, Gui.FormatFailureInfo(string.Empty, failureInfo)));
                gameplayEnables.Add(isAvailable);
            }
        } else if (factionTrait.Category == FactionTrait.CategoryAffinityMapping && factionTrait.SubCategory == FactionAffinityMapping.SubCategoryMajor) {
            // Each major mapping trait adds one item for every standard population that refers to
            // it, so a mapping with three such populations adds three items.
            foreach (PopulationDefinition populationDefinition in (IEnumerable<PopulationDefinition>)populationDatabase) {
                if (populationDefinition.IsStandard && populationDefinition.AffinityMapping.Name == factionTrait.Name) {
                    this.visualAffinities.Add(populationDefinition);
                    GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationDefinition.Name);
                    // Every label shows the population title together with the cost of the mapping
                    // trait.
                    visualLabels.Add(string.Format(CustomFactionPanel.TraitCostFormat, guiPopulationDefinition.GetFullTitle(true, true), GuiFactionTrait.FormatCost(factionTrait.Cost)));
                    // The failureInfo and isAvailable belong to the mapping trait, so every population
                    // under one mapping shares its content availability.
                    visualTooltips.Add(new AgeTooltipTarget(guiPopulationDefinition, "PopulationModel", null, Gui.FormatFailureInfo(string.Empty, failureInfo)));
                    visualEnables.Add(isAvailable);
                }
            }
        }
    }

    // The drop lists are filled only after both loops, and items whose content is not available
    // are shown disabled.
    this.GameplayAffinityDroplist.SetLabels(gameplayLabels);
    this.GameplayAffinityDroplist.SetTooltipTargets(gameplayTooltips);
    this.GameplayAffinityDroplist.SetEnables(gameplayEnables, true);
    this.VisualAffinityDroplist.SetLabels(visualLabels);
    this.VisualAffinityDroplist.SetTooltipTargets(visualTooltips);
    this.VisualAffinityDroplist.SetEnables(visualEnables, true);
  }

  private void ResetAffinityCache() {
    this.gameplayAffinities.Clear();
    this.visualAffinities.Clear();
  }

  private void BindPortrait() {
    // Unbinding first hides the still image and drops the previous model before the new one loads.
    this.UnbindPortrait();
    AffinityGuiElement affinityGuiElement = this.AffinityGuiElement;
    this.StillPortrait.Image = Gui.GetTexture(affinityGuiElement, Gui.ImageSize.LeaderPortrait, null);
    GameObject gameObject = affinityGuiElement.LoadModel();
    // The animated portrait is shown when a model loads, and the still image otherwise.
    if (gameObject != null) {
      this.AnimatedPortrait.AgeTransform.Visible = true;
      this.AnimatedPortrait.Bind(gameObject, null, true, true, null, null, null);
    } else
      this.AnimatedPortrait.AgeTransform.Visible = false;
    // Exactly one of the two portraits is visible.
    this.StillPortrait.Visible = !this.AnimatedPortrait.AgeTransform.Visible;
  }

  private void UnbindPortrait() {
    this.StillPortrait.Visible = false;
    this.AnimatedPortrait.Unbind();
  }

  private void OnLocalizedNameChangedCb(GameObject sender = null) {
    // The client gets the raw text, without the trimming that LocalizedName applies.
    this.Client.NotifyLocalizedNameChanged(this.NameTextField.Label.Text);
  }

  private void OnTextFieldValidateCb(GameObject sender = null) {
    // Clearing the focused control ends editing once the field is validated.
    AgeManager.Instance.FocusedControl = null;
  }

  private void OnGameplayAffinityPickedCb(GameObject sender = null) {
    this.Client.NotifyAffinityChanged(this.AffinityGameplay);
  }

  private void OnVisualAffinityPickedCb(GameObject sender = null) {
    // The cache is cleared before AffinityMapping is read, so the client and the portrait both get
    // the mapping of the population just picked.
    this.affinityMapping = null;
    this.Client.NotifyVisualAffinityChanged(this.PopulationModel, this.AffinityMapping);
    this.BindPortrait();
  }
}
