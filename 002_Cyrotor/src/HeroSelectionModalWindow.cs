/*
 * Shows the active player's active heroes as selectable cards and passes the chosen hero to a
 * caller-supplied delegate. Refresh takes a fresh array of heroes from the empire's
 * DepartmentOfEducation, binds one card per hero, sizes the scroll view, then recomputes each
 * card's enabled state, the selection toggles and the buttons. While the window is shown it
 * listens to end-turn state changes, which mark it dirty so the ready-state checks are run again.
 * Hiding stops listening, unbinds the cards and clears the hero array, the delegate and the
 * selection, so a caller must set Delegate again for each showing.
 */
using System;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using System.Linq;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game.Orders;

public class HeroSelectionModalWindow : GuiModalWindow
{
    public delegate void SelectionDelegate(Hero hero);

    public AgeControlScrollView HeroesScrollview;
    public Transform HeroCardPrefab;
    public AgeTransform HeroCardsTable;
    public AnimatedPortraitPresetRef PresetRef;
    public AgeControlButton ValidateButton;
    public AgeControlButton InspectButton;

    /// <summary>
    /// Snapshot taken on each Refresh; card indices are checked against its length in the selection
    /// handlers.
    /// </summary>
    private Hero[] heroes;
    private IEndTurnService privateEndTurnService;

    /// <summary>
    /// Called with the chosen hero on validation or double-click, just before the window hides; the
    /// selection handlers assert that it is set.
    /// </summary>
    public SelectionDelegate Delegate
    {
        get;
        set;
    }

    public Hero SelectedHero
    {
        get;
        set;
    }

    /// <summary>
    /// Optional; when set, a hero that can be assigned in general must also pass this assignation's
    /// own check for its card to stay enabled.
    /// </summary>
    public IHeroAssignation Assignation
    { 
        get;
        set;
    }

