/*
 * Lets the player rebuild an empire's battle play deck by dragging cards between a table of
 * available plays and a row of deck slots, then posting an order that applies the change.
 * OnBeginShow copies the empire's real deck into a local working list, drops in OnDeckChanged edit
 * only that list, and Refresh redraws both tables and the validate button from it together with
 * the empire's data. Event handlers on the defense and treasury agencies, the encounter repository
 * and the end-turn service only set Dirty, so every redraw goes through Refresh. The empire must
 * be bound through OnPlayerEmpireChanged before the window is shown, because OnBeginShow and
 * Refresh read DepartmentOfDefense without a null check. Validating posts an OrderUpdatePlayDeck
 * and then exits through HandleInput.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Prism;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class PlayCardDeckModalWindow : GuiModalWindow
{
    #region Designer variables

    public Transform BattlePlayCardPrefab;
    public AgePrimitiveLabel AvailablePlayCardsCountLabel;
    public AgeControlScrollView AvailablePlayCardsScrollView;
    public AgeTransform AvailablePlayCardsTable;
    public AgeTransform MyDeckGroup;
    public AgeTransform MyDeckPlayCardsTable;
    public AgeTransform ValidateButton;
    public AgeTransform ValidateButtonLabel;
    public AgePrimitiveLabel ValidateCostLabel;
    public AgeTransform EmpireResourcesGroup;
    public AgePrimitiveLabel EmpireInfluenceLabel;

    #endregion

    #region Private fields

    /// <summary>
    /// Rebuilt from the defense agency's AvailablePlays on every RefreshAvailablePlayCards, so it
    /// holds no state between refreshes.
    /// </summary>
    private readonly List<GuiBattlePlaySlot> availableGuiBattlePlaySlots = new List<GuiBattlePlaySlot>();

    /// <summary>
    /// Working copy of the deck, where each list index is the deck slot index; OnDeckChanged edits
    /// it and OnValidateDeck sends it, and the empire's deck is untouched until then.
    /// </summary>
    private readonly List<GuiBattlePlaySlot> deckGuiBattlePlaySlots = new List<GuiBattlePlaySlot>();

    private DepartmentOfDefense departmentOfDefense;

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    private Cyrotor.WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;

    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// Running id for highlights on enabled available cards; RefreshAvailablePlayCards resets it to
    /// zero and BindAvailableBattlePlayCard increments it once per enabled card.
    /// </summary>
    private int availableCardCount;

    private GuiSimulationProperty guiSimPropertyNetEmpirePoint;

    #endregion

    #region Properties

    public Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService
    {
        get { return this.privateEncounterRepositoryService; }
        // The handler is detached from the old target before the new one is stored, so reassigning
        // or setting null (as Unload does) leaves no stale subscription; if the old weak target is
        // already gone, nothing is detached.
        set
        {
            if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
            {
                this.privateEncounterRepositoryService.Target.EncounterRepositoryChange -= this.EncounterRepository_EncounterRepositoryChange;
            }

            this.privateEncounterRepositoryService = value;

            if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
            {
                this.privateEncounterRepositoryService.Target.EncounterRepositoryChange += this.EncounterRepository_EncounterRepositoryChange;
            }
        }
    }

    private Empire InspectedEmpire { get; set; }

    private DepartmentOfDefense DepartmentOfDefense
    {
        get
        {
            return this.departmentOfDefense;
        }
        // Same swap pattern for the three deck events, so binding another empire or null moves or
        // drops every subscription at once.
        set
        {
            if (this.departmentOfDefense != null)
            {
                this.departmentOfDefense.PlayDeck.UnlockedSlotsCountChanged -= this.PlayDeck_UnlockedSlotsCountChanged;
                this.departmentOfDefense.PlayDeckController.PlayDeckChanged -= this.PlayDeckController_PlayDeckChanged;
                this.departmentOfDefense.PlayDeckController.AvailablePlaysChanged -= this.PlayDeck_AvailablePlaysChanged;
            }

            this.departmentOfDefense = value;

            if (this.departmentOfDefense != null)
            {
                this.departmentOfDefense.PlayDeck.UnlockedSlotsCountChanged += this.PlayDeck_UnlockedSlotsCountChanged;
                this.departmentOfDefense.PlayDeckController.PlayDeckChanged += this.PlayDeckController_PlayDeckChanged;
                this.departmentOfDefense.PlayDeckController.AvailablePlaysChanged += this.PlayDeck_AvailablePlaysChanged;
            }
        }
    }

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        // Resource changes and the end of a collection pass both mark the window dirty, because
        // the cost label and the affordability check depend on the treasury.
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }

            this.departmentOfTheTreasury = value;

            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.departmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        // Set only while the window is shown (OnBeginShow to OnEndHide), so turn-state changes
        // mark it dirty only while it is visible.
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
            }
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// While a card is being dragged, Esc cancels the drag and consumes the input, so the window
    /// stays open; this also applies to the Exit sent by OnValidateDeck.
    /// </summary>
    public override bool HandleInput(StaticString inputAction)
    {
        // If the user is dragging an element while pressing esc
        if (Gui.GuiService.ActiveDraggableItem != null)
        {
            Gui.GuiService.ActiveDraggableItem.OnCancelDrag();
            return true;
        }

        return base.HandleInput(inputAction);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The net empire point property is created once here and reused by every RefreshButtons call
    /// that shows the influence label.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        this.EncounterRepositoryService = Services.GetServiceWeakRef<IEncounterRepositoryService>();
        this.guiSimPropertyNetEmpirePoint = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireEmpirePoint);
    }

    /// <summary>
    /// Setting the service to null goes through the property setter, which detaches the repository
    /// handler.
    /// </summary>
    protected override void Unload()
    {
        this.EncounterRepositoryService = null;
        base.Unload();
    }

    /// <summary>
    /// Drops the empire and, through the property setters, every agency subscription when the game
    /// is released.
    /// </summary>
    protected override void OnGameReleasing()
    {
        this.UnbindInspectedEmpire();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.EndTurnService = Services.GetService<IEndTurnService>();

        // Rebuilt from the empire's actual deck on every show, so edits left unvalidated at the
        // previous hide are discarded.
        this.deckGuiBattlePlaySlots.Clear();
        for (int slotIndex = 0; slotIndex < this.DepartmentOfDefense.PlayDeck.Slots.Length; slotIndex++)
        {
            EncounterPlayDeckSlot encounterPlayDeckSlot = this.DepartmentOfDefense.PlayDeck.Slots[slotIndex];
            // Filled slots wrap their play card, while any other slot keeps only its state and has
            // no card.
            if (encounterPlayDeckSlot.State == EncounterPlayDeckSlot.SlotState.Filled)
            {
                this.deckGuiBattlePlaySlots.Add(new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(encounterPlayDeckSlot.Play)));
            }
            else
            {
                this.deckGuiBattlePlaySlots.Add(new GuiBattlePlaySlot(encounterPlayDeckSlot.State));
            }
        }
        // Drawing is deferred to Refresh instead of being done here.
        this.Dirty = true;

        IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
        if (prismGameService != null)
        {
            prismGameService.Notify(PrismDataType.ScreenOpened, name, null);
        }
    }

    protected override void OnEndHide()
    {
        // Cleared before hiding so that turn-state events stop dirtying a hidden window.
        this.EndTurnService = null;

        base.OnEndHide();

        // Cancels any drag still active so that no dragged card outlives the window.
        if (Gui.GuiService.ActiveDraggableItem != null)
        {
            Gui.GuiService.ActiveDraggableItem.OnCancelDrag();
        }
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.RefreshAvailablePlayCards();
        this.RefreshMyDeck();
        this.RefreshButtons();
    }

    private void RefreshAvailablePlayCards()
    {
        this.availableGuiBattlePlaySlots.Clear();
        for (int playIndex = 0; playIndex < this.DepartmentOfDefense.PlayDeckController.AvailablePlays.Count; playIndex++)
        {
            this.availableGuiBattlePlaySlots.Add(new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.DepartmentOfDefense.PlayDeckController.AvailablePlays[playIndex])));
        }

        // Reset before the table is rebound so that highlight ids start at 0 on every refresh.
        this.availableCardCount = 0;

        // Existing card children are unregistered from highlights and unbound before rebinding, so
        // ids and bindings from the previous refresh don't linger.
        for (int childIndex = 0; childIndex < this.AvailablePlayCardsTable.Children.Count; ++childIndex)
        {
            var playCard = this.AvailablePlayCardsTable.Children[childIndex].GetComponent<BattlePlayCard>();
            if (playCard != null)
            {
                if (playCard.Highlight != null)
                {
                    playCard.Highlight.Unregister();
                }

                playCard.Unbind();
            }
        }

        this.AvailablePlayCardsCountLabel.Text = Gui.Localize("%PlayCardDeckModalWindowAvailablePlayCardsCountTitle", this.availableGuiBattlePlaySlots.Count.ToString());
        // Children are reserved from the card prefab for each available slot, then
        // RefreshChildrenIList passes each item with its index to BindAvailableBattlePlayCard.
        this.AvailablePlayCardsTable.ReserveChildren(this.availableGuiBattlePlaySlots.Count, this.BattlePlayCardPrefab, "BattlePlayCard");

        this.AvailablePlayCardsTable.RefreshChildrenIList(this.availableGuiBattlePlaySlots, this.BindAvailableBattlePlayCard);
        this.AvailablePlayCardsTable.ArrangeChildren(false);
    }

    private void RefreshButtons()
    {
        bool hasCardCostCompliance = this.DepartmentOfDefense.CanAffordPlayDeckChangeCost();
        bool inCombat = GuiBattleHelpers.IsEmpireInBattle(Gui.PlayerEmpire);
        bool validDeck = this.CheckIfDeckIsDifferentOfCurrent();
        // Validate is enabled only when the deck differs from the current one, the change cost is
        // affordable, the player empire is not in battle and the client state is ready.
        this.ValidateButton.Enable = validDeck && hasCardCostCompliance && !inCombat && Gui.GuiGameWindowService.IsCurrentClientStateReady();

        int remainingTurns = (int)this.InspectedEmpire.GetPropertyValue(SimulationProperties.Empire.PlayDeckChangeCostRemainingTurns);
        string deckCost = Gui.FormatCosts(this.DepartmentOfDefense.PlayDeck.Costs, this.InspectedEmpire);
        // The change counts as free when no turns remain on the cost or the formatted cost is
        // empty; the influence group is then hidden.
        if (remainingTurns == 0 || string.IsNullOrEmpty(deckCost))
        {
            deckCost = Gui.Localize("%PlayCardDeckModalWindowValidateCostFreeTitle");
            this.EmpireResourcesGroup.Visible = false;
        }
        else
        {
            this.EmpireResourcesGroup.Visible = true;
            EmpireBanner.RefreshEmpirePointLabel(this.guiSimPropertyNetEmpirePoint, this.EmpireInfluenceLabel, Gui.PlayerEmpire, true);
            // Appended after RefreshEmpirePointLabel writes the label, so the marker follows the
            // number.
            this.EmpireInfluenceLabel.Text += " [prestigeColored]";
            this.EmpireResourcesGroup.ArrangeChildren(false);
        }

        this.ValidateCostLabel.Text = Gui.Localize("%PlayCardDeckModalWindowValidateCostTitle", deckCost);
        // The button grows to fit a wider cost label; a 180-wide label with 10-pixel left and
        // right margins makes the button 200 wide. It is never shrunk back here.
        if (this.ValidateCostLabel.AgeTransform.Width > this.ValidateButtonLabel.Width)
        {
            this.ValidateButton.Width = this.ValidateCostLabel.AgeTransform.Width + this.ValidateCostLabel.AgeTransform.PixelMarginLeft + this.ValidateCostLabel.AgeTransform.PixelMarginRight;
        }

        // The tooltip shows the first failing reason in the order battle, unchanged deck,
        // unaffordable cost; a client state that isn't ready has no reason of its own and falls
        // through to the plain description.
        if (inCombat)
        {
            this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure("%PlayCardDeckModalWindowValidateButtonDescription", FailureFlags.EncounterInProgressOnEmpire);
        }
        else if (!validDeck)
        {
            this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure("%PlayCardDeckModalWindowValidateButtonDescription", FailureFlags.NoChangesDeck);
        }
        else if (!hasCardCostCompliance)
        {
            this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%PlayCardDeckModalWindowValidateButtonWithTurnsDescription", remainingTurns.ToString()), FailureFlags.CannotAfford, deckCost);
        }
        else
        {
            if (remainingTurns > 0)
            {
                this.ValidateButton.AgeTooltip.Content = Gui.Localize("%PlayCardDeckModalWindowValidateButtonWithTurnsDescription", remainingTurns.ToString());
            }
            else
            {
                this.ValidateButton.AgeTooltip.Content = Gui.Localize("%PlayCardDeckModalWindowValidateButtonDescription");
            }
        }
    }

    private void RefreshMyDeck()
    {
        this.MyDeckPlayCardsTable.ReserveChildren(this.deckGuiBattlePlaySlots.Count, this.BattlePlayCardPrefab, "BattlePlayCard");
        this.MyDeckPlayCardsTable.RefreshChildrenIList(this.deckGuiBattlePlaySlots, this.BindDeckBattlePlayCard);
        this.MyDeckPlayCardsTable.ArrangeChildren(false);

        // Group width is the table's X plus its width plus its right margin, for example 20 + 400
        // + 20 = 440, then the group is recentred so the deck row stays centred as it resizes.
        this.MyDeckGroup.Width = this.MyDeckPlayCardsTable.X + this.MyDeckPlayCardsTable.Width + this.MyDeckPlayCardsTable.PixelMarginRight;
        this.MyDeckGroup.CenterOnParentHorizontally();
    }

    /// <summary>
    /// Cards already in the working deck, matched with == on GuiCard, are shown disabled with the
    /// already-in-deck reason.
    /// </summary>
    private void BindAvailableBattlePlayCard(AgeTransform tableItem, GuiBattlePlaySlot guiBattlePlaySlot, int index)
    {
        var playCard = tableItem.GetComponent<BattlePlayCard>();
        if (playCard != null)
        {
            StaticString inactiveReason = null;
            // A Card in the play deck is not available
            if (this.deckGuiBattlePlaySlots.Find(card => card.GuiCard == guiBattlePlaySlot.GuiCard) != null)
            {
                inactiveReason = FailureFlags.BattlePlayCardAlreadyInDeck;
            }

            playCard.Bind(this, guiBattlePlaySlot, Gui.PlayerEmpire, true, false, index, inactiveReason);
            playCard.AgeTransform.Enable = (inactiveReason == null);

            playCard.Toggle.Visible = false;

            // Only enabled cards get highlight ids, numbered in bind order; with three cards where
            // the second is in the deck, the first and third get ids 0 and 1.
            if (playCard.AgeTransform.Enable == true && playCard.Highlight != null)
            {
                playCard.Highlight.Specify(this.GetType().ToString(), (this.availableCardCount++).ToString());
            }
        }
    }

    /// <summary>
    /// Deck cards are never marked inactive and get no highlight id; they are bound with index as
    /// their deck slot index, which OnDeckChanged uses.
    /// </summary>
    private void BindDeckBattlePlayCard(AgeTransform tableItem, GuiBattlePlaySlot guiBattlePlaySlot, int index)
    {
        var playCard = tableItem.GetComponent<BattlePlayCard>();
        if (playCard != null)
        {
            playCard.Bind(this, guiBattlePlaySlot, Gui.PlayerEmpire, true, true, index);

            playCard.Toggle.Visible = false;
        }
    }

    /// <summary>
    /// Assigned through the properties, so binding an empire also subscribes to its defense and
    /// treasury events.
    /// </summary>
    private void BindInspectedEmpire(Empire empire)
    {
        Gui.AssertNotNull(empire);
        this.InspectedEmpire = empire;
        this.DepartmentOfDefense = this.InspectedEmpire.GetAgency<global::DepartmentOfDefense>();
        this.DepartmentOfTheTreasury = this.InspectedEmpire.GetAgency<global::DepartmentOfTheTreasury>();
    }

    private void UnbindInspectedEmpire()
    {
        this.InspectedEmpire = null;
        this.DepartmentOfDefense = null;
        this.DepartmentOfTheTreasury = null;
    }

    /// <summary>
    /// Updates only the working list and then marks it dirty; the empire's deck changes only when
    /// validated.
    /// </summary>
    private void OnDeckChanged(BattlePlayCard.PlayCardDropInfo dropInfo)
    {
        Gui.AssertNotNull(dropInfo);
        Gui.AssertNotNull(dropInfo.DraggedCard);

        // Counted before the drop is applied; it guards the background-drop case below.
        int deckCardCount = this.deckGuiBattlePlaySlots.Count( match => match.Status == EncounterPlayDeckSlot.SlotState.Filled );
        // We drop it on a card
        if (dropInfo.TargetCard != null)
        {
            // Two deck slots swap entries, so dragging slot 0 onto slot 2 exchanges them; a deck
            // card dropped on an available card is replaced by that card, and an available card
            // dropped on a deck slot fills it. Two available cards change nothing.
            if (dropInfo.DraggedCard.IsDeckSlot && dropInfo.TargetCard.IsDeckSlot)
            {
                var targetCard = this.deckGuiBattlePlaySlots[dropInfo.TargetCard.Index];
                this.deckGuiBattlePlaySlots[dropInfo.TargetCard.Index] = dropInfo.DraggedCard.GuiBattlePlaySlot;
                this.deckGuiBattlePlaySlots[dropInfo.DraggedCard.Index] = targetCard;
            }
            else if (dropInfo.DraggedCard.IsDeckSlot)
            {
                this.deckGuiBattlePlaySlots[dropInfo.DraggedCard.Index] = dropInfo.TargetCard.GuiBattlePlaySlot;
            }
            else if (dropInfo.TargetCard.IsDeckSlot)
            {
                this.deckGuiBattlePlaySlots[dropInfo.TargetCard.Index] = dropInfo.DraggedCard.GuiBattlePlaySlot;
            }
        }
        // we drop it on the background
        else if (deckCardCount > 1)
        {
            this.deckGuiBattlePlaySlots[dropInfo.DraggedCard.Index] = new GuiBattlePlaySlot(EncounterPlayDeckSlot.SlotState.Available);
        }

        this.Dirty = true;
    }

    /// <summary>
    /// Changing the deck during a battle first asks for confirmation; otherwise the change is
    /// applied at once.
    /// </summary>
    private void OnValidateCb()
    {
        if (GuiBattleHelpers.IsEmpireInBattle(this.InspectedEmpire))
        {
            Gui.GuiService.ShowMessage(Gui.Localize("%PlayCardDeckModalWindowValidateInBattleConfirmation"), MessageBoxType.IMPORTANT, this.OnConfirmValidateDeck, "%MessageBoxConfirmationTitle");
        }
        else
        {
            this.OnValidateDeck();
        }
    }

    /// <summary>
    /// Any result but Ok drops the change and leaves the window open.
    /// </summary>
    private void OnConfirmValidateDeck(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            this.OnValidateDeck();
        }
    }

    private void OnValidateDeck()
    {
        // When the cost can't be afforded no order is posted, but the window still exits below.
        if (this.DepartmentOfDefense.CanAffordPlayDeckChangeCost())
        {
            List<OrderUpdatePlayDeck.PlayDeckSlotBindings> deckBindings = new List<OrderUpdatePlayDeck.PlayDeckSlotBindings>();
            for (int slotIndex = 0; slotIndex < this.deckGuiBattlePlaySlots.Count; slotIndex++)
            {
                // Empty slots give a null definition and name, so whether they are sent depends
                // only on CanPlayBeRegisteredInDeck.
                EncounterPlayDefinition encounterPlayDefinition = this.deckGuiBattlePlaySlots[slotIndex].GuiCard != null ? this.deckGuiBattlePlaySlots[slotIndex].GuiCard.EncounterPlayDefinition : null;
                StaticString playName = encounterPlayDefinition != null ? encounterPlayDefinition.Name : null;
                if (this.DepartmentOfDefense.CanPlayBeRegisteredInDeck(encounterPlayDefinition))
                {
                    deckBindings.Add(new OrderUpdatePlayDeck.PlayDeckSlotBindings(slotIndex, playName));
                }
            }
            // The order carries the empire index and a binding of slot index to play name for each
            // accepted slot, and the client posts it.
            Cyrotor.Unity.Game.Orders.Order order = new OrderUpdatePlayDeck(this.InspectedEmpire.Index, deckBindings);
            this.InspectedEmpire.PlayerControllers.Client.PostOrder(order);
        }
        this.HandleInput(InputAction.Exit);
    }

    /// <summary>
    /// Scrolls the available list by one card width plus the table spacing, using the first card
    /// found as the size; with width 150, spacing 10 and VirtualArea.X at -320, a step right goes
    /// to 480, clamped to between 0 and the virtual area width.
    /// </summary>
    private void OnCardListManualScroll(int direction)
    {
        BattlePlayCard bpc = this.AvailablePlayCardsTable.GetComponentInChildren<BattlePlayCard>();
        if (bpc != null)
        {
            float nextOffsetVal = bpc.AgeTransform.Width + this.AvailablePlayCardsTable.HorizontalSpacing;
            float newPosition = -this.AvailablePlayCardsScrollView.VirtualArea.X;
            newPosition = Mathf.Clamp(newPosition + nextOffsetVal * direction, 0f, this.AvailablePlayCardsScrollView.VirtualArea.Width);
            AgeModifierSet ams = this.AvailablePlayCardsScrollView.VirtualArea.GetComponent<AgeModifierSet>();
            if (ams != null)
            {
                AgeModifierItem outAgeModifierItem;
                if (ams.TryGetModifierItem("AgeTransform", "X", out outAgeModifierItem))
                {
                    // The animation runs from the current X to the new negated position, both
                    // divided by the upscale factor; it is skipped while already running, so
                    // clicks during a scroll are ignored.
                    if (!outAgeModifierItem.IsRunning)
                    {
                        outAgeModifierItem.SetValue(0, this.AvailablePlayCardsScrollView.VirtualArea.X / AgeUtils.CurrentUpscaleFactor());
                        outAgeModifierItem.SetValue(1, -newPosition / AgeUtils.CurrentUpscaleFactor());
                        outAgeModifierItem.StartAnimation();
                    }
                }
                else
                {
                    Gui.LogWarning("[MilitaryPlayCardDeckSidePanel] Missing AgeModifierSet with interpolation modifier on age transform X for the PlayCard list button.");
                }
            }
            else
            {
                Gui.LogWarning("[MilitaryPlayCardDeckSidePanel] Missing AgeModifierSet with interpolation modifier on age transform X for the PlayCard list button.");
            }
        }
    }

    private void OnCardListLeftButtonCb(GameObject obj = null)
    {
        this.OnCardListManualScroll(-1);
    }

    private void OnCardListRightButtonCb(GameObject obj = null)
    {
        this.OnCardListManualScroll(1);
    }

    /// <summary>
    /// True when some filled working slot's card name is missing from the empire's filled slots, or
    /// when the filled counts differ; reordering alone returns false, so A,B,C against C,A,B leaves
    /// Validate disabled.
    /// </summary>
    private bool CheckIfDeckIsDifferentOfCurrent()
    {
        int deckCardCount = this.deckGuiBattlePlaySlots.Count( guiSlot => guiSlot.Status == EncounterPlayDeckSlot.SlotState.Filled );
        int playCount = this.DepartmentOfDefense.PlayDeck.Slots.Count(slot => slot.State == EncounterPlayDeckSlot.SlotState.Filled);
        bool differentCount = false;
        for (int slotIndex = 0; slotIndex < this.deckGuiBattlePlaySlots.Count; ++slotIndex)
        {
            var guiBattlePlaySlot = this.deckGuiBattlePlaySlots[slotIndex];
            if (guiBattlePlaySlot.Status == EncounterPlayDeckSlot.SlotState.Filled)
            {
                bool found = false;
                for (int playIndex = 0; playIndex < this.DepartmentOfDefense.PlayDeck.Slots.Length; ++playIndex)
                {
                    var boundGuiBattlePlaySlot = this.DepartmentOfDefense.PlayDeck.Slots[playIndex];
                    // Matches by play name against every empire slot and keeps scanning after a
                    // hit; only found changes.
                    if (boundGuiBattlePlaySlot.Play != null && guiBattlePlaySlot.GuiCard.EncounterPlayDefinition.Name == boundGuiBattlePlaySlot.Play.Name)
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    differentCount = true;
                    break;
                }
            }
        }

        return differentCount || (deckCardCount != playCount);
    }

    /// <summary>
    /// A null empire only unbinds and does not mark dirty, because Refresh would read the unbound
    /// agencies.
    /// </summary>
    private void OnPlayerEmpireChanged(global::Empire playerEmpire)
    {
        if (playerEmpire != null)
        {
            this.BindInspectedEmpire(playerEmpire);
            this.Dirty = true;
        }
        else
        {
            this.UnbindInspectedEmpire();
        }
    }

    /// <summary>
    /// Agency and repository handlers only set Dirty, so several events in one frame cause one
    /// Refresh.
    /// </summary>
    private void PlayDeck_UnlockedSlotsCountChanged(object sender, EncounterPlayDeckUnlockedSlotsCountChangedEventArgs e)
    {
        this.Dirty = true;
    }

    private void PlayDeckController_PlayDeckChanged(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void PlayDeck_AvailablePlaysChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only the finished-and-locked and main turn states trigger a refresh; both affect the
        // ready check behind Validate.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }

    #endregion
}
