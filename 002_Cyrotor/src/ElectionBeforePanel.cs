/*
 * Builds the first election screen, where the player picks a candidate party and a campaign action
 * before the vote. Show gets the senate from the inspected empire's domestic affairs agency and
 * filters the election action database into a visible list. It then binds one candidate card per
 * available politics and calls RefreshNow, then ExecuteDefaultSelection, which picks the
 * best-supported candidate and the no-action entry. The toggle handlers update the two Selected
 * properties and set Dirty, so Refresh re-checks affordability and toggle states. OnNextStepCb
 * passes the chosen action and politics to the ready callback given to Show.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ElectionBeforePanel : ElectionPanel
{
    /// <summary>
    /// Actions in this category never become toggles; Show skips them while filtering the database.
    /// </summary>
    private static readonly StaticString ReadOnlyDefaultActionCategory = "Default";

    /// <summary>
    /// Prerequisite flag name checked against the senate; actions whose prerequisites fail are left
    /// out of the visible list.
    /// </summary>
    private static readonly StaticString ReadOnlyPrerequisite = "Prerequisite";

    public Transform CandidateCardPrefab;

    public Transform ElectionActionTogglePrefab;

    public AgeTransform CandidateCardsTable;

    public AgeTransform ElectionActionsGroup;

    public AgePrimitiveLabel ElectionActionTitle;

    public AgeTransform ElectionActionTogglesTable;

    public AgeTransform PoliticsLawsGroup;

    public AgeTransform PoliticsLawsTable;

    public Transform PoliticsLawPrefab;

    public AgeControlScrollView PoliticsLawsScrollView;

    public AgeControlButton ShowPoliticsLawsButton;

    public AgePrimitiveLabel ShowPoliticsLawsLabel;

    public AgeControlButton HidePoliticsLawsButton;

    public AgeTransform EmpireResourcesGroup;

    public AgePrimitiveLabel EmpireMoneyLabel;

    public AgePrimitiveLabel EmpireInfluenceLabel;

    public AgeTransform ElectionActionTogglesHighlightContainer;

    private ElectionModalWindow electionModalWindow;

    /// <summary>
    /// Set by BindElectionActionToggle when the bound action has the no-action category, and read
    /// by ExecuteDefaultSelection to choose the default campaign action.
    /// </summary>
    private ElectionActionToggle electionActionToggleNone;

    /// <summary>
    /// Refilled on each Show, and Refresh binds one toggle per entry, in this order.
    /// </summary>
    private readonly List<ElectionActionDefinition> visibleElectionActionDefinitions = new List<ElectionActionDefinition>();

    /// <summary>
    /// True while the laws scroll view is expanded; RefreshLawsDisplay derives the show and hide
    /// button visibility from it.
    /// </summary>
    private bool showLaws;

    private GuiSimulationProperty guiSimPropertyNetEmpireMoney;

    private GuiSimulationProperty guiSimPropertyNetEmpirePoint;

    /// <summary>
    /// Built in Show from the current senate and used to sort the laws list of the selected
    /// candidate.
    /// </summary>
    private LawsManagementModalWindow.LawComparer lawComparer;

    private Senate senate;

    public CandidateCard SelectedCandidateCard { get; private set; }

    public ElectionActionDefinition SelectedElectionActionDefinition { get; private set; }

    public override void Load()
    {
        base.Load();
        CandidateCardsTable.StrictVisibility = true;
        // Created once on Load and reused by every Refresh to format the player's net money and
        // influence labels.
        guiSimPropertyNetEmpireMoney = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireMoney);
        guiSimPropertyNetEmpirePoint = new GuiSimulationProperty(SimulationProperties.Empire.NetEmpireEmpirePoint);
    }

    public override void Show(ElectionModalWindow.ElectionGuiReadyHandler onGuiReady, params object[] args)
    {
        base.Show(onGuiReady, args);
        electionModalWindow = Gui.GuiService.GetWindow<ElectionModalWindow>(true);
        Gui.AssertNotNull(electionModalWindow);
        electionModalWindow.NextStepButton.Enable = true;
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = electionModalWindow.InspectedEmpire.GetAgency<DepartmentOfDomesticAffairs>();
        // Without this agency there is no senate to read, so the panel hides itself at once and
        // skips the rest of Show.
        if (departmentOfDomesticAffairs == null)
        {
            Gui.LogError("Empire {0} does not contain any DepartmentOfDomesticAffairs", electionModalWindow.InspectedEmpire.Name);
            Hide(true);
            return;
        }
        senate = departmentOfDomesticAffairs.Senate;
        lawComparer = new LawsManagementModalWindow.LawComparer(senate);
        // Cleared first so repeated Show calls do not pile up duplicate entries.
        visibleElectionActionDefinitions.Clear();
        IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>(false);
        // A missing database leaves the list empty, which keeps ElectionActionsGroup hidden in
        // Refresh.
        if (database != null)
        {
            foreach (ElectionActionDefinition item in database)
            {
                if (item.Category == ReadOnlyDefaultActionCategory)
                {
                    continue;
                }
                if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(senate, item, ReadOnlyPrerequisite))
                {
                    continue;
                }
                visibleElectionActionDefinitions.Add(item);
            }
        }
        // Selection and the laws panel are reset so each Show starts fresh;
        // ExecuteDefaultSelection sets the selection again below.
        SelectedElectionActionDefinition = null;
        SelectedCandidateCard = null;
        showLaws = false;
        PoliticsLawsGroup.Visible = false;
        // Existing cards are unbound before the table is rebound, so earlier bindings are released
        // first.
        CandidateCard[] candidateCards = CandidateCardsTable.GetComponentsInChildren<CandidateCard>();
        for (int i = 0; i < candidateCards.Length; i++)
        {
            candidateCards[i].Unbind();
        }
        // The table is sized to the number of available politics, and RefreshChildrenIList binds
        // each politics definition to a card through BindCandidateCard.
        CandidateCardsTable.ReserveChildren(senate.AvailablePolitics.Count, CandidateCardPrefab, "CandidateCard");
        CandidateCardsTable.RefreshChildrenIList(senate.AvailablePolitics, BindCandidateCard);
        CandidateCardsTable.ArrangeChildren();
        CandidateCardsTable.CenterOnParentHorizontally();
        // RefreshNow comes before ExecuteDefaultSelection so the action toggles are already bound
        // when the default action is looked up.
        RefreshNow();
        ExecuteDefaultSelection();
    }

    public override void Hide(bool instant)
    {
        base.Hide(instant);
        CandidateCard[] candidateCards = CandidateCardsTable.GetComponentsInChildren<CandidateCard>();
        for (int i = 0; i < candidateCards.Length; i++)
        {
            candidateCards[i].Unbind();
        }
        // Senate-derived references and the candidate selection are dropped;
        // SelectedElectionActionDefinition is left as it is and reset on the next Show.
        lawComparer = null;
        senate = null;
        SelectedCandidateCard = null;
        electionModalWindow = null;
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Every toggle is unbound before rebinding. BindElectionActionToggle leaves each one off
        // and disabled, and the loop below re-enables them.
        foreach (ElectionActionToggle item in ElectionActionTogglesTable.GetChildren<ElectionActionToggle>())
        {
            item.Unbind();
        }
        // The actions group only appears once a candidate is selected and at least one action is
        // available.
        ElectionActionsGroup.Visible = visibleElectionActionDefinitions.Count > 0 && SelectedCandidateCard != null;
        ElectionActionTogglesTable.ReserveChildren(visibleElectionActionDefinitions.Count, ElectionActionTogglePrefab, "ElectionActionToggle");
        ElectionActionTogglesTable.RefreshChildrenIList(visibleElectionActionDefinitions, BindElectionActionToggle);
        ElectionActionTogglesTable.ArrangeChildren();
        ElectionActionTogglesTable.CenterOnParentHorizontally();
        foreach (ElectionActionToggle child in ElectionActionTogglesTable.GetChildren<ElectionActionToggle>())
        {
            // A toggle stays enabled only if the senate's empire can afford each of its costs; the
            // first unaffordable cost disables it. Null Costs count as free.
            bool state = true;
            if (child.ElectionActionDefinition.Costs != null)
            {
                ICost[] costs = child.ElectionActionDefinition.Costs;
                foreach (ICost cost in costs)
                {
                    if (!DepartmentOfTheTreasury.CanAffordCost(senate.Empire, child.ElectionActionDefinition, cost))
                    {
                        state = false;
                        break;
                    }
                }
            }
            child.Toggle.Enable = state;
            // At most one toggle is on: the one whose definition is the same reference as the
            // current selection.
            child.Toggle.State = child.ElectionActionDefinition == SelectedElectionActionDefinition;
        }
        ElectionActionTogglesTable.CenterOnParentHorizontally();
        // The highlight container copies the table's width and left offset so it stays aligned
        // after the table is centered.
        ElectionActionTogglesHighlightContainer.Width = ElectionActionTogglesTable.Width;
        ElectionActionTogglesHighlightContainer.PixelOffsetLeft = ElectionActionTogglesTable.PixelOffsetLeft;
        // Both labels show the player's empire, not the inspected one. A color tag is appended
        // after each formatted value.
        EmpireBanner.RefreshEmpireMoneyLabel(guiSimPropertyNetEmpireMoney, EmpireMoneyLabel, Gui.PlayerEmpire, false, true, false);
        EmpireMoneyLabel.Text += " [dustColored]";
        EmpireBanner.RefreshEmpirePointLabel(guiSimPropertyNetEmpirePoint, EmpireInfluenceLabel, Gui.PlayerEmpire, true);
        EmpireInfluenceLabel.Text += " [prestigeColored]";
        EmpireResourcesGroup.ArrangeChildren();
        EmpireResourcesGroup.CenterOnParentHorizontally();
    }

    /// <summary>
    /// Called once per available politics. Every card is enabled, and only the currently selected
    /// card starts switched on. The panel's game object is passed to the card's Bind.
    /// </summary>
    private void BindCandidateCard(AgeTransform tableItem, PoliticsDefinition politicsDefinition, int index)
    {
        CandidateCard component = tableItem.GetComponent<CandidateCard>();
        if (component != null)
        {
            component.Bind(senate, politicsDefinition, base.gameObject);
            component.Toggle.AgeTransform.FadeOnDisable = true;
            component.Toggle.Enable = true;
            component.Toggle.State = component == SelectedCandidateCard;
            component.Refresh();
        }
    }

    /// <summary>
    /// Each toggle is bound off and disabled; Refresh later enables the affordable ones. The
    /// no-action toggle is remembered for the default selection.
    /// </summary>
    private void BindElectionActionToggle(AgeTransform tableItem, ElectionActionDefinition electionActionDefinition, int index)
    {
        ElectionActionToggle component = tableItem.GetComponent<ElectionActionToggle>();
        if (component != null)
        {
            component.Bind(electionActionDefinition, electionModalWindow.InspectedEmpire, base.gameObject);
            component.Toggle.State = false;
            component.Toggle.Enable = false;
            if (electionActionDefinition.Category == ElectionActionDefinition.ReadOnlyNoActionCategory)
            {
                electionActionToggleNone = component;
            }
        }
    }

    /// <summary>
    /// Picks the card with the highest support. A card with a senator uses the senator's Support
    /// property; otherwise the score comes from the last survey. Only scores strictly above 0 can
    /// win, and ties keep the earlier card. For example, scores 0.2, 0.5 and 0.5 select the second
    /// card, and all zero scores select none.
    /// </summary>
    private void ExecuteDefaultSelection()
    {
        float bestScore = 0f;
        CandidateCard candidateCard = null;
        foreach (CandidateCard child in CandidateCardsTable.GetChildren<CandidateCard>())
        {
            float partyScore = 0f;
            // With no senator and no survey snapshot, the warning is logged and the card keeps a
            // score of 0.
            if (child.GuiPolitics.Senator != null)
            {
                partyScore = child.GuiPolitics.Senator.GetPropertyValue(SimulationProperties.Senator.Support);
            }
            else if (senate.LastSurveySnapshot == null || !senate.LastSurveySnapshot.TryGetScoreByPolitics(child.GuiPolitics.PoliticsDefinition.Name, out partyScore))
            {
                Gui.LogWarning("This election is held without any Survey before.");
            }
            if (partyScore > bestScore)
            {
                bestScore = partyScore;
                candidateCard = child;
            }
        }
        SelectedCandidateCard = candidateCard;
        foreach (CandidateCard candidateCardChild in CandidateCardsTable.GetChildren<CandidateCard>())
        {
            candidateCardChild.Toggle.State = candidateCardChild == SelectedCandidateCard;
        }
        // The campaign action defaults to the no-action entry captured during RefreshNow, if any.
        SelectedElectionActionDefinition = (electionActionToggleNone != null) ? electionActionToggleNone.ElectionActionDefinition : null;
        foreach (ElectionActionToggle actionToggle in ElectionActionTogglesTable.GetChildren<ElectionActionToggle>())
        {
            actionToggle.Toggle.State = actionToggle.ElectionActionDefinition == SelectedElectionActionDefinition;
        }
        ElectionActionsGroup.Visible = true;
        ElectionActionsGroup.StartAllModifiers();
        ShowLawsForSelectedCandidate();
    }

    /// <summary>
    /// Keeps single selection across the cards and plays the selection sound. It starts the action
    /// group's modifiers only the first time the group is revealed, rebuilds the candidate's laws,
    /// and marks the panel dirty.
    /// </summary>
    private void OnToggleCandidateCard(CandidateCard candidateCard)
    {
        SelectedCandidateCard = candidateCard;
        foreach (CandidateCard child in CandidateCardsTable.GetChildren<CandidateCard>())
        {
            child.Toggle.State = child == candidateCard;
        }
        Gui.PlaySound(1393014582u);
        if (!ElectionActionsGroup.Visible)
        {
            ElectionActionsGroup.Visible = true;
            ElectionActionsGroup.StartAllModifiers();
        }
        ShowLawsForSelectedCandidate();
        base.Dirty = true;
    }

    /// <summary>
    /// A click on a toggle that is already on would switch it off. Forcing it back on makes the
    /// actions behave as radio buttons, so a selected action can't be cleared.
    /// </summary>
    private void OnToggleAction(ElectionActionToggle electionActionToggle)
    {
        if (!electionActionToggle.Toggle.State)
        {
            electionActionToggle.Toggle.State = true;
        }
        if (SelectedElectionActionDefinition != electionActionToggle.ElectionActionDefinition)
        {
            SelectedElectionActionDefinition = electionActionToggle.ElectionActionDefinition;
        }
        foreach (ElectionActionToggle child in ElectionActionTogglesTable.GetChildren<ElectionActionToggle>())
        {
            child.Toggle.State = child.ElectionActionDefinition == SelectedElectionActionDefinition;
        }
        base.Dirty = true;
    }

    private void ShowLawsForSelectedCandidate()
    {
        // With no selected candidate the laws group keeps its current state.
        if (!(SelectedCandidateCard != null))
        {
            return;
        }
        PoliticsLawsGroup.Visible = true;
        ShowPoliticsLawsLabel.Text = Gui.Localize("%ShowPoliticsLawsTitle", SelectedCandidateCard.GuiPolitics.Title);
        ShowPoliticsLawsButton.GetComponent<GuiButtonAligner>().Align();
        // The GUI law wrappers are updated from the senate before their activation failure flags
        // are read below.
        Gui.GuiWrapperProviderService.UpdateGuiLaws(senate);
        LawDefinition[] lawDefinitions = SelectedCandidateCard.GuiPolitics.PoliticsDefinition.LawDefinitions;
        List<GuiLaw> politicsLaws = new List<GuiLaw>();
        // Adds at most one forced law: the first forced law whose activation failures do not
        // include FailureGovernment.
        foreach (LawDefinition forcedLawCandidate in lawDefinitions)
        {
            GuiLaw guiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(forcedLawCandidate.Name);
            if (forcedLawCandidate.IsForced && !guiLaw.ActivationFailureFlags.Contains(LawDefinition.Tags.FailureGovernment))
            {
                politicsLaws.Add(Gui.GuiWrapperProviderService.GetGuiLaw(forcedLawCandidate.Name));
                break;
            }
        }
        // Adds every non-forced law that is not flagged Discard; the combined list is then ordered
        // by lawComparer.
        foreach (LawDefinition lawDefinition in lawDefinitions)
        {
            GuiLaw optionalGuiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(lawDefinition.Name);
            if (!lawDefinition.IsForced && !optionalGuiLaw.ActivationFailureFlags.Contains(LawDefinition.Tags.Discard))
            {
                politicsLaws.Add(optionalGuiLaw);
            }
        }
        politicsLaws.Sort(lawComparer);
        PoliticsLawsTable.ReserveChildren(politicsLaws.Count, PoliticsLawPrefab, "PoliticsLawCard");
        PoliticsLawsTable.RefreshChildrenIList(politicsLaws, BindPoliticsLawCard);
        PoliticsLawsTable.ArrangeChildren();
        PoliticsLawsScrollView.OnPositionRecomputed();
        RefreshLawsDisplay();
        // Modifiers only restart when the scroll view is visible, which means showLaws is true.
        if (PoliticsLawsScrollView.AgeTransform.Visible)
        {
            PoliticsLawsScrollView.AgeTransform.StartAllModifiers();
        }
    }

    /// <summary>
    /// Law cards here are display-only: their toggle is disabled and they don't fade.
    /// </summary>
    private void BindPoliticsLawCard(AgeTransform tableItem, GuiLaw guiLaw, int index)
    {
        LawCard component = tableItem.GetComponent<LawCard>();
        if (component != null)
        {
            component.Bind(guiLaw, senate, true, false);
            component.AgeTransform.FadeOnDisable = false;
            component.Toggle.Enable = false;
        }
    }

    /// <summary>
    /// Expands the laws list and replays its modifiers.
    /// </summary>
    private void OnShowPoliticsLawCb(GameObject obj = null)
    {
        showLaws = true;
        RefreshLawsDisplay();
        PoliticsLawsScrollView.AgeTransform.StartAllModifiers();
    }

    private void OnHidePoliticsLawCb(GameObject obj = null)
    {
        showLaws = false;
        RefreshLawsDisplay();
        Gui.PlaySound(435467128u);
    }

    /// <summary>
    /// Exactly one of the show and hide buttons is visible, and the scroll view follows showLaws.
    /// </summary>
    private void RefreshLawsDisplay()
    {
        ShowPoliticsLawsButton.Visible = !showLaws;
        HidePoliticsLawsButton.Visible = showLaws;
        PoliticsLawsScrollView.AgeTransform.Visible = showLaws;
    }

    /// <summary>
    /// Hands the callback an array of the selected action and then the selected politics
    /// definition, with null for either one if it is not selected. The tutorial event with value 1
    /// is sent even when there is no callback.
    /// </summary>
    private void OnNextStepCb(GameObject obj = null)
    {
        if (onGuiReady != null)
        {
            object[] args = new object[2] { SelectedElectionActionDefinition, null };
            args[1] = (SelectedCandidateCard != null) ? SelectedCandidateCard.GuiPolitics.PoliticsDefinition : null;
            onGuiReady(args);
        }
        IEventService eventService = Services.GetService<IEventService>();
        eventService?.Notify(new EventTutorial_ElectionStepValidated(Gui.PlayerEmpire, 1));
    }
}
