/*
 * Lets the player pick a major faction for their lobby slot, showing one card per eligible faction
 * and, for the selected one, a mood portrait, traits, starting planet, government and politics,
 * ship hulls and a description. On show it reads the custom-faction lobby setting, builds the
 * cards through BindCards and subscribes to faction-list refreshes. Selection changes go through
 * SelectedGuiFaction, which marks the window dirty so that Refresh rebuilds the detail panels. A
 * child CustomFactionPanel is created in Load and wired by events, and it takes the choice panel's
 * place while a custom faction is added or edited. Validating stores the choice in the registry,
 * asks the session to change the slot's faction and hides the window.
 */
using Cyrotor.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;

public class FactionChoiceModalWindow : GuiModalWindow
{
    #region Constructor & Fields

    /// <summary>
    /// Instantiated once in Load under MainContainer as the custom faction editor.
    /// </summary>
    public Transform CustomFactionPanelPrefab;

    /// <summary>
    /// Reserved once per listed faction in FactionsTable. Each instance must carry a FactionCard
    /// component, because BindCards, Refresh and OnEndHide read it from every child.
    /// </summary>
    public Transform FactionCardPrefab;

    public Transform FactionTraitPrefab;

    /// <summary>
    /// One instance per displayed hull in HullBarsTable. Each needs an AgePrimitiveImage, which
    /// SetupHullBar tints.
    /// </summary>
    public Transform HullBarPrefab;

    public AgePrimitiveLabel WindowTitle;

    public AgePrimitiveImage FactionMoodImage;

    public AgeTransform FactionPortraitDisplay;

    public GuiPanel FactionChoicePanel;

    public AgeTransform FactionsTable;

    public AgeControlScrollView FactionsTableScrollView;

    public AgeControlButton DeleteFactionButton;

    public AgeControlButton EditFactionButton;

    public AgeControlButton AddFactionButton;

    public AgeControlButton ValidateButton;

    public AgeTransform ShipHullGroup;

    public AgeTransform HullBarsTable;

    public AgePrimitiveImage HullImage;

    public AgePrimitiveLabel HullTitle;

    public AgeControlButton PreviousHullButton;

    public AgeControlButton NextHullButton;

    /// <summary>
    /// Tint for every hull bar except the one at currentHull, which gets CurrentHullColorSelected.
    /// </summary>
    public Color CurrentHullColorBase;

    public Color CurrentHullColorSelected;

    public AgeTransform FactionTraitsGroup;

    public AgePrimitiveLabel AffinityLabel;

    public AgePrimitiveLabel MajorPopulationLabel;

    public AgeTransform FactionTraitsTable;

    public AgeControlScrollView FactionTraitsScrollView;

    public AgeTransform StartingSituationTable;

    /// <summary>
    /// Row for the starting planet. RefreshStartingSituationInfo fills it or hides it when no
    /// titled planet definition is found.
    /// </summary>
    public ValueDuplet StartingPlanetItem;

    public ValueDuplet StartingGovernmentItem;

    public ValueDuplet StartingPoliticsItem;

    public AgeTransform FactionDescriptionGroup;

    public AgePrimitiveLabel FactionTitle;

    public AgePrimitiveLabel FactionDescription;

    public AgeControlScrollView FactionDescriptionScrollView;

    /// <summary>
    /// Shown and hidden together with the window when assigned. BindFactionMood sets its main
    /// portrait, and PlayFactionDialogue drives that portrait's lip sync.
    /// </summary>
    public FullscreenAnimatedPortraitRenderer MoodPortraitRenderer;

    /// <summary>
    /// Filtered, sorted factions backing the cards. Its order matches the FactionsTable children,
    /// and the post-delete reselection picks from it by index.
    /// </summary>
    private readonly List<GuiFaction> guiFactions = new List<GuiFaction>();

    /// <summary>
    /// Created in Load and released in Unload. The show, hide, input and callback paths dereference
    /// it between those two calls.
    /// </summary>
    private CustomFactionPanel customFactionPanel;

    private GuiFaction selectedGuiFaction;

    /// <summary>
    /// Index into filteredShipHulls of the hull on display. It is reset to 0 by RefreshShipHulls
    /// and on faction change, and the previous/next callbacks wrap it.
    /// </summary>
    private int currentHull;

    //Store whether custom factions are allowed by the game settings.
    private bool customFactionsAllowed;

    /// <summary>
    /// Hulls returned by FindDisplayedHull for the selected faction, rebuilt on every refresh that
    /// has a selection. Its count drives the visibility of the hull group and the arrow buttons.
    /// </summary>
    private readonly List<HullDefinition> filteredShipHulls = new List<HullDefinition>();

    #endregion

    #region Properties

    /// <summary>
    /// Passed to SessionHelper.RequestChangeFaction on validation, and set to null when the window
    /// finishes hiding.
    /// </summary>
    public Session Session { get; set; }

