/*
 * Builds the body of the popup shown when a quest ends, whether it was completed or failed.
 * OnBeginShow runs the base show first, which creates GuiQuest from the notification. It then sets
 * the status title and calls SetupPanel. SetupPanel clears every binding and binds lore,
 * objective, rewards and outcome according to the quest type and whether it was won. It finishes
 * by re-laying out the description. After that, ShowMetaplotMovieIFN may open a cutscene over the
 * window. Load and Unload add and remove the objective title's show-location handler as a pair.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Application = UnityEngine.Application;

#endregion

public class QuestCompletedNotificationWindow : QuestNotificationWindow
{
    /// <summary>
    /// Localization for message when an empire wins a quest and the current player has already won it
    /// </summary>
    public static readonly StaticString EmpireHaveWonBeforeYouLocalization = "%NotificationQuestCompletedEmpireHaveWonBeforeYou";

    /// <summary>
    /// Localization for message when an team wins a quest and the team of the current player has already won it
    /// </summary>
    public static readonly StaticString TeamHaveWonBeforeYouLocalization = "%NotificationQuestCompletedTeamHaveWonBeforeYou";

    public static readonly StaticString NotEnoughParticipationLocalization = "%NotificationQuestCompletedNotEnoughParticipation";

    public AgeTransform DescriptionGroup;

    public AgeTransform DescriptionContentTable;

    public QuestLoreGroup QuestLoreGroup;

    public AgeTransform StatusContentGroup;

    public AgePrimitiveLabel StatusTitle;

    public QuestObjectiveTitle ObjectiveTitle;

    public AgeTransform OutcomeTitleGroup;

    public AgePrimitiveLabel OutcomeDescriptionLabel;

    public QuestPodiumTable PodiumTable;

    public QuestRewardsTable RewardsTable;

    #region Fields

    private NotificationQuestCompleted notificationQuestCompleted;

    /// <summary>
    /// Lower bound on the rewards block height used by AdjustRewardSize, before the margins are
    /// added.
    /// </summary>
    private readonly float minimalRewardHeight = 58f;

    #endregion

    #region Methods

    protected override System.Collections.IEnumerator Load()
    {
        // The base load must finish before the handlers and visibility flags below are set.
        yield return base.Load();

        ObjectiveTitle.ShowLocationClicked += this.OnShowLocationCb;
        // Set once at load, so every later ArrangeChildren call in AdjustContentSize runs with
        // strict visibility on.
        DescriptionGroup.StrictVisibility = true;
        DescriptionContentTable.StrictVisibility = true;
    }

    protected override void Unload()
    {
        // Removes the handler added in Load, so a reloaded window does not fire it twice.
        ObjectiveTitle.ShowLocationClicked -= this.OnShowLocationCb;

        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        // The base call must come first: it assigns GuiQuest, which every line below reads.
        base.OnBeginShow(instant);

        // Parse notification
        notificationQuestCompleted = this.GuiNotification as NotificationQuestCompleted;
        Gui.AssertNotNull(notificationQuestCompleted);

        // Get current step
        QuestStep step = this.GuiQuest.Quest.GetCurrentStep();
        Gui.AssertNotNull(step);

        // States other than Completed and Failed leave StatusTitle with whatever text it already
        // had.
        switch (this.GuiQuest.Quest.State)
        {
            case QuestState.Completed:
                StatusTitle.Text = "%NotificationQuestCompletedObjectiveTitle";
                break;
            case QuestState.Failed:
                StatusTitle.Text = "%NotificationQuestFailedObjectiveTitle";
                break;
            default:
                break;
        }

        // SetupPanel reads notificationQuestCompleted, so the cast above must come first.
        this.SetupPanel();
        this.ShowMetaplotMovieIFN();
    }

    private void SetupPanel()
    {
        // Clear bindings
        this.UnbindAll();

        // Get current step
        QuestObjectiveSet objectiveSet = this.GuiQuest.Quest.GetCurrentStep().GetOwnObjectiveSet();
        QuestType questType = this.GuiQuest.Quest.GetQuestType();
        QuestState state = this.GuiQuest.Quest.State;
        // Any state other than Completed counts as a loss here, and the rewards are drawn at 25%
        // opacity.
        bool isWin = state == QuestState.Completed;

        // Title and description
        this.QuestLoreGroup.SetLore(this.notificationQuestCompleted.GuiQuest, objectiveSet, this.FirstShow);

        // Objective/Step
        this.ObjectiveTitle.Bind(this.GuiQuest, objectiveSet, false);

        // Rewards
        this.RewardsTable.AgeTransform.Alpha = isWin ? 1f : 0.25f;
        // Solo always lists owned rewards. A Competitive loss names the winning empire, and a
        // Cooperative loss adds nothing. A Coopetitive loss names the winning team. When
        // RewardsTable.Bind returns false on a cooperative or coopetitive win, the label reports
        // too little participation.
        switch (questType)
        {
            case QuestType.Solo:
                // Show rewards
                this.RewardsTable.Bind(this.GuiQuest, objectiveSet, QuestReward.State.Owned, true, false);
                break;
            case QuestType.Competitive:
                if (isWin)
                {
                    RewardsTable.Bind(this.GuiQuest, objectiveSet, QuestReward.State.Owned, true, false);
                }
                else
                {
                    this.OutcomeDescriptionLabel.Visible = true;
                    this.OutcomeDescriptionLabel.Text = Gui.Localize(EmpireHaveWonBeforeYouLocalization, this.GuiQuest.GetLocalizedWinners(true));
                }

                break;
            case QuestType.Cooperative:
                if (isWin)
                {
                    this.PodiumTable.Bind(this.GuiQuest, objectiveSet, false, false);
                    if (!RewardsTable.Bind(this.GuiQuest, objectiveSet, QuestReward.State.Owned, true, false))
                    {
                        this.OutcomeDescriptionLabel.Text = Gui.Localize(NotEnoughParticipationLocalization);
                        this.OutcomeDescriptionLabel.Visible = true;
                    }
                }

                break;
            case QuestType.Coopetitive:
                if (isWin)
                {
                    this.PodiumTable.Bind(this.GuiQuest, objectiveSet, false, false);
                    if (!RewardsTable.Bind(this.GuiQuest, objectiveSet, QuestReward.State.Owned, true, false))
                    {
                        this.OutcomeDescriptionLabel.Text = Gui.Localize(NotEnoughParticipationLocalization);
                        this.OutcomeDescriptionLabel.Visible = true;
                    }
                }
                else
                {
                    this.OutcomeDescriptionLabel.Text = Gui.Localize(TeamHaveWonBeforeYouLocalization, this.GuiQuest.GetLocalizedWinners(true));
                    this.OutcomeDescriptionLabel.Visible = true;
                }

                break;
        }

        // The outcome header shows only when something sits under it: the outcome label or the
        // podium table.
        this.OutcomeTitleGroup.Visible = this.OutcomeDescriptionLabel.Visible || this.PodiumTable.AgeTransform.Visible;

        // Must run after every Bind above, because it measures the rewards table those calls
        // filled.
        this.AdjustContentSize();
    }

    private void AdjustContentSize()
    {
        this.AdjustRewardSize();

        // The inner table is arranged before its parent group, so the group lays out the table's
        // new size.
        this.DescriptionContentTable.ArrangeChildren();
        this.DescriptionGroup.ArrangeChildren();
    }

    private void AdjustRewardSize()
    {
        if (this.RewardsTable.AgeTransform.Visible)
        {
            // Example: table height 40 with top margin 5 gives max(58, 40) + 2 × 5 = 68. The same
            // top margin is added once for the top and once for the bottom.
            this.RewardsTable.AgeTransform.Height = Mathf.Max(this.minimalRewardHeight, this.RewardsTable.RewardsTable.Height) + (2 * this.RewardsTable.RewardsTable.PixelMarginTop);
        }
    }

    private void UnbindAll()
    {
        this.ObjectiveTitle.Unbind();
        this.OutcomeDescriptionLabel.Text = string.Empty;
        this.OutcomeDescriptionLabel.Visible = false;
        this.PodiumTable.Unbind();
        this.RewardsTable.Unbind();
    }

    private void ShowMetaplotMovieIFN()
    {
        GuiElementMovieCollection movieCollection = this.GuiNotification.GuiElement.Movies;
        // Each of the early returns below ends the method without a movie: no movie collection, a
        // notification that asks for no video, an unfinished metaplot, no cutscene window, or no
        // file on disk.
        if (movieCollection == null)
        {
            return;
        }

        if (!this.notificationQuestCompleted.ShouldShowVideo())
        {
            return;
        }

        Quest.MetaplotState state;
        bool enterancePortalOn;
        Quest.FindMetaplotState(Gui.PlayerEmpire, out state, out enterancePortalOn);

        if (state == Quest.MetaplotState.Unfinished)
        {
            return;
        }

        // LostBack selects the MetaplotLostBack movie. Every other finished state selects
        // MetaplotLostNotBack.
        bool isBackToMetaplot = state == Quest.MetaplotState.LostBack;

        // Check if the file exist
        string movieFilename = System.IO.Path.Combine(Application.streamingAssetsPath, movieCollection[isBackToMetaplot ? Gui.MovieType.MetaplotLostBack : Gui.MovieType.MetaplotLostNotBack]);

        // Play movie
        CutsceneModalWindow cutsceneModalWindow = Gui.GuiService.GetWindow<CutsceneModalWindow>(true);
        if (cutsceneModalWindow == null || !System.IO.File.Exists(movieFilename))
        {
            return;
        }

        // The add happens only once playback is certain. RemoveCursorKeyVideo is handed to
        // ShowWindow as the callback that pairs with it.
        CutsceneModalWindow.AddCursorKeyVideo();
        cutsceneModalWindow.ShowWindow(movieFilename, CutsceneModalWindow.RemoveCursorKeyVideo, true);
    }

    private void OnShowLocationCb()
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
    }

    #endregion
}
