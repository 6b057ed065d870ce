/*
 * Shows the senate's active laws as a fixed row of cards and lets the player select one and
 * abrogate it. Bind attaches a Senate whose law-collection and new-slot events mark the panel
 * dirty. While the panel is shown it also listens to the end-turn service, and Refresh rebuilds
 * every card from the Senate. By index, each card is filled with an active law, shown as a free
 * slot up to the senate's slot count, or shown as a locked slot beyond it. SelectedGuiLaw drives
 * the abrogate button's state and tooltip, and posting a cancel order disables the panel until the
 * order's ticket completes.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ActiveLawsPanel : GuiPanel
{
    /// <summary>
    /// Number of cards reserved in the table; slots past the senate's usable slot count are shown
    /// locked, up to this limit.
    /// </summary>
    public const int MaximumSlotsCount = 6;
    public static readonly StaticString AbrograteLawDesc = "%AbrogateLawButtonDescription";

    /// <summary>
    /// Shared by all instances and cleared before every CanCancelLaw call, which fills it with the
    /// reasons a law can't be cancelled.
    /// </summary>
    private static List<StaticString> failureFlags = new List<StaticString>();

    private Senate privateSenate;
    private Game game;
    private IEndTurnService privateEndTurnService;

    public Transform LawCardPrefab;
    public AgeTransform LawCardsTable;
    public AgeTransform HighlightContainer;
    public AgeControlButton AbrogateButton;
    public AgeControlButton VoteLawsButton;
    public AgePrimitiveLabel LawUpkeepLabel;

    /// <summary>
    /// The setter moves both event subscriptions from the old senate to the new one, so a rebound
    /// panel stops reacting to the previous senate; assigning null only detaches.
    /// </summary>
    private Senate Senate
    {
        get
        {
            return privateSenate;
        }
        set
        {
            if (privateSenate != null)
            {
                privateSenate.OnActiveLawCollectionChanged -= this.Senate_OnActiveLawCollectionChanged;
                privateSenate.OnNumberOfNewlyActiveLawSlotsChanged -= this.Senate_OnNewlyActiveLawSlotsChanged;
            }

            privateSenate = value;

            if (privateSenate != null)
            {
                privateSenate.OnActiveLawCollectionChanged += this.Senate_OnActiveLawCollectionChanged;
                privateSenate.OnNumberOfNewlyActiveLawSlotsChanged += this.Senate_OnNewlyActiveLawSlotsChanged;
            }
        }
    }
    private GuiLaw SelectedGuiLaw { get; set; }
    /// <summary>
    /// Same swap pattern as Senate: assigned in OnBeginShow and set to null in OnEndHide, so turn
    /// state changes only reach the panel while it is shown.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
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

    public void Bind(Senate senate)
    {
        this.Senate = senate;
    }

    public void Unbind()
    {
        // The selection is cleared before the senate is dropped so a law from the old senate does
        // not stay selected.
        this.SelectedGuiLaw = null;
        this.Senate = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        // Hiding acknowledges newly unlocked slots: with the count at zero, the next Refresh flags
        // no free slot as new.
        this.Senate.NumberOfNewlyActiveLawSlots = 0;
    }

    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.UnbindLawCards();

        // Wrappers are updated before the cards bind so GetGuiLaw below resolves the current laws.
        Gui.GuiWrapperProviderService.UpdateGuiLaws(Senate);

        // Reserves MaximumSlotsCount cards built from the prefab, so the loop below walks a fixed
        // set of cards.
        this.LawCardsTable.ReserveChildren(MaximumSlotsCount, this.LawCardPrefab, "ActiveLawCard");

        // The slot count is a float simulation property; rounding turns, for example, 3.0 into 3
        // usable slots.
        int numberOfActiveLawSlots = Mathf.RoundToInt(this.Senate.GetPropertyValue(SimulationProperties.Senate.NumberOfActiveLawSlots));

        int index = 0;
        // The card index decides its role: indices below ActiveLaws.Count hold laws, then free
        // slots up to numberOfActiveLawSlots, then locked slots.
        foreach (LawCard lawCard in this.LawCardsTable.GetChildren<LawCard>(true))
        {
            if (index < this.Senate.ActiveLaws.Count)
            {
                ActiveLaw activeLaw = this.Senate.ActiveLaws[index];
                lawCard.Bind(Gui.GuiWrapperProviderService.GetGuiLaw(activeLaw.LawDefinition.Name), this.Senate, false, base.gameObject, "SenateScreen", false);
                // Cards are rebound on every refresh, so the toggle of the selected law is
                // restored by matching names.
                lawCard.Toggle.State = this.SelectedGuiLaw != null && lawCard.GuiLaw.Name == this.SelectedGuiLaw.Name;
                if (game == null)
                {
                    game = Services.GetService<IGameService>().Game as Game;
                }
                // A law that began this very turn gets a disabled card; older laws stay enabled.
                // The game is fetched once and cached in the field.
                lawCard.AgeTransform.Enable = activeLaw == null || activeLaw.BeginTurn != game.Turn;
            }
            else 
            {
                if (index < numberOfActiveLawSlots)
                {
                    // The last NumberOfNewlyActiveLawSlots usable indices count as new: with 4
                    // slots and 1 new, only index 3 is new.
                    bool isNew = index >= numberOfActiveLawSlots - this.Senate.NumberOfNewlyActiveLawSlots;
                    // Free slots get a 1-based position among free slots: with 2 active laws,
                    // index 2 gets 1 and index 3 gets 2.
                    lawCard.BindAsAvailableSlot(base.gameObject, index + 1 - this.Senate.ActiveLaws.Count, isNew);
                    lawCard.Toggle.State = false;
                }
                else
                {
                    // Locked slots are numbered from 1 past the last usable slot: with 4 usable
                    // slots, index 4 gets 1 and index 5 gets 2.
                    lawCard.BindAsLockedSlot(index + 1 - numberOfActiveLawSlots);
                    lawCard.Toggle.State = false;
                }
            }

            index++;
        }

        // Upkeep is formatted with no decimals, followed by the empire-point symbol, and passed
        // into the localized title.
        string formattedFloat = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.EmpireLawsUpkeep).ToString(0, false, false) + " " + Gui.GetSymbolString(DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, true, false);

        this.LawUpkeepLabel.Text = Gui.Localize("%ActiveLawsUpkeepTitle", formattedFloat);

        this.RefreshButtons();
    }

    private void RefreshButtons()
    {
        // Button Actions
        failureFlags.Clear();

        // Abrogation needs a selected law, a passing CanCancelLaw check and a ready client state;
        // CanCancelLaw also fills failureFlags, which the tooltip uses below.
        this.AbrogateButton.Enable = this.SelectedGuiLaw != null &&
                                     global::Senate.CanCancelLaw(this.Senate, this.SelectedGuiLaw.ActiveLaw, false, ref failureFlags) &&
                                     Gui.GuiGameWindowService.IsCurrentClientStateReady();
        // The tooltip is reset to the base description each time; the cost and the first failure
        // reason are appended after it.
        this.AbrogateButton.AgeTransform.AgeTooltip.Content = Gui.Localize(AbrograteLawDesc);

        if (this.SelectedGuiLaw != null)
        {
            var cost = global::Senate.ComputeLawCancellationCost(this.Senate, this.SelectedGuiLaw.ActiveLaw);
            var resource = Gui.GuiWrapperProviderService.GetGuiResource(DepartmentOfTheTreasury.Resources.EmpireEmpirePoint);
            // The cost is appended only when positive, wrapped in the variable color, as in " (12
            // <symbol>)".
            if (cost > 0)
            {
                var empirepoint = Gui.VariableColorString + cost.ToString() + Gui.RevertString + " " + resource.SymbolString;
                this.AbrogateButton.AgeTransform.AgeTooltip.Content += string.Format(" ({0})", empirepoint);
            }
        }

        if (failureFlags.Count > 0)
        {
            // Only the first failure flag is shown. Its name is inserted into a localization key,
            // and the line is colored until RevertString.
            this.AbrogateButton.AgeTransform.AgeTooltip.Content += "\n#E73C3C#" + Gui.Localize(string.Format("%FailureLawAbolish{0}Description", failureFlags[0])) + Gui.RevertString;
        }
    }

    private void UnbindLawCards()
    {
        foreach (LawCard lawCard in this.LawCardsTable.GetChildren<LawCard>(true))
        {
            lawCard.Unbind();
        }
    }

    private void OnToggleLawCard(LawCard lawCard)
    {
        // A card without a law is a free or locked slot; clicking it resets its toggle and opens
        // the laws management window instead of selecting anything.
        if (lawCard.GuiLaw == null)
        {
            lawCard.Toggle.State = false;
            lawCard.Toggle.OnResetInteraction();
            Gui.GuiService.ShowWindow<LawsManagementModalWindow>(false);
        }
        else
        {
            // Toggling the selected card off clears the selection.
            this.SelectedGuiLaw = lawCard.Toggle.State ? lawCard.GuiLaw : null;
        }

        // Re-syncs every toggle so only cards whose law name matches the selection stay on.
        foreach (LawCard tableLawCard in this.LawCardsTable.GetChildren<LawCard>(true))
        {
            tableLawCard.Toggle.State = this.SelectedGuiLaw != null && tableLawCard.GuiLaw != null && tableLawCard.GuiLaw.Name == this.SelectedGuiLaw.Name;
        }

        this.RefreshButtons();
    }

    private void OnDoubleClickLawCard(LawCard lawCard)
    {
    }

    /// <summary>
    /// Ticket callback: re-enables the panel disabled in OnAbrogateCb and schedules a refresh.
    /// </summary>
    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        this.AgeTransform.Enable = true;
        this.Dirty = true;
    }

    private void OnManageLawsCb(GameObject obj = null)
    {
        Gui.GuiService.ShowWindow<LawsManagementModalWindow>(false);
    }

    private void OnAbrogateCb(GameObject obj = null)
    {
        failureFlags.Clear();
        // Checked again at click time, because state may have changed since the button was
        // enabled.
        if (global::Senate.CanCancelLaw(this.Senate, this.SelectedGuiLaw.ActiveLaw, false, ref failureFlags))
        {
            PlayerController playerController = Gui.GetActivePlayerController();
            // The order targets the active law by its GUID, on behalf of the senate's empire.
            Order order = new OrderCancelLaw(this.Senate.Empire.Index, this.SelectedGuiLaw.ActiveLaw.GUID, true, false, false, true);

            Ticket ticket;
            playerController.PostOrder(order, out ticket, this.OnOrderComplete);
            // The panel stays disabled until OnOrderComplete runs, which blocks more clicks while
            // the order is pending.
            this.AgeTransform.Enable = false;
            this.SelectedGuiLaw = null;
        }
    }

    private void Senate_OnActiveLawCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        // A collection change may remove the selected law, so the selection is dropped before the
        // rebuild.
        this.SelectedGuiLaw = null;
        this.Dirty = true;
    }

    private void Senate_OnNewlyActiveLawSlotsChanged(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only these two turn states trigger a refresh, which re-evaluates
        // IsCurrentClientStateReady for the abrogate button.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }
}