    private IEndTurnService EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        // Moves the state-change subscription from the old service to the new one, so assigning
        // null on hide leaves no handler attached.
        set
        {
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
            }
            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
            {
                this.privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
            }
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.EndTurnService = Services.GetService<IEndTurnService>();
        this.Dirty = true;
    }

    protected override void OnEndHide()
    {
        this.EndTurnService = null;
        base.OnEndHide();
        UnbindHeroCards();
        this.heroes = null;
        this.Delegate = null;
        this.SelectedHero = null;
    }

    protected override void Refresh()
    {
        base.Refresh();

        var departmentOfEducation = Gui.GetActivePlayerController().Empire.GetAgency<DepartmentOfEducation>();

        this.heroes = departmentOfEducation.ActiveHeroes.ToArray();
        // Drops a selection whose hero is no longer active, so Inspect and Validate never act on a
        // hero without a card.
        if (!this.heroes.Contains(SelectedHero))
        {
            SelectedHero = null;
        }
        this.HeroCardsTable.ReserveChildren(this.heroes.Length, this.HeroCardPrefab, "HeroCard");
        this.HeroCardsTable.RefreshChildrenIList(this.heroes, this.BindHeroCard);
        this.HeroCardsTable.ArrangeChildren(false);

        // Caps the visible width at 800 pixels times the upscale factor and centers it: with a
        // factor of 1.5 and a 1500-pixel table, the width is 1200 and the left offset is -600.
        this.HeroesScrollview.AgeTransform.Width = Math.Min(HeroCardsTable.Width, 800f * AgeUtils.CurrentUpscaleFactor());
        this.HeroesScrollview.AgeTransform.PixelOffsetLeft = -0.5f * this.HeroesScrollview.AgeTransform.Width;

        this.RefreshButtonsAndSelection();
    }

    private void BindHeroCard(AgeTransform tableItem, Hero hero, int index)
    {
        HeroDetailedCard heroCard = tableItem.GetComponent<HeroDetailedCard>();
        if (heroCard != null)
        {
            foreach (AgeModifierItem ageModifierItem in heroCard.ContentModifier.ModifierItems)
            {
                // Turns off only the content modifier items that target a PixelMargin property;
                // other modifier items keep their mode.
                if (ageModifierItem.TargetPropertyName.StartsWith("PixelMargin"))
                {
                    ageModifierItem.ModifierMode = AgeModifierMode.None;
                }
            }

            // A card that already holds this hero keeps its binding and portrait; only empty or
            // reassigned cards are rebound, while every card is refreshed.
            if (heroCard.GuiHero == null || heroCard.GuiHero.Hero != hero)
            {
                heroCard.Bind(new GuiHero(hero), this.OnHeroSelection, this.OnHeroDoubleClick, index);
                heroCard.BindPortrait(this.PresetRef);
            }

            heroCard.Refresh();
        }
    }

    private void UnbindHeroCards()
    {
        HeroDetailedCard[] heroCards = this.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>();
        if (heroCards != null)
        {
            for (int i = 0; i < heroCards.Length; i++)
            {
                heroCards[i].Unbind();
                heroCards[i].UnbindPortrait();
            }
        }
    }

    private void RefreshButtonsAndSelection()
    {
        FailureInfo failureInfo = null;
        for (int i = 0; i < this.HeroCardsTable.Children.Count; i++)
        {
            HeroDetailedCard heroCard = this.HeroCardsTable.Children[i].GetComponent<HeroDetailedCard>();
            if (heroCard.GuiHero == null)
            {
                continue;
            }

            heroCard.Toggle.State = (heroCard.GuiHero.Hero == this.SelectedHero);

            this.HeroCardsTable.Children[i].Enable = true;

            // The tooltip shows the failure from whichever check ran last: CanBeAssigned, or the
            // assignation's check when the hero passed the first one.
            if (!heroCard.GuiHero.Hero.CanBeAssigned(out failureInfo))
            {
                heroCard.AgeTransform.Enable = false;
            }
            else if (this.Assignation != null)
            {
                heroCard.AgeTransform.Enable = this.Assignation.CanHeroBeAssignedTo(heroCard.GuiHero.Hero, out failureInfo);
            }

            heroCard.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(string.Empty, failureInfo);
        }

        failureInfo = null;
        // Validate needs a selected hero that can be assigned and a ready client state; Inspect
        // only needs a selection.
        bool isValid = this.SelectedHero != null && this.SelectedHero.CanBeAssigned(out failureInfo);
        this.ValidateButton.AgeTransform.Enable = isValid && Gui.GuiGameWindowService.IsCurrentClientStateReady();
        this.InspectButton.AgeTransform.Enable = (this.SelectedHero != null);

        if (this.SelectedHero == null)
        {
            // Use 'NoSelection' to differentiate a locked action from a validation with no choice made.
            this.ValidateButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%HeroSelectionValidateDescription", FailureFlags.NoSelection);
        }
        else if (!isValid)
        {
            this.ValidateButton.AgeTransform.AgeTooltip.Content = "%HeroSelectionValidateLockedDescription";
        }
        else
        {
            this.ValidateButton.AgeTransform.AgeTooltip.Content = "%HeroSelectionValidateDescription";
        }
            
    }

    private void OnHeroSelection(HeroDetailedCard heroCard)
    {
        Game.Assert(this.Delegate != null);
        // The index must fall inside the current snapshot, so a click on a card left from an older
        // hero list is caught here.
        Game.Assert(heroCard.CardIndex >= 0 && heroCard.CardIndex < this.heroes.Length);

        this.SelectedHero = heroCard.GuiHero.Hero;
        this.RefreshButtonsAndSelection();
    }

    // Quickly select a hero by double clicking its card
    private void OnHeroDoubleClick(HeroDetailedCard heroCard)
    {
        Game.Assert(this.Delegate != null);
        Game.Assert(heroCard.CardIndex >= 0 && heroCard.CardIndex < this.heroes.Length);

        this.SelectedHero = heroCard.GuiHero.Hero;

        // Double clicking bypasses the checks made by the button refresh, so verify the client state here.
        if (Gui.GuiGameWindowService.IsCurrentClientStateReady())
        {
            Delegate(this.SelectedHero);
            Gui.GuiService.HideWindow(this);
        }
    }
    
    private void OnInspectCb(GameObject obj = null)
    {
        if (this.SelectedHero != null)
        {
            // The inspection window's Bind unbinds any hero it still holds before binding this
            // one.
            var window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
            window.Bind(this.SelectedHero);
            Gui.GuiService.ShowWindow(window);
        }
    }

    private void OnValidateCb(GameObject obj = null)
    {
        if (this.SelectedHero != null)
        {
            // Relies on the button's enabled state for the assignment and ready checks; only a
            // missing selection is guarded here.
            this.Delegate(this.SelectedHero);
            Gui.GuiService.HideWindow(this);
        }
    }

    private void OnPlayerEmpireChanged(Empire empire)
    {
        Gui.GuiService.HideWindow(this);
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked)
                || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            // Entering either of these turn states changes whether the client is ready, so the
            // next refresh re-enables or disables Validate.
            this.Dirty = true;
        }
    }
}
