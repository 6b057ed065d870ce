/*
 * Drives one row of the minor-faction diplomacy window. The row holds one diplomatic action
 * definition and is bound to the player's empire and a minor empire. It shows the action's title,
 * description, image, cost and political impact, or the quest in progress when the action asks for
 * a minor quest. Call Load first, then Bind; after that RefreshContent redraws the row from
 * CheckPrerequisites, and Unbind clears it. A click may pass through a confirmation box and then
 * reaches StartEntityAction, which posts an entity-action order. The forceDisable flag is set
 * after a one-shot action is posted, and again when the quest-availability check answers no;
 * CheckPrerequisites reads it to disable the button.
 */
#region Using directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class EmpireActionButtonMinorDiplomacy : GuiBehaviour
{

    #region Fields
    /// <summary>
    /// Localization key shown in the cost label when the formatted costs come out as an empty
    /// string.
    /// </summary>
    public static readonly StaticString FreeCostLocalization = "%NegotiationModalWindowTermFreeCostTitle";
    /// <summary>
    /// Compared with EntityActionDefinitionName in CheckPrerequisites, so that a forced disable on
    /// this action adds a "no minor quest available" failure instead of failing silently.
    /// </summary>
    public static readonly StaticString AskForMinorQuestActionName = new StaticString("AskForMinorQuestEmpireAction");

    public AgeTransform EnableGroup;
    public AgeControlButton Button;
    public AgeControlButton HintButton;
    public AgePrimitiveLabel TitleLabel;
    public AgePrimitiveLabel DescriptionLabel;
    public AgePrimitiveImage ActionImage;
    public AgeTransform CostGroup;
    public AgePrimitiveLabel CostLabel;
    /// <summary>
    /// Bound in RefreshContent; NoPoliticalImpactGroup is shown exactly when this panel's transform
    /// is hidden after binding.
    /// </summary>
    public PanelFeaturePoliticalImpact PoliticalImpact;
    public AgeTransform NoPoliticalImpactGroup;
    public AgeTooltip Tooltip;
    // Quest
    public AgeControlButton QuestButton;
    #endregion
    
    #region Variables
    /// <summary>
    /// Receives the SendMessage callbacks OnCloseCb, OnEntityActionStartedCb and OnActionRefresh.
    /// It is set by Bind and nulled by Unbind, and the two ticket callbacks test it for null, so a
    /// ticket answered after Unbind sends nothing.
    /// </summary>
    private GameObject client;
    /// <summary>
    /// Non-empty only while a key is registered with the tutorial service; AddTutorialKeyIFN and
    /// RemoveTutorialKeyIFN check it so the key is added and removed at most once each.
    /// </summary>
    private string tutorialKey;
    /// <summary>
    /// While true, CheckPrerequisites returns false. StartEntityAction sets it for actions that
    /// cannot run twice, OnMinorFactionQuestChecked recomputes it, and Unbind resets it.
    /// </summary>
    private bool forceDisable;
    /// <summary>
    /// Refilled by every CheckPrerequisites call; RefreshContent then reads it for the Discard
    /// flag, the tooltip and the button hint, so it must be checked first.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();
    #endregion

    #region Properties
    /// <summary>
    /// Key used for the title, description, texture, tutorial key and GUI element lookups; it
    /// throws NullReferenceException before Load has set the definition.
    /// </summary>
    public StaticString EntityActionDefinitionName
    {
        get
        {
            return this.EmpireDiplomaticActionDefinition.Name;
        }
    }
    public Empire PlayerEmpire
    {
        get;
        set;
    }
    public Empire OtherEmpire
    {
        get;
        set;
    }
    public EmpireDiplomaticActionDefinition EmpireDiplomaticActionDefinition { get; private set; }
    #endregion

    #region Methods

    /// <summary>
    /// Stores the definition and asserts it is present; must run before Bind or RefreshContent,
    /// which both dereference it.
    /// </summary>
    public void Load(EmpireDiplomaticActionDefinition empireActionDefinition)
    {
        this.EmpireDiplomaticActionDefinition = empireActionDefinition;
        Gui.AssertNotNull(this.EmpireDiplomaticActionDefinition);

        this.AgeTransform.LocalMatrix = true;
    }

    /// <summary>
    /// When the action asks for a minor quest and none is in progress, posts an availability check
    /// through the GUI player's client controller; the answer arrives later in
    /// OnMinorFactionQuestChecked. If OtherEmpire is not a MinorEmpire, the `as` cast passes null
    /// to GetQuestInProgress.
    /// </summary>
    public void Bind(Empire otherEmpire, Empire playerEmpire, GameObject client)
    {
        this.OtherEmpire = otherEmpire;
        this.PlayerEmpire = playerEmpire;
        this.client = client;

        // Check if can start a faction quest
        AskForMinorQuestEmpireActionDefinition definition = this.EmpireDiplomaticActionDefinition as AskForMinorQuestEmpireActionDefinition;
        if (definition != null)
        {
            Quest quest = definition.GetQuestInProgress(this.PlayerEmpire, this.OtherEmpire as MinorEmpire);
            if (quest == null)
            {
                // None in progress: ask whether one is available
                Ticket ticket;
                OrderCheckIfMinorQuestAvailable order = new OrderCheckIfMinorQuestAvailable(playerEmpire.Index, otherEmpire.Index);
                Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order, out ticket, this.OnMinorFactionQuestChecked);
            }
        }

        // Pairs with StartAllModifiers in OnClickCb, so a reused row starts each binding from
        // reset modifiers.
        this.AgeTransform.ResetAllModifiers(true, true, false);
    }

    /// <summary>
    /// Clears everything Bind set, plus the tooltip data and the tutorial key, so a pooled row
    /// keeps no state from the previous empire.
    /// </summary>
    public void Unbind()
    {
        this.AgeTransform.ResetAllModifiers(true, true, false);
        this.OtherEmpire = null;
        this.PlayerEmpire = null;
        this.forceDisable = false;
        this.Tooltip.ReleaseData();
        this.client = null;
        this.RemoveTutorialKeyIFN();
    }

    public void RefreshContent()
    {
        // Runs first because it refills failureInfos, which every later check in this method
        // reads.
        bool enable = this.CheckPrerequisites();

        // A Discard failure hides the row entirely and drops its tutorial key instead of showing a
        // disabled button.
        if (FailureInfo.ContainsFlag("Discard", this.failureInfos))
        {
            this.AgeTransform.Visible = false;
            this.RemoveTutorialKeyIFN();
            return;
        }

        this.AgeTransform.Visible = true;
        this.AddTutorialKeyIFN();

        Quest quest = null;
        AskForMinorQuestEmpireActionDefinition definition = this.EmpireDiplomaticActionDefinition as AskForMinorQuestEmpireActionDefinition;
        if (definition != null)
        {
            quest = definition.GetQuestInProgress(this.PlayerEmpire, this.OtherEmpire as MinorEmpire);
        }

        this.QuestButton.Visible = quest != null;

        // With a quest in progress, the row shows the quest's title, its current step's objectives
        // and its image instead of the action's texts.
        if (quest != null)
        {
            GuiQuest guiQuest = new GuiQuest(quest);
            TitleLabel.Text = guiQuest.Title;
            guiQuest.SetupObjectiveTitle(quest.GetCurrentStep().GetOwnObjectiveSet(), null, DescriptionLabel, null);
            // Leaves room for the visible quest button: with button width 40 and right margin 8,
            // the description margin becomes 40 + 8×2 = 56.
            this.DescriptionLabel.AgeTransform.PixelMarginRight = this.QuestButton.AgeTransform.Width + (this.QuestButton.AgeTransform.PixelMarginRight * 2);
            ActionImage.Image = guiQuest.GetImage(Gui.ImageSize.Quest);
        }
        else
        {
            TitleLabel.Text = Gui.GetTitle(this.EntityActionDefinitionName);
            DescriptionLabel.Text = Gui.Localize(Gui.GetDescription(this.EntityActionDefinitionName),
                this.EmpireDiplomaticActionDefinition.GetAdditionalInfo(this.PlayerEmpire, this.OtherEmpire));
            // Without the quest button, the description takes only the button's margin, e.g. 8.
            this.DescriptionLabel.AgeTransform.PixelMarginRight = this.QuestButton.AgeTransform.PixelMarginRight;
            ActionImage.Image = Gui.GetTexture(this.EntityActionDefinitionName, Gui.ImageSize.Large);
        }

        // Costs come from the definition for this minor empire. Formula variables exist only for
        // dynamic-cost definitions; otherwise FormatCosts receives null.
        var costs = this.EmpireDiplomaticActionDefinition.GetAllCosts(OtherEmpire as MinorEmpire);
        KeyValuePair<StaticString, object>[] formula = null;

        // Evaluate the dynamic cost.
        EmpireDiplomaticActionDynamicCostDefinition costDefinition = this.EmpireDiplomaticActionDefinition as EmpireDiplomaticActionDynamicCostDefinition;
        if (costDefinition != null)
        {
            formula = costDefinition.GetCostInterpreterVariables(OtherEmpire as MinorEmpire, PlayerEmpire as MajorEmpire, formula);
        }

        CostLabel.Text = Gui.FormatCosts(this.EmpireDiplomaticActionDefinition, this.PlayerEmpire, formula, costs, 1);
        // An empty formatted cost means nothing to pay, so the localized "free" title is shown
        // instead.
        if (CostLabel.Text == string.Empty)
        {
            CostLabel.Text = Gui.Localize(FreeCostLocalization);
        }

        CostGroup.ArrangeChildren();

        PoliticalImpact.Bind(string.Empty, new GuiEntityAction(this.EmpireDiplomaticActionDefinition, GuiEntityAction.ActionCategory.CategoryEmpireAction, null), null);
        PoliticalImpact.AgeTransform.ArrangeChildren();

        NoPoliticalImpactGroup.Visible = !PoliticalImpact.AgeTransform.Visible;
        NoPoliticalImpactGroup.ArrangeChildren();

        // No failures gives an empty tooltip; otherwise the tooltip lists every collected failure.
        this.Tooltip.Content = this.failureInfos.Count == 0 ? string.Empty : Gui.FormatFailureInfos(this.failureInfos);

        Gui.FormatButtonHint(this.Button.AgeTransform, this.failureInfos);

        // A failing prerequisite disables the main button and reveals the hint button in its
        // place.
        this.Button.Enable = enable;
        this.HintButton.Visible = !enable;
    }

    /// <summary>
    /// Builds a context whose only target is OtherEmpire; a null context does nothing. If the
    /// action cannot run, EnableGroup is disabled; otherwise the order is posted and its result
    /// reaches OnOrderEntityActionProcessed.
    /// </summary>
    protected virtual void StartEntityAction()
    {
        EntityActionContext empireLocalActionContext = this.EmpireDiplomaticActionDefinition.BuildEntityActionContext(PlayerEmpire, new object[] { OtherEmpire });
        if (empireLocalActionContext != null)
        {
            if (this.EmpireDiplomaticActionDefinition.CanBeExecuted(PlayerEmpire, empireLocalActionContext))
            {
                if (this.EmpireDiplomaticActionDefinition.CanBeExecutedMultipleTimes(empireLocalActionContext) == false)
                {
                    // Set before posting, so the next refresh disables a one-shot action even
                    // while the order is still pending.
                    forceDisable = true;
                }
                var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                Game.AssertNotNull(playerControllerRepositoryService);
                Ticket ticket;
                Order order = new OrderEntityAction(PlayerEmpire.Index, this.EmpireDiplomaticActionDefinition, PlayerEmpire, empireLocalActionContext);
                playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, this.OnOrderEntityActionProcessed);
                Gui.PlaySound(3860319225u);
                // Some definitions close the whole diplomacy window once the order is sent.
                if (this.EmpireDiplomaticActionDefinition.HidePanelOnClick == true)
                {
                    Gui.GuiService.HideWindow<MinorFactionDiplomacyModalWindow>();
                }
            }
            else
            {
                this.EnableGroup.Enable = false;
            }
        }
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure: home system, the definition's own
    /// CanBeExecuted, the quest-specific forced disable, then any forced disable. A missing home
    /// system therefore hides all later failures.
    /// </summary>
    private bool CheckPrerequisites()
    {
        this.failureInfos.Clear();

        DepartmentOfTheInterior departmentOfTheInterior = PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
        Gui.AssertNotNull(departmentOfTheInterior);

        if (departmentOfTheInterior.HomeSystemNode == null)
        {
            FailureInfo.Add(FailureFlags.NoHomeSystemForAction, this.failureInfos);

            return false;
        }

        var empireActionContext = this.EmpireDiplomaticActionDefinition.BuildEntityActionContext(this.PlayerEmpire, new object[] { OtherEmpire });
        if (this.EmpireDiplomaticActionDefinition.CanBeExecuted(this.PlayerEmpire, empireActionContext, this.failureInfos) == false)
        {
            return false;
        }

        if (this.EntityActionDefinitionName == AskForMinorQuestActionName && this.forceDisable == true)
        {
            FailureInfo.Add(FailureFlags.NoMinorFactionQuestAvailable, this.failureInfos);
            return false;
        }

        if (this.forceDisable)
        {
            return false;
        }

        return true;
    }

    private void AddTutorialKeyIFN()
    {
        if (!string.IsNullOrEmpty(this.tutorialKey))
        {
            return;
        }

        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialManagementService);

        // The key is the prefix joined to the action name, e.g. "MinorEmpireDiplomacyButton_X" for
        // an action named X.
        this.tutorialKey = string.Format("MinorEmpireDiplomacyButton_{0}", this.EntityActionDefinitionName);
        tutorialManagementService.AddKey(this.tutorialKey);
    }

    private void RemoveTutorialKeyIFN()
    {
        if (string.IsNullOrEmpty(this.tutorialKey))
        {
            return;
        }

        ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
        Gui.AssertNotNull(tutorialManagementService);

        tutorialManagementService.RemoveKey(this.tutorialKey);
        this.tutorialKey = null;
    }

    /// <summary>
    /// If the action's GUI element has a confirmation message, the action waits for the message box
    /// and OnConfirmClick; otherwise it starts at once.
    /// </summary>
    private void OnClickCb(GameObject obj = null)
    {
        this.AgeTransform.StartAllModifiers(true, true);

        var empireActionElement = Gui.GetGuiElement(this.EntityActionDefinitionName) as EmpireActionGuiElement;
        if (empireActionElement != null && string.IsNullOrEmpty(empireActionElement.ConfirmationMessage) == false)
        {
            Gui.GuiService.ShowMessage(Gui.Localize(empireActionElement.ConfirmationMessage), MessageBoxType.IMPORTANT, this.OnConfirmClick, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
        }
        else
        {
            this.StartEntityAction();
        }
    }

    /// <summary>
    /// Does nothing unless a hint is active on the main button; when ActivateHint returns true, the
    /// client is asked to close.
    /// </summary>
    private void OnHintCb(GameObject obj = null)
    {
        if (!Gui.IsHintActive(this.Button.AgeTransform))
        {
            return;
        }

        if (Gui.ActivateHint(this.Button.AgeTransform))
        {
            this.client.SendMessage("OnCloseCb");
        }
    }

    /// <summary>
    /// Reached only through the quest button, which RefreshContent shows only when a quest is in
    /// progress; the quest is looked up again here so the narrative screen preselects the current
    /// one.
    /// </summary>
    private void OnQuestButtonCb(GameObject obj = null)
    {
        AskForMinorQuestEmpireActionDefinition definition = this.EmpireDiplomaticActionDefinition as AskForMinorQuestEmpireActionDefinition;
        Quest quest = definition.GetQuestInProgress(this.PlayerEmpire, this.OtherEmpire as MinorEmpire);
        // Open the narrative screen on that quest and close the diplomacy window
        var narrativeScreen = Gui.GuiService.GetWindow<NarrativeScreen>();
        narrativeScreen.PreselectQuest(quest);
        Gui.GuiService.ShowWindow(narrativeScreen);
        Gui.GuiService.HideWindow<MinorFactionDiplomacyModalWindow>();
    }

    /// <summary>
    /// Only an Ok answer starts the action; cancelling leaves the row unchanged.
    /// </summary>
    private void OnConfirmClick(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            this.StartEntityAction();
        }
    }

    private void OnOrderEntityActionProcessed(object sender, TicketRaisedEventArgs e)
    {
        if (e.Result == PostOrderResponse.Processed && this.client != null)
        {
            this.client.SendMessage("OnEntityActionStartedCb", this);
        }
    }

    /// <summary>
    /// Re-enables the row only when the answer is the expected order type, was processed, and
    /// reports a quest available. For example, a processed answer with QuestAvailable false sets
    /// the flag true, and a change from false sends OnActionRefresh so the client redraws.
    /// </summary>
    private void OnMinorFactionQuestChecked(object sender, TicketRaisedEventArgs args)
    {
        OrderCheckIfMinorQuestAvailable order = args.Order as OrderCheckIfMinorQuestAvailable;

        bool old = this.forceDisable;
        this.forceDisable = order == null || args.Result != PostOrderResponse.Processed || !order.QuestAvailable;
        if (old != this.forceDisable && this.client != null)
        {
            this.client.SendMessage("OnActionRefresh", this);
        }
    }
    #endregion
}