    /// <summary>
    /// Its Index picks both the registry key written on validation and the slot whose faction is
    /// changed.
    /// </summary>
    public LobbySlot PlayerLobbySlot { get; set; }

    public GuiFaction SelectedGuiFaction
    {
        get
        {
            return selectedGuiFaction;
        }

        set
        {
            // Marking Dirty defers the redraw to the next refresh cycle. Assigning the same
            // faction still marks the window dirty.
            selectedGuiFaction = value;             Dirty = true;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Right-click and exit close the editor first when it is open and consume the input. Otherwise
    /// they validate the current selection, which hides the window, and then still pass the action
    /// to the base handler.
    /// </summary>
    public override bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
        {
            if (customFactionPanel.Shown)
            {
                // SendMessage calls OnCancelCb by name on the panel's components, passing this
                // window's gameObject as the argument.
                customFactionPanel.SendMessage("OnCancelCb", gameObject);
                return true;
            }

            OnValidateCb();
        }

        return base.HandleInput(inputAction);
    }

    /// <summary>
    /// Runs as a coroutine. It waits for the base load to finish before creating the panel inside
    /// MainContainer.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();

        // Load custom faction panel.
        this.customFactionPanel = this.MainContainer.InstantiateChild<CustomFactionPanel>(this.CustomFactionPanelPrefab, "CustomFactionPanel");
        Gui.AssertNotNull(this.customFactionPanel);
        this.customFactionPanel.Load();
        // These three handlers are removed again in Unload, in the same set.
        this.customFactionPanel.CloseRequested += this.OnCustomFactionCloseRequested;
        this.customFactionPanel.FactionCreated += this.OnCustomFactionCreated;
        this.customFactionPanel.VisualAffinityChanged += this.OnCustomFactionVisualAffinityChanged;
    }

    /// <summary>
    /// Mirrors Load. It unsubscribes before dropping the reference, so the panel holds no handlers
    /// of this window after unload.
    /// </summary>
    protected override void Unload()
    {
        this.customFactionPanel.Unload();
        this.customFactionPanel.CloseRequested -= this.OnCustomFactionCloseRequested;
        this.customFactionPanel.FactionCreated -= this.OnCustomFactionCreated;
        this.customFactionPanel.VisualAffinityChanged -= this.OnCustomFactionVisualAffinityChanged;
        this.customFactionPanel = null;

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        // customFactionsAllowed defaults to true when there is no session service or no session,
        // and is otherwise read from the lobby's game settings.
        base.OnBeginShow(instant);

        // Set allowance of custom factions by game settings.
        this.customFactionsAllowed = true;
        ISessionService sessionService = Services.GetService<ISessionService>();
        if (sessionService != null && sessionService.Session != null)
        {
            this.customFactionsAllowed = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.AllowCustomFactions, true);
        }

        // Must run after customFactionsAllowed is set, because BindCards filters custom factions
        // with it.
        this.BindCards();

        if (this.MoodPortraitRenderer != null)
        {
            this.MoodPortraitRenderer.Show();
        }

        this.FactionChoicePanel.Show(true);
        this.customFactionPanel.Hide(true);

