/*
 * Shows the inspected empire's laws in a modal window and lets the player vote a new law or
 * abrogate an active one. OnPlayerEmpireChanged binds the empire, its senate and a law comparer.
 * OnBeginShow resets the filter and selection, then refreshes. Refresh rebuilds the filter list,
 * then the filtered and sorted law cards, then the selected law's details and buttons. Senate and
 * end-turn events only set Dirty, so redrawing waits for the next Refresh. Voting or abrogating
 * posts an order, disables the window until the order completes, and then hides it.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class LawsManagementModalWindow : GuiModalWindow {
    /// <summary>
    /// Filter key that RefreshLawFilters always puts first. It is the default filter on show and
    /// the fallback when the remembered filter disappears.
    /// </summary>
    public static StaticString LawFilterAvailable = new StaticString("LawFilterAvailable");

    public static StaticString LawFilterAll = new StaticString("LawFilterAll");

    /// <summary>
    /// Static list shared by every instance and passed by ref to the Senate checks. Each caller
    /// clears it first so it only holds flags from the current check.
    /// </summary>
    private static List<StaticString> failureFlags = new List<StaticString>();

    public Transform LawFilterPrefab;
    public Transform LawCardPrefab;
    public GuiRadioGroup LawFiltersRadioGroup;
    public AgeTransform LawFiltersTable;
    public AgeTransform LawCardsTable;
    public AgePrimitiveLabel VotedLawSlotsLabel;
    public AgePrimitiveLabel CurrentPrestigeLabel;
    public AgePrimitiveLabel LawTitle;
    public AgePrimitiveLabel LawShortTitle;
    public AgePrimitiveImage LawIcon;
    public AgePrimitiveImage PoliticsIcon;
    public AgePrimitiveLabel LawDescription;
    public AgeTransform LawDetails;
    public AgeControlButton VoteButton;
    public AgeControlButton AbrogateButton;
    public AgeTooltip VoteButtonTooltip;
    public PanelFeatureEffects PanelFeatureEffects;
    public PanelFeatureLawUpkeep PanelFeatureLawUpkeep;
    public AgePrimitiveLabel TotalUpkeepLabel;
    public PanelFeaturePoliticsExperiencePrerequisite PanelFeatureExperience;

    /// <summary>
    /// Created per empire in OnPlayerEmpireChanged and used to sort the cards in
    /// RefreshFilteredLaws. It is null until an empire is set.
    /// </summary>
    private LawComparer lawComparer;

    private Senate privateSenate;

    private GuiSimulationProperty empirePointSimProperty;

    private IEndTurnService privateEndTurnService;

    private List<GuiPolitics> filteredGuiPolitics = new List<GuiPolitics>();

    private List<GuiLaw> filteredGuiLaws = new List<GuiLaw>();

    /// <summary>
    /// Rebuilt on every refresh in this order: Available, neutral politics, one entry per senator's
    /// politics, then All. A filter's index in this list is its radio-group index and its child
    /// position in LawFiltersTable.
    /// </summary>
    private List<StaticString> lawFilterNames = new List<StaticString>();


    public Empire InspectedEmpire {         get;         private set;    }


    /// <summary>
    /// The setter moves all five event subscriptions from the old senate to the new one, so only
    /// the current senate can mark the window dirty. Assigning null just detaches.
    /// </summary>
    private Senate Senate {
        get { return this.privateSenate; }
        set {
            if (this.privateSenate != null) {
                this.privateSenate.OnActiveLawCollectionChanged -= this.Senate_OnActiveLawCollectionChanged;
                this.privateSenate.OnGovernmentChanged -= this.Senate_OnGovernmentChanged;
                this.privateSenate.OnElectionResultApplied -= this.Senate_OnElectionResultApplied;
                this.privateSenate.DescriptorCollectionChanged -= this.Senate_DescriptorCollectionChanged;
                this.privateSenate.Refreshed -= this.Senate_Refreshed;
            }

            this.privateSenate = value;

            if (this.privateSenate != null) {
                this.privateSenate.OnActiveLawCollectionChanged += this.Senate_OnActiveLawCollectionChanged;
                this.privateSenate.OnGovernmentChanged += this.Senate_OnGovernmentChanged;
                this.privateSenate.OnElectionResultApplied += this.Senate_OnElectionResultApplied;
                this.privateSenate.DescriptorCollectionChanged += this.Senate_DescriptorCollectionChanged;
                this.privateSenate.Refreshed += this.Senate_Refreshed;
            }
        }
    }

    private GuiLaw SelectedGuiLaw {         get;         set;    }

    private StaticString SelectedLawFilterName {         get;         set;    }

    /// <summary>
    /// Set when the window is shown and cleared when it is hidden. Client state changes therefore
    /// only mark the window dirty while it is visible.
    /// </summary>
    private IEndTurnService EndTurnService {
        get { return this.privateEndTurnService; }
        set {
            if (this.privateEndTurnService != null) {
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null) {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    /// <summary>
    /// Created after the base load finishes. EmpireBanner reads it to fill CurrentPrestigeLabel
    /// both on show and on each refresh.
    /// </summary>
    protected override IEnumerator Load() {
        yield return base.Load();
        this.empirePointSimProperty = new GuiSimulationProperty((string)SimulationProperties.Empire.NetEmpireEmpirePoint);
    }

    /// <summary>
    /// Filter and selection are reset before RefreshNow so that RefreshFilteredLaws picks the first
    /// votable law as the default selection.
    /// </summary>
    protected override void OnBeginShow(bool instant) {
        base.OnBeginShow(instant);
        this.LawDetails.Visible = false;
        this.SelectedLawFilterName = LawsManagementModalWindow.LawFilterAvailable;
        this.SelectedGuiLaw = null;
        this.RefreshNow();

        IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
        if (prismGameService != null) {
            prismGameService.Notify(PrismDataType.ScreenOpened, name, null);
        }

        this.EndTurnService = Services.GetService<IEndTurnService>();
        EmpireBanner.RefreshEmpirePointLabel(this.empirePointSimProperty, this.CurrentPrestigeLabel, this.InspectedEmpire, true);
        // Opening this window resets the senate's count of newly active law slots to zero.
        this.Senate.NumberOfNewlyActiveLawSlots = 0;
    }

    /// <summary>
    /// Order matters here. The law wrappers are updated first, so filters and cards see current
    /// senate data. Filters come before laws because RefreshLawFilters can change
    /// SelectedLawFilterName. Laws come before details because RefreshFilteredLaws can change or
    /// clear the selection.
    /// </summary>
    protected override void Refresh() {
        base.Refresh();

        Gui.GuiWrapperProviderService.UpdateGuiLaws(this.Senate);

        this.RefreshLawFilters();
        this.RefreshFilteredLaws();

        this.RefreshSelectedLawDetails();

        // Slots left is clamped at zero. For example, a slot property of 3.4 rounds to 3; with 1
        // active law, 2 slots are left, and with 5 active laws it is 0, not -2.
        int numberOfActiveLawSlots = Mathf.RoundToInt(this.Senate.GetPropertyValue(SimulationProperties.Senate.NumberOfActiveLawSlots));
        int votedLawSlotsLeft = Mathf.Max(numberOfActiveLawSlots - this.Senate.ActiveLaws.Count, 0);
        this.VotedLawSlotsLabel.Text = Gui.Localize("%VotedLawSlotsLeftTitle", votedLawSlotsLeft.ToString());
        this.VotedLawSlotsLabel.GetComponent<AgeTooltip>().Content = Gui.Localize("%VotedLawSlotsLeftDescription", numberOfActiveLawSlots, this.Senate.ActiveLaws.Count);

        EmpireBanner.RefreshEmpirePointLabel(this.empirePointSimProperty, this.CurrentPrestigeLabel, this.InspectedEmpire, false);
    }

    /// <summary>
    /// Unsubscribing first stops client state events from dirtying the window while its cards are
    /// being unbound.
    /// </summary>
    protected override void OnEndHide() {
        this.EndTurnService = null;
        this.UnbindLawCards();
        base.OnEndHide();
    }

    /// <summary>
    /// Clearing the senate first removes the old senate's event handlers before the new empire's
    /// senate is attached.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire playerEmpire) {
        Gui.GuiWrapperProviderService.UpdateGuiLaws(null);
        this.Senate = null;
        this.lawComparer = null;
        this.InspectedEmpire = playerEmpire;

        if (this.InspectedEmpire != null) {
            DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
            Gui.AssertNotNull(departmentOfDomesticAffairs);
            this.Senate = departmentOfDomesticAffairs.Senate;
            this.lawComparer = new LawComparer(this.Senate);
            Gui.GuiWrapperProviderService.UpdateGuiLaws(null);
            // Marks the window dirty rather than refreshing, so the rebuild happens on the next
            // Refresh.
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Unbinds the old filter items, rebuilds lawFilterNames, resizes and binds the table, then
    /// restores the selected filter by index.
    /// </summary>
    private void RefreshLawFilters() {
        foreach (LawFilter filter in this.LawFiltersTable.GetChildren<LawFilter>(true))
            filter.Unbind();

        this.lawFilterNames.Clear();
        this.lawFilterNames.Add(LawFilterAvailable);

        filteredGuiPolitics.Clear();
        for (int i = 0; i < this.Senate.AvailablePolitics.Count; i++) {
            GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(this.Senate.AvailablePolitics[i].Name);

            filteredGuiPolitics.Add(guiPolitics);
        }

        filteredGuiPolitics.Sort();

        this.lawFilterNames.Add(PoliticsDefinition.NeutralPolitics);
        for (int i = 0; i < Gui.GuiWrapperProviderService.GuiPolitics.Count; i++)
        {
            var guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(Gui.GuiWrapperProviderService.GuiPolitics[i].Name);

            if (guiPolitics.PoliticsDefinition.IsNeutral)
                filteredGuiPolitics.Add(guiPolitics);
        }               

        // Adds one filter per senator in senator order, using the senator's politics name as the
        // filter key.
        for (int i = 0; i < this.Senate.Senators.Count; i++) {
            this.lawFilterNames.Add(this.Senate.Senators[i].Politics.Name);
        }

        this.lawFilterNames.Add(LawFilterAll);

        this.LawFiltersTable.ReserveChildren(this.lawFilterNames.Count, this.LawFilterPrefab, "LawFilter");
        this.LawFiltersTable.RefreshChildrenIList(this.lawFilterNames, this.BindLawFilter);
        this.LawFiltersTable.ArrangeChildren(false);
        int filterIndex = 0;
        // If the remembered filter is no longer in the list, for example after the senators'
        // politics change, selection falls back to index 0, which is Available.
        if (string.IsNullOrEmpty(this.SelectedLawFilterName) == false && this.lawFilterNames.Contains(this.SelectedLawFilterName)) {
            filterIndex = this.lawFilterNames.IndexOf(this.SelectedLawFilterName);
        }
        this.LawFiltersRadioGroup.Load();
        this.LawFiltersRadioGroup.CurrentSelection = filterIndex;
        // Reads the name back from the bound child at that index, so SelectedLawFilterName always
        // matches a filter that is shown.
        this.SelectedLawFilterName = this.LawFiltersTable.GetChildren<LawFilter>(true).ToList<LawFilter>()[filterIndex].LawFilterName;
    }

    /// <summary>
    /// Unbinds the old cards, keeps only the wrapper laws that pass the current filter, sorts them
    /// with lawComparer and binds one card per law.
    /// </summary>
    private void RefreshFilteredLaws() {
        this.UnbindLawCards();

        this.filteredGuiLaws.Clear();
        for (int i = 0; i < Gui.GuiWrapperProviderService.GuiLaws.Count; i++) {
            if (this.IsLawMatchingCurrentFilter(Gui.GuiWrapperProviderService.GuiLaws[i]))
                this.filteredGuiLaws.Add(Gui.GuiWrapperProviderService.GuiLaws[i]);
        }
        this.filteredGuiLaws.Sort(this.lawComparer);

        this.LawCardsTable.ReserveChildren(this.filteredGuiLaws.Count, this.LawCardPrefab, "LawCard");
        this.LawCardsTable.RefreshChildrenIList(this.filteredGuiLaws, this.BindLawCard);

        // Keeps the current selection only if it is still in the filtered list. Otherwise it
        // selects the first card in table order that is neither active nor forced. If there is no
        // such card, the selection stays null and the details panel is hidden.
        if (this.SelectedGuiLaw == null || this.SelectedGuiLaw != null && this.filteredGuiLaws.Contains(this.SelectedGuiLaw) == false) {
            this.SelectedGuiLaw = null;

            var lawCard = this.LawCardsTable.GetChildren<LawCard>(true).FirstOrDefault(card => { return !card.GuiLaw.IsActive && !card.GuiLaw.LawDefinition.IsForced; });
            if (lawCard != null) {
                this.SelectedGuiLaw = lawCard.GuiLaw;
                lawCard.Toggle.State = true;
            }
        }
    }

    /// <summary>
    /// Fills the details panel for the selected law, or hides it when nothing is selected.
    /// </summary>
    private void RefreshSelectedLawDetails() {
        if (this.SelectedGuiLaw == null) {
            this.LawDetails.Visible = false;
            return;
        }

        this.LawDetails.Visible = true;
        this.PoliticsIcon.Image = this.SelectedGuiLaw.GuiPolitics.GetImage("Small");
        this.PoliticsIcon.TintColor = this.SelectedGuiLaw.GuiPolitics.Color;

        this.LawTitle.Text = this.SelectedGuiLaw.LongTitle;
        this.LawShortTitle.Text = this.SelectedGuiLaw.Title;
        this.LawDescription.Text = this.SelectedGuiLaw.Description;
        this.LawIcon.Image = this.SelectedGuiLaw.GetImage("Small");
        Gui.ForceRealTextureSize(this.LawIcon, true);

        this.PanelFeatureEffects.Bind(this.SelectedGuiLaw.Title, this.SelectedGuiLaw, this.Senate);
        this.PanelFeatureEffects.AgeTransform.Visible = true;

        this.PanelFeatureLawUpkeep.Bind(this.SelectedGuiLaw.Title, this.SelectedGuiLaw, this.Senate);

        // Per-person upkeep is the sum of the law's single modifier values that parse as floats.
        // Null descriptors and non-numeric values are skipped.
        int population = this.InspectedEmpire.GetAgency<DepartmentOfTheInterior>().PopulationCount;
        float upkeepValue = 0f;
        foreach (SimulationDescriptor descriptor in this.SelectedGuiLaw.GetUpkeepDescriptors()) {
            if (descriptor != null && descriptor.SimulationModifierDescriptors != null) {
                for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++) {
                    var modifier = descriptor.SimulationModifierDescriptors[i] as Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
                    float value;
                    if (modifier != null && float.TryParse(modifier.Value, out value)) {
                        upkeepValue += value;
                    }
                }
            }
        }

        // Total is population × per-person upkeep × multiplier. For example, 10 people × 0.5 × 1.2
        // gives 6, with a suffix of 0.2 in the negative colour; a multiplier of 0.8 gives a suffix
        // of -0.2 in the positive colour. A sum of zero or less hides the label.
        if (upkeepValue > 0f) {
            float upkeepMultiplier = this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.LawUpkeepMultiplier);
            float totalUpkeeps = population * upkeepValue * upkeepMultiplier;
            this.TotalUpkeepLabel.Visible = true;
            this.TotalUpkeepLabel.Text = Gui.Localize("%LawTotalUpkeepTitle", Gui.HighlightText(Gui.FormatAmount(totalUpkeeps, true, false, false)));

            if (upkeepMultiplier != 1f) {
                upkeepMultiplier--;
                Color modifierColor = upkeepMultiplier < 0f ? Gui.GetColor("ColorGrowthPositive", false) : Gui.GetColor("ColorGrowthNegative", false);
                this.TotalUpkeepLabel.Text += Gui.ColorizeText(string.Format(" ({0})", upkeepMultiplier.ToString(0, true, true)), modifierColor);
            }
        } else {
            this.TotalUpkeepLabel.Visible = false;
        }

        this.PanelFeatureExperience.Bind(this.SelectedGuiLaw.Title, this.SelectedGuiLaw, this.Senate);

        // RefreshButtons dereferences SelectedGuiLaw, so it relies on the null check at the top of
        // this method.
        this.RefreshButtons();
    }

    /// <summary>
    /// Active laws show only Abrogate and inactive laws show only Vote. Both buttons also require
    /// the client state to be ready.
    /// </summary>
    private void RefreshButtons() {
        if (this.SelectedGuiLaw.IsActive) {
            this.AbrogateButton.Visible = true;
            LawsManagementModalWindow.failureFlags.Clear();
            this.AbrogateButton.Enable = global::Senate.CanCancelLaw(this.Senate, this.SelectedGuiLaw.ActiveLaw, false, ref LawsManagementModalWindow.failureFlags) && Gui.GuiGameWindowService.IsCurrentClientStateReady();
            this.AbrogateButton.AgeTransform.AgeTooltip.Content = Gui.Localize(ActiveLawsPanel.AbrograteLawDesc);
            // Only the first cancel failure flag is shown in the abrogate tooltip.
            if (LawsManagementModalWindow.failureFlags.Count > 0) {
                this.AbrogateButton.AgeTransform.AgeTooltip.Content += "\n#E73C3C#" + Gui.Localize(string.Format("%FailureLawAbolish{0}Description", LawsManagementModalWindow.failureFlags[0])) + Gui.RevertString;
            }
            this.VoteButton.Visible = false;
        } else {
            this.AbrogateButton.Visible = false;
            this.VoteButton.Visible = true;
            // Any activation failure flag disables voting. The tooltip lists only slot, support,
            // cost and experience failures, one per line, so other flags leave it empty.
            if (this.SelectedGuiLaw.ActivationFailureFlags.Count == 0) {
                this.VoteButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
                this.VoteButtonTooltip.Content = "%VoteButtonDescription";
            } else {
                this.VoteButton.Enable = false;
                this.VoteButtonTooltip.Content = string.Empty;
                for (int index = 0; index < this.SelectedGuiLaw.ActivationFailureFlags.Count; ++index) {
                    if (this.SelectedGuiLaw.ActivationFailureFlags[index] == LawDefinition.Tags.FailureNoAvailableSlot ||
                        this.SelectedGuiLaw.ActivationFailureFlags[index] == LawDefinition.Tags.FailureSupport ||
                        this.SelectedGuiLaw.ActivationFailureFlags[index] == LawDefinition.Tags.FailureCost ||
                        this.SelectedGuiLaw.ActivationFailureFlags[index] == LawDefinition.Tags.FailureExperience) {

                        if (!string.IsNullOrEmpty(this.VoteButtonTooltip.Content)) {
                            this.VoteButtonTooltip.Content += "\r\n";
                        }
                        this.VoteButtonTooltip.Content += Gui.ColorizeText(Gui.Localize("%VoteButton_" + this.SelectedGuiLaw.ActivationFailureFlags[index]), Gui.GetColor("FailedPrerequisite", false));
                    }
                }
            }
        }
    }

    private bool IsLawMatchingCurrentFilter(GuiLaw guiLaw) {
        return this.IsLawMatchingFilter(guiLaw, SelectedLawFilterName);
    }

    /// <summary>
    /// Checks run in a fixed order. A law whose politics is neither available nor neutral is
    /// excluded, and so is a Discard-tagged law, even under All. All accepts everything that
    /// remains.
    /// </summary>
    private bool IsLawMatchingFilter(GuiLaw guiLaw, StaticString filter) {
        if (!this.Senate.AvailablePolitics.Contains(guiLaw.GuiPolitics.PoliticsDefinition) && !guiLaw.GuiPolitics.PoliticsDefinition.IsNeutral) {
            return false;
        }

        if (guiLaw.ActivationFailureFlags.Contains(LawDefinition.Tags.Discard)) {
            return false;
        }

        if (filter == LawFilterAll) {
            return true;
        }

        // Available rejects laws that are already active or fail on support, government or
        // experience. Laws failing only on slot or cost still pass and appear as disabled cards.
        if (filter == LawFilterAvailable) {
            for (int index = 0; index < guiLaw.ActivationFailureFlags.Count; ++index) {
                if (guiLaw.ActivationFailureFlags[index] == LawDefinition.Tags.FailureAlreadyActive ||
                    guiLaw.ActivationFailureFlags[index] == LawDefinition.Tags.FailureSupport ||
                    guiLaw.ActivationFailureFlags[index] == LawDefinition.Tags.FailureGovernment ||
                    guiLaw.ActivationFailureFlags[index] == LawDefinition.Tags.FailureExperience)
                    return false;
            }
            return true;
        }

        // Any other filter key is a politics name, matched against the law's politics.
        return guiLaw.GuiPolitics.Name == filter;
    }

    /// <summary>
    /// Checks the toggle of the filter whose key equals the current selection.
    /// </summary>
    private void BindLawFilter(AgeTransform tableItem, StaticString lawFilterName, int index) {
        LawFilter lawFilter = tableItem.GetComponent<LawFilter>();
        if (lawFilter != null) {
            lawFilter.Bind(lawFilterName, this.gameObject);
            lawFilter.Toggle.State = lawFilterName == this.SelectedLawFilterName;
        }
    }

    /// <summary>
    /// Cards with failure flags are disabled unless the law is already active, so active laws
    /// remain selectable for abrogation. Selection is matched by law name, not by wrapper
    /// reference.
    /// </summary>
    private void BindLawCard(AgeTransform tableItem, GuiLaw guiLaw, int index) {
        LawCard lawCard = tableItem.GetComponent<LawCard>();
        if (lawCard != null) {
            bool isDisabled = guiLaw.ActivationFailureFlags.Count > 0 && !guiLaw.IsActive;
            lawCard.Bind(guiLaw, this.Senate, false, this.gameObject, "LawsManagementModalWindow", isDisabled);
            lawCard.AgeTransform.Visible = true;
            lawCard.Toggle.State = this.SelectedGuiLaw != null && guiLaw.Name == this.SelectedGuiLaw.LawDefinition.Name;
            lawCard.Toggle.OnResetInteraction();
        }
    }

    private void UnbindLawCards() {
        foreach (LawCard lawCard in this.LawCardsTable.GetChildren<LawCard>(true)) {
            lawCard.Unbind();
        }
    }

    /// <summary>
    /// Closes the window once the posted vote or cancel order raises its ticket. The event
    /// arguments are not inspected.
    /// </summary>
    private void OnOrderComplete(object sender, TicketRaisedEventArgs e) {
        Gui.GuiService.HideWindow(this, false);
    }

    /// <summary>
    /// Maps the radio index to the child at that position, the same order used by lawFilterNames.
    /// The actual rebuild waits for Dirty.
    /// </summary>
    private void OnToggleLawFilter(int lawFilterIndex) {
        this.SelectedLawFilterName = this.LawFiltersTable.GetChildren<LawFilter>(true).ToList<LawFilter>()[lawFilterIndex].LawFilterName;
        this.Dirty = true;
    }

    /// <summary>
    /// Makes the clicked card the only checked one, then lets the next refresh redraw details and
    /// buttons.
    /// </summary>
    private void OnToggleLawCard(LawCard lawCard) {
        this.SelectedGuiLaw = lawCard.GuiLaw;
        foreach (LawCard card in this.LawCardsTable.GetChildren<LawCard>(true)) {
            card.Toggle.State = (card.GuiLaw == this.SelectedGuiLaw);
        }
        this.Dirty = true;
    }

    /// <summary>
    /// Uses the Vote button's enabled state as the gate, so a double-click votes only when the
    /// button itself could.
    /// </summary>
    private void OnDoubleClickLawCard(LawCard lawCard) {
        if (VoteButton.Enable) {
            this.OnVoteCb(VoteButton.gameObject);
        }
    }

    /// <summary>
    /// Posts an activation order for the selected law and disables the whole window until
    /// OnOrderComplete hides it. Clearing the selection means the next show starts fresh.
    /// </summary>
    private void OnVoteCb(GameObject obj = null) {
        Gui.AssertNotNull(this.SelectedGuiLaw);
        Gui.Assert(this.SelectedGuiLaw.IsActive == false);

        LawsManagementModalWindow.failureFlags.Clear();
        Gui.Assert(global::Senate.CanActivateLaw(this.Senate, this.SelectedGuiLaw.LawDefinition, ref LawsManagementModalWindow.failureFlags));

        PlayerController playerController = Gui.GetActivePlayerController();
        Order order = new OrderActivateLaw(this.Senate.Empire.Index, this.SelectedGuiLaw.LawDefinition.Name);
        Ticket ticket;
        playerController.PostOrder(order, out ticket, this.OnOrderComplete);

        this.AgeTransform.Enable = false;
        this.SelectedGuiLaw = null;
    }

    /// <summary>
    /// Re-runs the cancel check before posting. If the law can no longer be cancelled, nothing
    /// happens and the window stays enabled.
    /// </summary>
    private void OnAbrogateCb(GameObject obj = null) {
        Gui.AssertNotNull(this.SelectedGuiLaw);
        Gui.Assert(this.SelectedGuiLaw.IsActive == true);

        LawsManagementModalWindow.failureFlags.Clear();
        if (global::Senate.CanCancelLaw(this.Senate, this.SelectedGuiLaw.ActiveLaw, false, ref LawsManagementModalWindow.failureFlags)) {
            PlayerController playerController = Gui.GetActivePlayerController();
            Order order = new OrderCancelLaw(this.Senate.Empire.Index, this.SelectedGuiLaw.ActiveLaw.GUID, true, false, false, false);
            Ticket ticket;
            playerController.PostOrder(order, out ticket, this.OnOrderComplete);

            this.AgeTransform.Enable = false;
            this.SelectedGuiLaw = null;
        }
    }

    /// <summary>
    /// Each senate change only marks the window dirty, so several events in one frame cause a
    /// single rebuild.
    /// </summary>
    private void Senate_Refreshed(object sender) {
        this.Dirty = true;
    }

    private void Senate_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs collectionChangeEventArgs) {
        this.Dirty = true;
    }

    private void Senate_OnElectionResultApplied(object sender, ElectionResultEventArgs electionResultEventArgs) {
        this.Dirty = true;
    }

    private void Senate_OnGovernmentChanged(object sender, GovernmentChangeEventArgs governmentChangeEventArgs) {
        this.Dirty = true;
    }

    private void Senate_OnActiveLawCollectionChanged(object sender, CollectionChangeEventArgs collectionChangeEventArgs) {
        this.Dirty = true;
    }

    /// <summary>
    /// Only these two client states trigger a refresh. Button enablement depends on
    /// IsCurrentClientStateReady, so it needs re-evaluating when they occur.
    /// </summary>
    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e) {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) ||
            e.GameClientStateType == typeof(GameClientState_Turn_Main)) {
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Sorts laws by politics, then required politics experience, then prestige cost, then name.
    /// For example, two laws of the same politics and experience costing 20 and 35 sort 20 first.
    /// </summary>
    public class LawComparer : IComparer<GuiLaw> {
        private InterpreterContext interpreterContext = new InterpreterContext();

        public LawComparer(Senate senate) {
            // Registers the senate's simulation object under the key "Senate", and GetPrestigeCost
            // is evaluated in this context.
            this.interpreterContext.Register("Senate", senate.SimulationObject);
        }

        public int Compare(GuiLaw x, GuiLaw y) {
            int comparison = x.GuiPolitics.CompareTo(y.GuiPolitics);
            if (comparison != 0) {
                return comparison;
            }

            comparison = x.LawDefinition.FindPoliticsExperienceScoreRequired().CompareTo(y.LawDefinition.FindPoliticsExperienceScoreRequired());
            if (comparison != 0) {
                return comparison;
            }

            float prestigeCost_x = x.GetPrestigeCost(this.interpreterContext);
            float prestigeCost_y = y.GetPrestigeCost(this.interpreterContext);
            comparison = prestigeCost_x.CompareTo(prestigeCost_y);
            if (comparison != 0) {
                return comparison;
            }

            return x.Name.CompareTo(y.Name);
        }
    }
}
