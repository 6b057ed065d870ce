/*
 * Shows a newly begun quest step, either as a choice between objective sets or as the objective
 * already in force with its participants and rewards. When the step has an unforced choice not yet
 * processed, a choice panel and validate button are shown; picking an option posts
 * OrderPrepareQuestChoice and validating posts OrderValidateQuestChoice, and OnTicketRaised
 * handles both results. After a successful validation, transitionState drives SpecificUpdate: it
 * waits for the choice panel to finish hiding, sets up the new step's objective, then waits for
 * the objective animations to end. The ChoiceState kept on the notification decides whether a
 * later show opens on the choice or on the objective.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class QuestBegunNotificationWindow : QuestNotificationWindow
{
    /// <summary>
    /// Status title keys picked by RefreshObjectiveStatus; the Team variants are used for
    /// coopetitive quests.
    /// </summary>
    public static readonly StaticString ChoiceLocalization = "%NotificationQuestBegunObjectiveChoiceTitle";
    public static readonly StaticString ChosenLocalization = "%NotificationQuestBegunObjectiveChosenTitle";
    public static readonly StaticString ForcedChosenLocalization = "%NotificationQuestBegunObjectiveForcedChosenTitle";
    public static readonly StaticString TeamChoiceLocalization = "%NotificationQuestBegunObjectiveTeamChoiceTitle";
    public static readonly StaticString TeamChosenLocalization = "%NotificationQuestBegunObjectiveTeamChosenTitle";
    public static readonly StaticString TeamForcedChosenLocalization = "%NotificationQuestBegunObjectiveTeamForcedChosenTitle";
    public static readonly StaticString NewObjectiveLocalization = "%NotificationQuestBegunNewObjectiveTitle";

    /// <summary>
    /// Smallest reward content height before the description group's margins are added in
    /// AdjustRewardSize.
    /// </summary>
    public readonly float MinimalRewardHeight = 40f;

    public AgeTransform StatusContentGroup;
    public QuestLoreGroup QuestLoreGroup;
    public AgeTransform QuestDescriptionContent;
    public AgePrimitiveLabel ObjectiveStatus;
    public AgeTransform ObjectiveGroup;
    public QuestObjectiveTitle QuestObjectiveTitle;
    public AgePrimitiveLabel ObjectiveStatusDescriptionLabel;
    public QuestParticipantTable QuestParticipants;
    public AgeTransform RewardGroup;
    public AgeTransform RewardDescriptionGroup;
    public QuestPodiumTable PodiumTable;
    public QuestRewardsTable RewardsTable;
    public QuestChoicePanel QuestChoicePanel;
    public AgeControlToggle PinToggle;
    public AgePrimitiveLabel PinToggleLabel;
    public AgeControlButton ValidateButton;
    
    private NotificationQuestBegun NotificationQuestBegun { get; set; }
    private QuestJournal QuestJournal { get; set; }
    /// <summary>
    /// Reset to NotStarted on each show; moves to ChoiceHiding after a processed validation, then
    /// ObjectiveShowing, then Finished, and is set straight to Finished when no choice is shown.
    /// </summary>
    private ChoiceToStepTransitionState transitionState;

    public void OnTicketRaised(object sender, TicketRaisedEventArgs e)
    {
        // OnObjectiveSelected disabled the panel while the prepare order was pending, so it is
        // re-enabled whatever the result; on failure the panel is rebound first so it shows the
        // quest's state again.
        if (e.Order is OrderPrepareQuestChoice)
        {
            if (e.Result != PostOrderResponse.Processed)
            {
                this.QuestChoicePanel.Bind(GuiQuest, gameObject);
            }
            this.QuestChoicePanel.AgeTransform.Enable = true;
        }

        if (e.Order is OrderValidateQuestChoice)
        {
            // A processed validation hides the panel with its animation and lets SpecificUpdate
            // continue the transition; a failure resets ChoiceState to NotChosen so the player can
            // validate again.
            if (e.Result == PostOrderResponse.Processed)
            {
                this.QuestChoicePanel.Hide(false);
                
                transitionState = ChoiceToStepTransitionState.ChoiceHiding;

                this.NotificationQuestBegun.ChoiceState = global::NotificationQuestBegun.ChoiceProcessingState.Processed;
            }
            else
            {
                this.NotificationQuestBegun.ChoiceState = global::NotificationQuestBegun.ChoiceProcessingState.NotChosen;
                this.QuestChoicePanel.AgeTransform.Enable = true;
            }

            // ValidateCurrentChoice disabled the button while the order was pending.
            ValidateButton.Enable = true;
        }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        this.QuestChoicePanel.ChoiceSelected += this.OnObjectiveSelected;
        this.QuestObjectiveTitle.ShowLocationClicked += this.OnShowObjectiveLocationCb;

        // The validate button calls OnValidateCb by name on this game object.
        ValidateButton.OnActivateObject = gameObject;
        ValidateButton.OnActivateMethod = "OnValidateCb";   
        StatusContentGroup.StrictVisibility = true;
    }

    protected override void Unload()
    {
        // Removes the handlers added in Load.
        this.QuestChoicePanel.ChoiceSelected -= this.OnObjectiveSelected;
        this.QuestObjectiveTitle.ShowLocationClicked -= this.OnShowObjectiveLocationCb;

        base.Unload();
    }

    protected override void OnGameReleasing()
    {
        this.QuestChoicePanel.Unbind();
        // -1 clears the panel's selection.
        this.QuestChoicePanel.SelectedChoiceIndex = -1;

        base.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // Resolves the notification and the quest journal of the notification's empire, used by
        // the pin toggle.
        NotificationQuestBegun = this.GuiNotification as NotificationQuestBegun;
        Gui.AssertNotNull(NotificationQuestBegun);
        DepartmentOfInternalAffairs departmentOfInternalAffairs = NotificationQuestBegun.Empire.GetAgency<DepartmentOfInternalAffairs>();
        Gui.AssertNotNull(departmentOfInternalAffairs);
        QuestJournal = departmentOfInternalAffairs.QuestJournal;
        Gui.AssertNotNull(QuestJournal);

        // Must be reset before SetupPanels, since RefreshObjectiveStatus shows the Choice wording
        // only while the state is NotStarted.
        transitionState = ChoiceToStepTransitionState.NotStarted;

        // Refresh the names/descriptions of the objectives.
        SetupPanels();
        RefreshPinToggle();
        // Resets the objective and choice panel animations so OnEndShow can play them from the
        // start.
        ResetAnimations();
    }

    protected override void OnEndShow()
    {
        base.OnEndShow();

        #region Animation launch code
        var objectiveModifier = ObjectiveGroup.GetComponent<AgeModifierSet>();
        if (objectiveModifier != null)
        {
            objectiveModifier.StartModifiers(true);
        }

        var choicePanelModifier = this.QuestChoicePanel.GetComponent<AgeModifierSet>();
        if (choicePanelModifier != null)
        {
            choicePanelModifier.StartModifiers(true);
        }
        #endregion 

        // When the quest waits for the player, the panel shows the step's current choice as
        // selected and highlights it.
        if (this.GuiQuest.Quest.IsWaitingForUserChoice())
        {
            QuestStep currentStep = this.GuiQuest.Quest.GetCurrentStep();
            if (currentStep != null)
            {
                this.QuestChoicePanel.SelectedObjectiveSetIndex = currentStep.ChosenObjectiveSetIndex;
            }
            this.QuestChoicePanel.LaunchHighlightAnimation();
        }
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        UnbindAll();
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();

        if (this.GuiQuest != null && this.GuiQuest.Quest != null)
        {
            // ChoiceHiding waits until the choice panel has hidden, then replaces the validate
            // button with the dismiss button and shows the current step, which after validation is
            // the new one; ObjectiveShowing ends once the objective group is visible and its
            // modifiers have stopped; other states do nothing here.
            switch (this.transitionState)
            {
                case ChoiceToStepTransitionState.ChoiceHiding:
                    if (!this.QuestChoicePanel.Hiding)
                    {
                        ValidateButton.Visible = false;
                        DismissButton.Visible = true;
                        this.DismissButton.AgeTransform.StartAllModifiers(true, false);
                        QuestStep newStep = this.GuiQuest.Quest.GetCurrentStep();
                        
                        SetupObjective(newStep.GetOwnObjectiveSet());
                        this.QuestLoreGroup.SetLore(GuiQuest, newStep.GetOwnObjectiveSet(), true);
                        AdjustContentSize();
                        transitionState = ChoiceToStepTransitionState.ObjectiveShowing;
                    }
                    break;
                case ChoiceToStepTransitionState.ObjectiveShowing:
                    if (ObjectiveGroup.Visible && !ObjectiveGroup.ModifiersRunning)
                    {
                        transitionState = ChoiceToStepTransitionState.Finished;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Shows the quest's current step location, then closes the notification.
    /// </summary>
    protected override void OnShowLocationCb(UnityEngine.GameObject obj = null)
    {
        Gui.GuiGameWindowService.ShowQuestLocation(this.GuiQuest.Quest, this.GuiQuest.Quest.GetCurrentStep());
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
    }

    private void ResetAnimations()
    {
        var objectiveModifier = ObjectiveGroup.GetComponent<AgeModifierSet>();
        if (objectiveModifier != null)
        {
            objectiveModifier.ResetModifiers(true);
        }

        var choicePanelModifier = this.QuestChoicePanel.GetComponent<AgeModifierSet>();
        if (choicePanelModifier != null)
        {
            choicePanelModifier.ResetModifiers(true);
        }
    }

    /// <summary>
    /// Chooses between the choice layout and the objective layout, then resizes the content.
    /// </summary>
    private void SetupPanels()
    {
        UnbindAll();

        QuestStep currentStep = this.GuiQuest.Quest.GetCurrentStep();
        QuestStepDefinition stepDefinition = this.GuiQuest.Quest.QuestDefinition.GetStepDefinitionByName(currentStep.Name);

        // A forced choice or a ChoiceState of Processed skips the panel and shows the chosen
        // objective set directly.
        bool inChoice = currentStep.IsInChoice() && !currentStep.ForcedChoice &&
                        this.NotificationQuestBegun.ChoiceState != global::NotificationQuestBegun.ChoiceProcessingState.Processed;

        if (inChoice)
        {
            RefreshObjectiveStatus();

            this.QuestLoreGroup.SetLore(this.GuiQuest, null, FirstShow);

            this.QuestChoicePanel.AgeTransform.Enable = true;
            this.QuestChoicePanel.Show();
            this.QuestChoicePanel.Bind(GuiQuest, gameObject);

            DismissButton.AgeTransform.Visible = false;
            ValidateButton.AgeTransform.Visible = true;
            ShowLocationButton.AgeTransform.Visible = false;
        }
        else
        {
            QuestObjectiveSet currentObjectiveSet = currentStep.ObjectiveSets[currentStep.ChosenObjectiveSetIndex];
            // Setting Finished before SetupObjective makes RefreshObjectiveStatus show the Chosen
            // wording for an unforced choice.
            transitionState = ChoiceToStepTransitionState.Finished;

            this.QuestLoreGroup.SetLore(this.GuiQuest, currentObjectiveSet, FirstShow);
            SetupObjective(currentObjectiveSet);
            ShowLocationButton.AgeTransform.Visible = this.GuiQuest.Quest.HasMarkers(currentStep);
            DismissButton.AgeTransform.Visible = true;
            ValidateButton.AgeTransform.Visible = false;
        }
        AdjustContentSize();
    }

    /// <summary>
    /// Clears all bindings, shows and animates the objective group, then binds the title and the
    /// parts that match the quest type.
    /// </summary>
    private void SetupObjective(QuestObjectiveSet objectiveSet)
    {
        UnbindAll();

        ObjectiveGroup.Visible = true;
        ObjectiveGroup.StartAllModifiers(true, false);

        RefreshObjectiveStatus();

        QuestObjectiveTitle.Bind(this.GuiQuest, objectiveSet, true);
            
        ShowLocationButton.AgeTransform.Visible = this.GuiQuest.Quest.HasMarkers(this.GuiQuest.Quest.GetCurrentStep());

        // Solo binds rewards only; Competitive adds participants; Cooperative and Coopetitive try
        // the podium and fall back to the rewards table when its Bind returns false. Other quest
        // types bind only the title.
        switch (this.GuiQuest.Quest.GetQuestType())
        {
            case QuestType.Solo:
                RewardsTable.Bind(this.GuiQuest, objectiveSet, QuestReward.State.Preview, true);
                break;

            case QuestType.Competitive:
                QuestParticipants.Bind(this.GuiQuest);
                RewardsTable.Bind(this.GuiQuest, objectiveSet, QuestReward.State.Preview, true);
                break;

            case QuestType.Cooperative:
                QuestParticipants.Bind(this.GuiQuest);
                if (!PodiumTable.Bind(this.GuiQuest, objectiveSet, true))
                {
                    RewardsTable.Bind(this.GuiQuest, objectiveSet, QuestReward.State.Preview, true);
                }
                break;

            case QuestType.Coopetitive:
                // While a coopetitive quest is still in choice, the team's selected description
                // replaces the participant list.
                if (this.GuiQuest.Quest.IsInChoice())
                {
                    ObjectiveStatusDescriptionLabel.Text =
                        this.GuiQuest.GetTeamSelectedDescription();
                    ObjectiveStatusDescriptionLabel.Visible = true;
                }
                else
                {
                    QuestParticipants.Bind(this.GuiQuest);
                }
                if (!PodiumTable.Bind(this.GuiQuest, objectiveSet, true))
                {
                    RewardsTable.Bind(this.GuiQuest, objectiveSet, QuestReward.State.Preview, true);
                }
                break;
        }
    }

    /// <summary>
    /// Order matters: the reward group is sized before the objective group is arranged, then the
    /// status group is arranged and the lore gets the remaining height, for example 600 - 220 =
    /// 380, before the whole description is arranged.
    /// </summary>
    private void AdjustContentSize()
    {
        if (ObjectiveGroup.Visible)
        {
            AdjustRewardSize();
            ObjectiveGroup.ArrangeChildren();
        }

        StatusContentGroup.ArrangeChildren();
        this.QuestLoreGroup.AgeTransform.Height = QuestDescriptionContent.Height - StatusContentGroup.Height;
        QuestDescriptionContent.ArrangeChildren();
    }

    /// <summary>
    /// The reward group is shown when either table is visible; the rewards table wins over the
    /// podium when both are.
    /// </summary>
    private void AdjustRewardSize()
    {
        RewardGroup.Visible = RewardsTable.AgeTransform.Visible || PodiumTable.AgeTransform.Visible;

        if (RewardGroup.Visible)
        {
            // For example, a 25-high rewards table gives max(40, 25) = 40, and margins of 5 and 5
            // give a 50-high group.
            float rewardHeight = MinimalRewardHeight;
            if (RewardsTable.AgeTransform.Visible)
            {
                rewardHeight = Mathf.Max(rewardHeight, RewardsTable.RewardsTable.Height); 
            }
            else if (PodiumTable.AgeTransform.Visible)
            {
                rewardHeight = Mathf.Max(rewardHeight, PodiumTable.AgeTransform.Height);
            }

            rewardHeight += RewardDescriptionGroup.PixelMarginTop;
            rewardHeight += RewardDescriptionGroup.PixelMarginBottom;

            RewardGroup.Height = rewardHeight;
        }
    }

    /// <summary>
    /// Posts the validation order when the notification has a choice still NotChosen; otherwise
    /// dismisses the notification.
    /// </summary>
    private void ValidateCurrentChoice()
    {
        bool hasChoice = NotificationQuestBegun.HasChoice &&
                         this.NotificationQuestBegun.ChoiceState == global::NotificationQuestBegun.ChoiceProcessingState.NotChosen;

        if (hasChoice)
        {
            QuestStep currentStep = this.GuiQuest.Quest.GetCurrentStep();

            Ticket ticket;
            OrderValidateQuestChoice orderValidateQuestChoice = new OrderValidateQuestChoice(
                NotificationQuestBegun.Empire.Index, this.GuiQuest.Quest,
                currentStep.Name);

            Gui.GetActivePlayerController().PostOrder(orderValidateQuestChoice, out ticket,
                this.OnTicketRaised);

            // While the order is pending ChoiceState is Chosen, so a further call dismisses the
            // notification instead of posting again; the controls stay disabled until
            // OnTicketRaised.
            this.NotificationQuestBegun.ChoiceState = global::NotificationQuestBegun.ChoiceProcessingState.Chosen;
            ValidateButton.Enable = false;
            this.QuestChoicePanel.AgeTransform.Enable = false;
            ShowLocationButton.AgeTransform.Visible = this.GuiQuest.Quest.HasMarkers(currentStep);
        }
        else
        {
            Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, false);
        }

        // The selection is cleared in both cases.
        this.QuestChoicePanel.SelectedChoiceIndex = -1;
    }

    /// <summary>
    /// Starts from the new objective title; an unforced choice gives Choice before the transition
    /// starts and Chosen afterwards; a forced choice gives ForcedChosen and a colored tooltip when
    /// the chosen objective set has a key for it, otherwise the tooltip is cleared.
    /// </summary>
    private void RefreshObjectiveStatus()
    {
        QuestStep currentStep = this.GuiQuest.Quest.GetCurrentStep();
        QuestType questType = this.GuiQuest.Quest.GetQuestType();
        bool hasChoice = currentStep.HasChoice();
        bool forcedChoice = currentStep.ForcedChoice;
        int chosenObjectiveSetIndex = currentStep.ChosenObjectiveSetIndex;
        bool coopetitive = questType == QuestType.Coopetitive;

        StaticString objectiveStatusText = NewObjectiveLocalization;

        if (hasChoice && !forcedChoice)
        {
            if (transitionState == ChoiceToStepTransitionState.NotStarted)
            {
                objectiveStatusText = coopetitive ? TeamChoiceLocalization : ChoiceLocalization;
            }
            else
            {
                objectiveStatusText = coopetitive ? TeamChosenLocalization : ChosenLocalization;
            }
        }

        if (forcedChoice)
        {
            objectiveStatusText = coopetitive ? TeamForcedChosenLocalization : ForcedChosenLocalization;

            // The tooltip key is null when the current step has no GUI element.
            string tooltipKeyOnlyForChosenObjective = this.GuiQuest.CurrentStepGuiElement == null ? null :
                this.GuiQuest.CurrentStepGuiElement.ObjectivesSets[chosenObjectiveSetIndex].OnlyChoiceTooltipKey;

            if (!string.IsNullOrEmpty(tooltipKeyOnlyForChosenObjective))
            {
                this.ObjectiveStatus.AgeTransform.AgeTooltip.Content = Gui.ColorizeText(
                    this.GuiQuest.Quest.Localize(tooltipKeyOnlyForChosenObjective), "#E73C3C#");
            }
            else
            {
                this.ObjectiveStatus.AgeTransform.AgeTooltip.ReleaseData();
            }
        }
        else
        {
            this.ObjectiveStatus.AgeTransform.AgeTooltip.ReleaseData();
        }   

        ObjectiveStatus.Text = Gui.Localize(objectiveStatusText);
    }

    /// <summary>
    /// The toggle shows whether this quest is the journal's active quest; its tooltip and label
    /// switch between the pin and unpin texts.
    /// </summary>
    private void RefreshPinToggle()
    {
        PinToggle.State = this.QuestJournal.ActiveQuest == this.GuiQuest.Quest;
        PinToggle.AgeTransform.AgeTooltip.Content = PinToggle.State
            ? "%NotificationQuestBegunUnpinDescription"
            : "%NotificationQuestBegunPinDescription";
        PinToggleLabel.Text = PinToggle.State ? "%NotificationQuestBegunUnpinTitle" : "%NotificationQuestBegunPinTitle";
    }

    /// <summary>
    /// Hides the choice panel, the description label and the objective group, and unbinds every
    /// table, so each setup starts from an empty layout.
    /// </summary>
    private void UnbindAll()
    {
        this.QuestChoicePanel.Hide(true);
        ObjectiveStatusDescriptionLabel.Text = string.Empty;
        ObjectiveStatusDescriptionLabel.Visible = false;
        ObjectiveGroup.Visible = false;

        QuestObjectiveTitle.Unbind();
        RewardsTable.Unbind();
        QuestParticipants.Unbind();
        PodiumTable.Unbind();
    }

    /// <summary>
    /// Posts a prepare order only when the selection differs from the step's chosen objective set,
    /// and disables the panel until OnTicketRaised.
    /// </summary>
    private void OnObjectiveSelected(QuestChoicePanel panel)
    {
        QuestStep currentStep = this.GuiQuest.Quest.GetCurrentStep();
        int chosenObjectiveSetIndex = currentStep.ChosenObjectiveSetIndex;
        if (panel.SelectedObjectiveSetIndex != chosenObjectiveSetIndex)
        {
            Ticket ticket;
            OrderPrepareQuestChoice orderPrepareQuestChoice = new OrderPrepareQuestChoice(
                this.NotificationQuestBegun.Empire.Index, this.GuiQuest.Quest,
                currentStep.Name, panel.SelectedObjectiveSetIndex);
            Gui.GetActivePlayerController().PostOrder(orderPrepareQuestChoice, out ticket,
                this.OnTicketRaised);
            this.QuestChoicePanel.AgeTransform.Enable = false;
        }
    }

    private void OnObjectiveValidated(QuestChoiceItem item)
    {
        ValidateCurrentChoice();
    }

    private void OnValidateCb(UnityEngine.GameObject obj = null)
    {
        ValidateCurrentChoice();
    }

    /// <summary>
    /// Pinning replaces any other active quest; unpinning only clears this quest. RefreshPinToggle
    /// then recomputes the state from the journal.
    /// </summary>
    private void OnPinCb(UnityEngine.GameObject obj = null)
    {
        if (QuestJournal.ActiveQuest != null && GuiQuest.Quest == QuestJournal.ActiveQuest)
        {
            QuestJournal.ActiveQuest = null;
            PinToggle.State = false;
        }
        else if (GuiQuest.Quest != QuestJournal.ActiveQuest)
        {
            QuestJournal.ActiveQuest = GuiQuest.Quest;
            PinToggle.State = true;
        }
        RefreshPinToggle();
    }

    /// <summary>
    /// Only closes the notification.
    /// </summary>
    private void OnShowObjectiveLocationCb()
    {
        Gui.GuiNotificationService.ToggleGuiNotification(GuiNotification, false);
    }

    /// <summary>
    /// Parameterless overload with the same effect as the override above.
    /// </summary>
    private void OnShowLocationCb()
    {
        Gui.GuiGameWindowService.ShowQuestLocation(this.GuiQuest.Quest, this.GuiQuest.Quest.GetCurrentStep());
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
    }

    /// <summary>
    /// States used by SpecificUpdate to sequence the step shown after a validated choice.
    /// </summary>
    private enum ChoiceToStepTransitionState
    {
        NotStarted,
        ChoiceHiding,
        ObjectiveShowing,
        Finished
    }
}