        // Rebuilds the cards whenever the provider refreshes its faction list. OnEndHide removes
        // this handler, so the rebuild only happens while the window is shown.
        Gui.GuiWrapperProviderService.OnGuiFactionsRefreshed += this.BindCards;
        // Refreshes immediately instead of waiting for the dirty cycle, so the detail panels match
        // the selection as the window appears.
        this.RefreshNow();
    }

    /// <summary>This method is called when the window end its apparition.</summary>
    protected override void OnEndShow()
    {
        base.OnEndShow();

        // The greeting waits until the window has fully appeared, and it only plays if a portrait
        // with lip sync was bound during the refresh.
        this.PlayFactionDialogue();
    }

    protected override void OnEndHide()
    {
        // Unsubscribing first stops a provider refresh from rebinding cards on a closing window.
        Gui.GuiWrapperProviderService.OnGuiFactionsRefreshed -= this.BindCards;
        this.SetCustomFactionPanelVisible(false);
        this.customFactionPanel.Hide();
        this.customFactionPanel.Unbind();

        // Every card is unbound. Their GameObjects stay reserved in the table for the next
        // BindCards.
        for (int i = 0; i < this.FactionsTable.Children.Count; i++)
        {
            FactionCard factionCardComponent = this.FactionsTable.Children[i].GetComponent<FactionCard>();
            factionCardComponent.Unbind();
        }

        // Clears the selection and the caller's context, so the next show must supply Session and
        // PlayerLobbySlot again.
        this.SelectedGuiFaction = null;
        this.Session = null;
        this.PlayerLobbySlot = null;
        if (this.MoodPortraitRenderer != null)
        {
            this.MoodPortraitRenderer.Hide();
        }

        base.OnEndHide();
    }

    /// <summary>
    /// Syncs every card toggle with the selection and updates the custom-faction buttons. When
    /// there is a selection, it rebuilds the info panels and hulls, which also resets currentHull
    /// to 0. With no selection, or the random faction, the detail groups are hidden and nothing
    /// further is done.
    /// </summary>
    protected override void Refresh()
    {
        base.Refresh();

        for (int i = 0; i < this.FactionsTable.Children.Count; i++)
        {
            FactionCard factionCardComponent = this.FactionsTable.Children[i].GetComponent<FactionCard>();
            factionCardComponent.SelectionToggle.State = factionCardComponent.GuiFaction == this.SelectedGuiFaction;
        }

        this.RefreshCustomButtons();
        if (this.SelectedGuiFaction != null)
        {
            this.RefreshFactionInfo();
            this.RefreshShipHulls();
        }
        if (this.SelectedGuiFaction == null || this.SelectedGuiFaction.IsRandom)
        {
            this.ShipHullGroup.Visible = false;
            this.FactionTraitsGroup.Visible = false;
            this.FactionDescriptionGroup.Visible = false;

            return;
        }

        // With 0 hulls the whole group is hidden. With 1 hull the group shows but both arrows are
        // hidden. With 2 or more, the arrows appear too.
        this.ShipHullGroup.Visible = this.filteredShipHulls.Count > 0;
        this.NextHullButton.Visible = this.filteredShipHulls.Count > 1;
        this.PreviousHullButton.Visible = this.filteredShipHulls.Count > 1;
        this.FactionTraitsGroup.Visible = true;
        this.FactionDescriptionGroup.Visible = true;
        // Modifiers of the three groups are started on every refresh that shows them.
        this.ShipHullGroup.StartAllModifiers(true, false);
        this.FactionTraitsGroup.StartAllModifiers(true, false);
        this.FactionDescriptionGroup.StartAllModifiers(true, false);

    }

    // Bind all cards
    private void BindCards()
    {
        // Rebuilt from scratch on every call, so factions removed from the provider disappear from
        // the cards.
        this.guiFactions.Clear();

        ReadOnlyCollection<GuiFaction> citGuiFactions = Gui.GuiWrapperProviderService.GuiFactions;
        for (int i = 0; i < citGuiFactions.Count; i++)
        {
            GuiFaction guiFaction = citGuiFactions[i];
            Faction faction = guiFaction.Faction;
            int acceptedAssetsCount = 0;
            int unbalancingCount = 0;

            //filter custom factions depending on global setting for custom factions
            bool isValidFaction = guiFaction.IsCustom && this.customFactionsAllowed && (faction.IsValidCustomFaction(out acceptedAssetsCount, out unbalancingCount, false) && acceptedAssetsCount >= 0 && unbalancingCount >= 0);

            // Only major, non-hidden factions are listed. Non-custom ones always pass, while
            // custom ones need isValidFaction, so all custom factions drop out when the setting is
            // off.
            if (guiFaction.IsMajor && !faction.IsHidden)
            {
                //don't display custom faction if it's not valid
                if (!guiFaction.IsCustom || isValidFaction)
                {
                    this.guiFactions.Add(guiFaction);
                }
            }
        }

        this.guiFactions.Sort(new GuiFaction.Comparer());
        // ReserveChildren makes sure there is one card per faction, and RefreshChildrenIList calls
        // SetupGuiFaction with each faction and its index.
        this.FactionsTable.ReserveChildren(this.guiFactions.Count, FactionCardPrefab, "Item");
        this.FactionsTable.RefreshChildrenIList(this.guiFactions, this.SetupGuiFaction);
        this.FactionsTable.ArrangeChildren(false);

        // Passes the current selection to OnToggleGuiFaction, which always takes its same-faction
        // branch here. The only effect is to resync card toggles against the rebuilt table.
        this.OnToggleGuiFaction(this.SelectedGuiFaction);

    }

    /// <summary>
    /// Only called by Refresh when a selection exists. It fills the mood image and portrait,
    /// affinity and population labels, trait list, starting situation, description and the validate
    /// button's state.
    /// </summary>
    private void RefreshFactionInfo()
    {
        this.FactionMoodImage.Image = this.SelectedGuiFaction.GetImage(Gui.ImageSize.Mood);

        //Refresh
        this.BindFactionMood();
        GuiFactionTrait guiFactionTrait = this.SelectedGuiFaction.AffinityGameplayTrait;
        this.AffinityLabel.Text = guiFactionTrait.Title;
        AgeTooltip ageToolTip = this.AffinityLabel.AgeTransform.AgeTooltip;
        ageToolTip.Class = guiFactionTrait.TooltipClass;
        ageToolTip.Content = string.Empty;
        ageToolTip.Target = guiFactionTrait;

        GuiPopulationDefinition guiMajorPopulationDefinition = this.SelectedGuiFaction.MajorGuiPopulation;
        this.MajorPopulationLabel.Text = guiMajorPopulationDefinition.Title;
        ageToolTip = this.MajorPopulationLabel.AgeTransform.AgeTooltip;
        ageToolTip.Class = guiMajorPopulationDefinition.TooltipClass;
        ageToolTip.Content = string.Empty;
        ageToolTip.Target = guiMajorPopulationDefinition;
        // Replaces the empty content just assigned with the description of the faction's major
        // population affinity.
        this.MajorPopulationLabel.AgeTransform.AgeTooltip.Content = Gui.GetDescription(this.SelectedGuiFaction.Faction.MajorPopulationAffinity.Affinity);

        // The trait rows are rebuilt into FactionTraitsTable, and the scroll view then returns to
        // the top for the new faction.
        this.SelectedGuiFaction.EnumerateTraits(this.FactionTraitsTable, this.FactionTraitPrefab, this.FactionTraitsGroup);
        this.FactionTraitsScrollView.ResetUp();

        this.RefreshStartingSituationInfo();

        this.FactionTitle.Text = this.SelectedGuiFaction.Title;
        this.FactionDescription.Text = this.SelectedGuiFaction.Description;
        // Restarts the typewriter effect on the new description text, and the modifiers started
        // next play it.
        this.FactionDescription.GetComponent<AgeModifierTypewriter>().SetupModifier(this.FactionDescription.Text, 0, 50);
        this.FactionDescription.AgeTransform.StartAllModifiers(true, false);

        // Non-custom factions can always be validated. Custom ones need IsFullyValidCustomFaction,
        // which is stricter than the card filter in BindCards.
        this.ValidateButton.Enable = !this.SelectedGuiFaction.IsCustom || this.SelectedGuiFaction.Faction.IsFullyValidCustomFaction(true);

        string validateDescription = Gui.Localize("%FactionChoiceValidateButtonDescription");
        if (!this.ValidateButton.Enable)
        {
            validateDescription = Gui.ColorizeText(Gui.Localize("%FactionChoiceValidateButtonDescriptionPartialInvalidity"), "#E73C3C#");
        }

        this.ValidateButton.AgeTransform.AgeTooltip.Content = validateDescription;
    }

    /// <summary>
    /// Finds the faction's starting planet, government and strongest politics and fills the three
    /// rows, hiding each row whose data is missing.
    /// </summary>
    private void RefreshStartingSituationInfo()
    {
        //first find homesystem type trait and record value
        string uniqueStarFileName = string.Empty;
        for (int i = 0; i < this.SelectedGuiFaction.Faction.Traits.Length; i++)
        {
            if (this.SelectedGuiFaction.Faction.Traits[i].SubCategory == FactionTrait.SubCategoryHomeSystemType)
            {
                // Strips the prefix from the trait name. A trait named HomeSystemTypePrefix
                // followed by "X" yields "X".
                uniqueStarFileName = this.SelectedGuiFaction.Faction.Traits[i].Name.ConvertToString().Substring(FactionTrait.HomeSystemTypePrefix.Length);
                break;
            }
        }

        //if not found, use the unique planet named after the faction
        if (string.IsNullOrEmpty(uniqueStarFileName))
        {
            // Every "Faction" in the name is removed. For example, "FactionFoo" gives
            // "UniquePlanetFoo".
            uniqueStarFileName = "UniquePlanet" + this.SelectedGuiFaction.Faction.Name.ConvertToString().Replace("Faction", string.Empty);
        }

        GuiPlanetDefinition guiPlanetDefinition = new GuiPlanetDefinition(uniqueStarFileName);
        // A definition built from an unknown name is expected to have an empty Title, which hides
        // the row.
        if (guiPlanetDefinition != null && !string.IsNullOrEmpty(guiPlanetDefinition.Title))
        {
            this.StartingPlanetItem.AgeTransform.Visible = true;
            this.StartingPlanetItem.Value.Text = guiPlanetDefinition.Title;
            this.StartingPlanetItem.AgeTransform.AgeTooltip.Content = string.Empty;
            this.StartingPlanetItem.AgeTransform.AgeTooltip.Class = guiPlanetDefinition.TooltipClass;
            this.StartingPlanetItem.AgeTransform.AgeTooltip.Target = guiPlanetDefinition;
        }
        else
        {
            this.StartingPlanetItem.AgeTransform.Visible = false;
        }

        // Without a starting senate, both the government and politics rows are hidden.
        if (this.SelectedGuiFaction.Faction.TraitStartingSenate != null)
        {
            GovernmentDefinition governmentDefinition = this.SelectedGuiFaction.Faction.TraitStartingSenate.Government;
            if (governmentDefinition != null)
            {
                GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(governmentDefinition.Name);
                this.StartingGovernmentItem.AgeTransform.Visible = true;
                this.StartingGovernmentItem.Value.Text = guiGovernment.Title;
                this.StartingGovernmentItem.AgeTransform.AgeTooltip.Content = string.Empty;
                this.StartingGovernmentItem.AgeTransform.AgeTooltip.Class = "GovernmentWithEffect";
                this.StartingGovernmentItem.AgeTransform.AgeTooltip.Target = guiGovernment;
            }
            else
            {
                this.StartingGovernmentItem.AgeTransform.Visible = false;
            }

            FactionTraitStartingSenate.PoliticsWeight strongestPolitics = null;
            for (int i = 0; i < this.SelectedGuiFaction.Faction.TraitStartingSenate.PoliticsWeights.Length; i++)
            {
                FactionTraitStartingSenate.PoliticsWeight politicsWeight = this.SelectedGuiFaction.Faction.TraitStartingSenate.PoliticsWeights[i];
                // The strict less-than keeps the first of equal weights. Weights 3, 5, 5 select
                // the first 5. An empty array leaves strongestPolitics null and hides the row.
                if (strongestPolitics == null || strongestPolitics.Weight < politicsWeight.Weight)
                {
                    strongestPolitics = politicsWeight;
                }
            }

            if (strongestPolitics != null && strongestPolitics.Politics != null)
            {
                GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(strongestPolitics.Politics.Name);
                this.StartingPoliticsItem.AgeTransform.Visible = true;
                this.StartingPoliticsItem.Symbol.Image = guiPolitics.GetImage(Gui.ImageSize.Small);
                this.StartingPoliticsItem.Symbol.TintColor = guiPolitics.Color;
                this.StartingPoliticsItem.Value.Text = guiPolitics.BaseTitle;
                this.StartingPoliticsItem.AgeTransform.AgeTooltip.Content = string.Empty;
                this.StartingPoliticsItem.AgeTransform.AgeTooltip.Class = guiPolitics.TooltipClass;
                this.StartingPoliticsItem.AgeTransform.AgeTooltip.Target = guiPolitics;
            }
            else
            {
                this.StartingPoliticsItem.AgeTransform.Visible = false;
            }
        }
        else
        {
            this.StartingGovernmentItem.AgeTransform.Visible = false;
            this.StartingPoliticsItem.AgeTransform.Visible = false;
        }

        // Re-lays out the rows after their visibility has changed.
        this.StartingSituationTable.ArrangeChildren(false);
    }

    /// <summary>
    /// Refills filteredShipHulls for the selected faction, rebuilds and centres the hull bars, and
    /// shows the first hull. An empty list only logs a warning, and Refresh then hides the hull
    /// group.
    /// </summary>
    private void RefreshShipHulls()
    {
        this.filteredShipHulls.Clear();

        this.SelectedGuiFaction.FindDisplayedHull(this.filteredShipHulls);

        this.HullBarsTable.ReserveChildren(this.filteredShipHulls.Count, HullBarPrefab, "Item");
        this.HullBarsTable.RefreshChildrenIList(this.filteredShipHulls, this.SetupHullBar);
        this.HullBarsTable.ArrangeChildren(false);
        // Shifts the table left by half its width to centre it. For example, a width of 120 gives
        // an offset of -60.
        this.HullBarsTable.PixelOffsetLeft = -0.5f * this.HullBarsTable.Width;

        // Reset before the bars are tinted again in SelectHull, so the first bar is highlighted.
        this.currentHull = 0;
        if (this.filteredShipHulls.Count > 0)
        {
            this.SelectHull();
        }
        else
        {
            Gui.LogWarning("No ship design for affinity {0}", this.SelectedGuiFaction.Name);
        }
    }

    /// <summary>
    /// The mood model goes to the portrait renderer. A null model hides the portrait display
    /// instead.
    /// </summary>
    private void BindFactionMood()
    {
        GameObject mood = SelectedGuiFaction.LoadModel(false);
        if (mood != null)
        {
            this.MoodPortraitRenderer.SetMainPortrait(mood, true);
            this.FactionPortraitDisplay.Visible = true;
        }
        else
        {
            this.FactionPortraitDisplay.Visible = false;
        }
    }

    /// <summary>
    /// Shows the hull at currentHull, which must be a valid index: RefreshShipHulls only calls it
    /// with a non-empty list, and the arrow callbacks wrap the index. When the DLC service reports
    /// a valid custom skin for the faction's visual affinity, a prefix read from the registry
    /// changes which GUI element is looked up.
    /// </summary>
    private void SelectHull()
    {
        HullDefinition hullDefinition = this.filteredShipHulls[this.currentHull];

        IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
        StaticString faction = selectedGuiFaction.AffinityVisualGuiElement.Name;
        StaticString colorVariation = downloadableContentService.GetValidShipCustomSkin(faction);
        string prefix = string.Empty;
        if (colorVariation != null)
        {
            Cyrotor.Unity.Framework.Application.Registry.TryGetValue("UserOptions/FactionShipsCustomSkins/" + faction.ToString(), out prefix);
        }
        
        GuiElement hullGuiElement = Gui.GetGuiElement(hullDefinition.GetGuiElementName(prefix));

        if (hullGuiElement != null)
        {
            this.HullTitle.Text = hullGuiElement.Title;
            AgeTooltip forwardTooltip = this.HullTitle.AgeTransform.AgeTooltip;
            forwardTooltip.Content = hullGuiElement.Description;

            this.HullImage.Image = Gui.GetTexture(hullGuiElement, Gui.ImageSize.Large, null);
            // The image gets the same tooltip as the title, so hovering either shows the hull
            // description.
            this.HullImage.AgeTransform.AgeTooltip.Copy(forwardTooltip);
        }
        else
        {
            // Without a GUI element, the raw hull name is shown with no image or tooltip, and an
            // error is logged.
            this.HullTitle.Text = (string)hullDefinition.Name;
            this.HullTitle.AgeTransform.AgeTooltip.Content = string.Empty;
            this.HullImage.Image = null;
            this.HullImage.AgeTransform.AgeTooltip.ReleaseData();

            Gui.LogError("Missing GuiElement for HullDefinition '{0}'", hullDefinition.Name);
        }

        // Runs SetupHullBar again so that only the bar at currentHull takes the selected tint.
        this.HullBarsTable.RefreshChildrenIList(this.filteredShipHulls, this.SetupHullBar);
    }

    /// <summary>
    /// The checks for the add button run in order and only the first failure is reported. No
    /// selection gives CannotEditFaction, a disabled setting gives CustomFactionsNotAllowed, and
    /// the random faction gives CannotCustomizeRandomFaction. Edit and delete only require an
    /// editable selected faction.
    /// </summary>
    private void RefreshCustomButtons()
    {
        // Handle add faction button.
        StaticString failureTag = null;
        if (this.SelectedGuiFaction == null)
        {
            failureTag = FailureFlags.CannotEditFaction;
        }
        else if (!this.customFactionsAllowed) // Check 'Allow custom faction' lobby setting is on.
        {
            failureTag = FailureFlags.CustomFactionsNotAllowed;
        }
        else if (this.SelectedGuiFaction.Faction.Name == Faction.RandomFaction)
        {
            failureTag = FailureFlags.CannotCustomizeRandomFaction;
        }

        // A null tag keeps the plain description. Otherwise the failure tag is formatted into it
        // and the button is disabled.
        this.AddFactionButton.AgeTransform.AgeTooltip.Content = failureTag == null ? Gui.Localize("%FactionChoiceAddFactionButtonDescription") : Gui.FormatFailure(Gui.Localize("%FactionChoiceAddFactionButtonDescription"), (string)failureTag);
        this.AddFactionButton.Enable = failureTag == null;

        // Handle edit and delete faction buttons.
        this.EditFactionButton.AgeTransform.AgeTooltip.Content = this.SelectedGuiFaction != null && this.SelectedGuiFaction.Faction.IsEditable ? Gui.Localize("%FactionChoiceEditFactionButtonDescription") : Gui.FormatFailure(Gui.Localize("%FactionChoiceEditFactionButtonDescription"), (string)FailureFlags.CannotEditFaction);
        this.EditFactionButton.Enable = this.SelectedGuiFaction != null && this.SelectedGuiFaction.Faction.IsEditable;

        this.DeleteFactionButton.AgeTransform.AgeTooltip.Content = this.SelectedGuiFaction != null && this.SelectedGuiFaction.Faction.IsEditable ? Gui.Localize("%FactionChoiceDeleteFactionButtonDescription") : Gui.FormatFailure(Gui.Localize("%FactionChoiceDeleteFactionButtonDescription"), (string)FailureFlags.CannotEditFaction);
        this.DeleteFactionButton.Enable = this.SelectedGuiFaction != null && this.SelectedGuiFaction.Faction.IsEditable;
    }

    // Set up each faction card
    private void SetupGuiFaction(AgeTransform tableItem, GuiFaction guiFaction, int index)
    {
        FactionCard factionCard = tableItem.GetComponent<FactionCard>();
        factionCard.Bind(guiFaction, this.gameObject);

        ISessionService sessionService = Services.GetService<ISessionService>();
        FailureInfo failureInfo = null;
        // Reads the lobby value stored under the key "CustomFactions" with a default of true,
        // separately from the setting cached in OnBeginShow.
        bool customFactionsAllowed = sessionService.Session.GetLobbyData<bool>("CustomFactions", true);
        // Short-circuit: with the setting off, the DLC check is skipped and failureInfo stays
        // null. The tooltip then falls back to the fixed localization key. Failed DLC constraints
        // supply failureInfo instead.
        if (guiFaction.IsCustom && (!customFactionsAllowed || !guiFaction.Faction.CheckCustomFactionDlcConstraints(out failureInfo)))
        {
            factionCard.AgeTransform.Enable = false;
            factionCard.AgeTransform.AgeTooltip.Content = (failureInfo != null ? Gui.FormatFailureInfo(string.Empty, failureInfo) : "%FactionChoiceCustomFactionsNotAllowed");
        }
        else if (!guiFaction.Faction.IsIncludedInDownloadableContent(out failureInfo))
        {
            factionCard.AgeTransform.Enable = false;
            factionCard.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(string.Empty, failureInfo);
        }
        else
        {
            factionCard.AgeTransform.Enable = true;
            factionCard.AgeTransform.AgeTooltip.Content = string.Empty;
        }

        // Force the card's toggle to reset its interaction state
        factionCard.SelectionToggle.OnResetInteraction();
    }

    private void SetupHullBar(AgeTransform tableItem, HullDefinition definition, int index)
    {
        AgePrimitiveImage hullBar = tableItem.GetComponent<AgePrimitiveImage>();
        // For example, with currentHull 2 the bar at index 2 gets the selected tint and all other
        // bars the base one.
        hullBar.TintColor = index == this.currentHull ? this.CurrentHullColorSelected : this.CurrentHullColorBase;
    }

    /// <summary>
    /// Exactly one of the two panels is shown at a time: the editor replaces the faction list.
    /// </summary>
    private void SetCustomFactionPanelVisible(bool visible)
    {
        this.customFactionPanel.ShowOrHide(visible);
        this.FactionChoicePanel.ShowOrHide(!visible);
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Reselecting the current faction only resyncs the toggles, so clicking the selected card
    /// again leaves it checked. A new faction resets the hull index, refreshes at once and plays
    /// its greeting.
    /// </summary>
    private void OnToggleGuiFaction(GuiFaction guiFaction)
    {
        if (this.SelectedGuiFaction == guiFaction)
        {
            for (int i = 0; i < this.FactionsTable.Children.Count; i++)
            {
                FactionCard factionCardComponent = this.FactionsTable.Children[i].GetComponent<FactionCard>();
                factionCardComponent.SelectionToggle.State = factionCardComponent.GuiFaction == guiFaction;
            }
            return;
        }

        //Update the selected gui faction
        this.SelectedGuiFaction = guiFaction;
        this.currentHull = 0;
        // The immediate refresh binds the new mood portrait through BindFactionMood before
        // PlayFactionDialogue reads MainPortrait.
        this.RefreshNow();

        PlayFactionDialogue();
    }

    private void PlayFactionDialogue()
    {
        // Does nothing unless a portrait with a lip sync component is bound. That component is
        // asserted to be a DiplomaticPortraitLipSync.
        if (MoodPortraitRenderer.MainPortrait != null && MoodPortraitRenderer.MainPortrait.LipSync != null)
        {
            DiplomaticPortraitLipSync lipSync = MoodPortraitRenderer.MainPortrait.LipSync as DiplomaticPortraitLipSync;
            Gui.AssertNotNull(lipSync);
            lipSync.Bind(null, null);
            lipSync.SetFaction(selectedGuiFaction.Faction);
            lipSync.PlayDialogue(DiplomaticDialogueType.FactionHello, true, false, DiplomaticLipSyncAttitudeType.Warm);
        }
    }

    /// <summary>
    /// Selects the faction and validates straight away. Validation reads SelectedGuiFaction
    /// directly, so the deferred refresh is not needed first.
    /// </summary>
    private void OnDoubleClickGuiFaction(GuiFaction guiFaction)
    {
        if (this.SelectedGuiFaction != guiFaction)
        {
            this.SelectedGuiFaction = guiFaction;
        }
        else
        {
            for (int i = 0; i < this.FactionsTable.Children.Count; i++)
            {
                FactionCard factionCardComponent = this.FactionsTable.Children[i].GetComponent<FactionCard>();
                factionCardComponent.SelectionToggle.State = factionCardComponent.GuiFaction == guiFaction;
            }
        }

        this.OnValidateCb();
    }

    /// <summary>
    /// Add and edit differ only in the boolean passed to the panel's Bind. Both open the editor on
    /// the selected faction.
    /// </summary>
    private void OnAddFactionCb()
    {
        this.customFactionPanel.Bind(this.SelectedGuiFaction, true);
        this.SetCustomFactionPanelVisible(true);
    }

    private void OnEditFactionCb()
    {
        this.customFactionPanel.Bind(this.SelectedGuiFaction, false);
        this.SetCustomFactionPanelVisible(true);
    }

    private void OnCustomFactionCloseRequested()
    {
        this.SetCustomFactionPanelVisible(false);
    }

    /// <summary>
    /// While the editor is open, selects the first listed faction that is neither the balancing nor
    /// the random faction and shares the new affinity mapping. This lets the portrait and greeting
    /// follow the editor's choice. Nothing changes when no listed faction matches.
    /// </summary>
    private void OnCustomFactionVisualAffinityChanged(PopulationDefinition pop, FactionAffinityMapping affinityMapping)
    {
        if (customFactionPanel.Shown)
        {
            GuiFaction newGuiFaction = this.guiFactions.Find((GuiFaction obj) => obj.Faction.Name != Faction.BalancingFaction && obj.Faction.Name != Faction.RandomFaction && obj.Faction.AffinityMapping == affinityMapping.Name);
            if (newGuiFaction != null)
            {
                this.OnToggleGuiFaction(newGuiFaction);
            }
        }
    }

    /// <summary>
    /// The new faction is selected by name before the cards are rebuilt, so the toggle resync in
    /// BindCards checks its card.
    /// </summary>
    private void OnCustomFactionCreated(Faction newFaction)
    {
        if (customFactionPanel.Shown)
        {
            this.SelectedGuiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(newFaction.Name);
            this.BindCards();
        }
    }

    private void OnDeleteFactionCb()
    {
        Gui.GuiService.ShowMessage(Gui.Localize("%FactionChoiceDeleteFactionConfirmation"), MessageBoxType.IMPORTANT, this.OnDeleteFactionConfirmationCb, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
    }

    /// <summary>
    /// Removes the selected faction and its major population from every database revision, deletes
    /// their files, refreshes the provider and reselects near the old position. Cancelling, or
    /// having no selection, does nothing.
    /// </summary>
    private void OnDeleteFactionConfirmationCb(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok && this.SelectedGuiFaction != null)
        {
            // IndexOf returns -1 for a faction not in the list, and Max turns that into 0.
            int selectedIndex = Mathf.Max(0, this.guiFactions.IndexOf(this.SelectedGuiFaction));

            IDatabase<MajorFaction> majorFactionDatabase = Databases.GetDatabase<MajorFaction>(false);
            IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
            IDatabase<PopulationDefinition> populationDefinitionDatabase = Databases.GetDatabase<PopulationDefinition>(false);

            Faction faction = this.SelectedGuiFaction.Faction;
            // The major population is looked up before the faction is removed from the databases.
            PopulationDefinition majorPopulationDefinition = faction.FindMajorPopulation();
            majorFactionDatabase.RemoveFromAllRevisions(faction as MajorFaction);
            factionDatabase.RemoveFromAllRevisions(faction);
            populationDefinitionDatabase.RemoveFromAllRevisions(majorPopulationDefinition);

            if (!string.IsNullOrEmpty(faction.FileName))
            {
                File.Delete(faction.FileName);
            }

            if (!string.IsNullOrEmpty(majorPopulationDefinition.FileName))
            {
                File.Delete(majorPopulationDefinition.FileName);
            }

            Gui.GuiWrapperProviderService.RefreshGuiFactions();

            // Relies on guiFactions having been rebuilt by BindCards through the provider refresh
            // event. For example, deleting index 4 of 5 leaves 4 entries, and Min(4, 3) selects
            // the new last entry.
            this.SelectedGuiFaction = this.guiFactions[Mathf.Min(selectedIndex, this.guiFactions.Count - 1)];
        }
    }

    private void OnPreviousHullCb()
    {
        // Adding count - 1 and then taking the modulo steps back without going negative. With 3
        // hulls, 0 becomes 2. The arrows are hidden unless there are at least two hulls.
        this.currentHull += this.filteredShipHulls.Count - 1;
        this.currentHull %= this.filteredShipHulls.Count;

        this.SelectHull();
    }

    private void OnNextHullCb()
    {
        // With 3 hulls, index 2 wraps to 0.
        this.currentHull++;
        this.currentHull %= this.filteredShipHulls.Count;

        this.SelectHull();
    }

    /// <summary>
    /// Finishes the typewriter effect at once and recomputes the label, so the full description
    /// shows without waiting.
    /// </summary>
    private void OnQuickShowFactionDescription()
    {
        AgeModifierTypewriter typewriter = this.FactionDescription.GetComponent<AgeModifierTypewriter>();
        typewriter.ResetToEnd();

        this.FactionDescription.CurrentLine = -1;
        this.FactionDescription.CurrentCharInLine = -1;
        this.FactionDescription.ComputeText();
    }

    /// <summary>
    /// Needs SelectedGuiFaction and PlayerLobbySlot to be set. The faction name is stored under the
    /// slot's registry key, for example the prefix followed by "2/Faction" for slot 2. The faction
    /// change is then requested for the session and the window is hidden.
    /// </summary>
    private void OnValidateCb()
    {
        NewGameScreen newGameScreen = Gui.GuiService.GetWindow<NewGameScreen>(true);
        Gui.AssertNotNull(newGameScreen);

        Cyrotor.Unity.Framework.Application.Registry.SetValue(string.Format(GameSettingManager.CompetitorSlotRegistryPathPrefix + "{0}/Faction", this.PlayerLobbySlot.Index), this.SelectedGuiFaction.Name);
        // The cast yields null for a faction that is not a MajorFaction. BindCards only lists
        // major factions.
        SessionHelper.RequestChangeFaction(this.Session, this.PlayerLobbySlot.Index, this.SelectedGuiFaction.Faction as MajorFaction);

        Gui.GuiService.HideWindow(this, false);
    }
    #endregion

}
