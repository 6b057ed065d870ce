/*
 * Shows, as a node on the technology view, the deed (a quest) that a technology stage holds for an
 * empire. Bind resolves the GuiEmpire, finds the deed through the stage, binds the zoom observers
 * and subscribes to quest-database reloads and cursor changes; Unbind removes all of these.
 * SetTrackedDeed manages update subscriptions on the deed and on every quest sharing its instance
 * id, and keeps their GUIDs in questGuids, which FindWinningEmpire also scans. Refresh runs again
 * on those updates and picks the background, image, rewards, highlight, progress sector and
 * tooltip. It bases this on the deed state, on whether this empire has researched the stage, and
 * on whether any major empire has.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using UnityEngine;

public class DeedItem2 : GuiBehaviour
{
    /// <summary>
    /// Used to inform users of objectives they cannot fulfill and rewards they cannot obtain
    /// </summary>
    public static readonly StaticString DeedUninitialized = "%DeedItemUninitializedDescription";

    public static readonly int MaxShownRewards = 2;

    //displaying gui
    public AgePrimitiveImage DeedBackground;
    public AgeModifierSet HighlightBackground;        // Associated with a ZoomController
    public AgeTransform MinimizedGroup;
    public AgeTransform DetailedGroup;
    public AgeTooltip Tooltip;
    public AgePrimitiveImage MinimalDeedImage;        // Image visible when the deed is too small
    public AgePrimitiveImage DeedImage;
    public AgePrimitiveImage DeedWon;
    public AgePrimitiveSector ProgressionTrack;
    public DeedRewardItem[] Rewards;
    public AgeTransform OtherWinningFactionGroup;
    public AgePrimitiveImage OtherWinningFactionLogo;

    // GOD
    public AgeControlButton GodButton;

    //zoom related fields
    private GuiValueObserverMultiplier zoomMultiplier;     // For all the deed main content

    //data fields
    private GuiEmpire empire;
    private GuiTechnologyStage guiTechnologyStage;
    private Quest deed;
    private GuiDeed guiDeed;

    /// <summary>
    /// A latch: once it becomes true it stays true until SetTrackedDeed resets it for a new deed.
    /// </summary>
    private bool isDeedVisible;

    /// <summary>
    /// Is filled with the guids of all quests sharing the tracked deed's instance, so that we know if the deed has to be refreshed.
    /// </summary>
    private HashSet<GameEntityGUID> questGuids = new HashSet<GameEntityGUID>();
    /// <summary>
    /// Weak references, fetched again through the properties below whenever they are null or no
    /// longer alive.
    /// </summary>
    private Cyrotor.WeakReference<IQuestRepositoryService> questRepoService;
    private Cyrotor.WeakReference<IQuestManagementService> questManagementService;

    // Kept in a class field to avoid recreating it every refresh.
    private List<IDroppable> rewards = new List<IDroppable>();

    public bool IsBound
    {
        get
        {
            return empire != null && guiTechnologyStage != null;
        }
    }

    private IQuestRepositoryService QuestRepositoryService
    {
        get
        {
            // Fetches the service again when the cached reference is missing or dead, and asserts
            // that the new one is alive.
            if (questRepoService == null || !questRepoService.IsAlive)
            {
                questRepoService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IQuestRepositoryService>();
                Gui.AssertNotNull(questRepoService);
                Gui.Assert(questRepoService.IsAlive);
            }
            return questRepoService.Target;
        }
    }

    private IQuestManagementService QuestManagementService
    {
        get
        {
            if (questManagementService == null || !questManagementService.IsAlive)
            {
                questManagementService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IQuestManagementService>();
                Gui.AssertNotNull(questManagementService);
                Gui.Assert(questManagementService.IsAlive);
            }
            return questManagementService.Target;
        }
    }

    /// <summary>
    /// The empire and the stage are set before FindTrackedDeed because IsBound checks both;
    /// otherwise no deed would be tracked.
    /// </summary>
    public void Bind(GuiTechnologyStage guiTechnoStage, GuiValueController zoomController, Empire empire)
    {
        this.empire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);

        this.guiTechnologyStage = guiTechnoStage;

        FindTrackedDeed();

        //bind the zoom controllers
        zoomMultiplier.Bind(zoomController);
        this.MinimizedGroup.GetComponent<GuiValueObserverBlender>().Bind(zoomController);
        this.DetailedGroup.GetComponent<GuiValueObserverBlender>().Bind(zoomController);
        this.HighlightBackground.GetComponent<GuiValueObserverMultiplier>().Bind(zoomController);

        // Removed again in Unbind; a reload drops the tracked deed, and a later Refresh looks it
        // up again.
        QuestManagementService.DatabaseReloaded += QuestMgmt_Reload;

        ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
        cursorService.CursorChanged += CursorService_CursorChanged;

        GodButton.Enable = GodGalaxyCursor.IsGuiInGodMode();
    }

    /// <summary>
    /// SetTrackedDeed(null) runs before the stage is cleared, so the old deed's subscriptions are
    /// removed while the services are still reached through the properties.
    /// </summary>
    public void Unbind()
    {
        this.AgeTransform.Visible = false;

        ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.View.ICursorService>();
        cursorService.CursorChanged -= CursorService_CursorChanged;

        QuestManagementService.DatabaseReloaded -= QuestMgmt_Reload;

        this.HighlightBackground.GetComponent<GuiValueObserverMultiplier>().Unbind();
        this.MinimizedGroup.GetComponent<GuiValueObserverBlender>().Unbind();
        this.DetailedGroup.GetComponent<GuiValueObserverBlender>().Unbind();
        this.zoomMultiplier.Unbind();

        SetTrackedDeed(null);
        this.guiTechnologyStage = null;
    }

    /// <summary>
    /// The item occupies a 16 × 16 normalized box centered on the point, scaled by the zoom.
    /// Example: x = 100 and y = 50 give a box whose corner is at 92, 42.
    /// </summary>
    public void SetPosition(float x, float y)
    {
        zoomMultiplier.MultiplyX = true;
        zoomMultiplier.MultiplyY = true;
        zoomMultiplier.MultiplyWidth = true;
        zoomMultiplier.NormalizedWidth = 16;
        zoomMultiplier.MultiplyHeight = true;
        zoomMultiplier.NormalizedHeight = 16;
        zoomMultiplier.NormalizedX = x - 8;
        zoomMultiplier.NormalizedY = y - 8;
    }

    /// <summary>
    /// If the item is bound but has no deed, it tries again to find one. Each visible state ends in
    /// an early return; every other case reaches the NotAvailable look at the bottom.
    /// </summary>
    public void Refresh()
    {
        if (IsBound && deed == null)
        {
            FindTrackedDeed();
        }

        SetupTooltipContent();

        AgeTransform.Visible = deed != null;
        if (!AgeTransform.Visible)
        {
            return;
        }

        RefreshRewards();
        RefreshHighlight();
        RefreshProgressionTrack();

        if (guiDeed.QuestGuiElement == null)
        {
            Gui.LogError("Missing QuestGuiElement for deed " + guiDeed.Name);
        }

        // An InProgress deed whose stage this empire has not researched, any other state, and a
        // deed that is not visible all fall through to the NotAvailable look.
        if (IsDeedVisible())
        {
            switch (deed.State)
            {
                case QuestState.InProgress:
                    {
                        if (IsDeedAvailable())
                        {
                            DeedBackground.TintColor = Gui.GetColor(TechnologyItem2.TechnologyStateBackgroundPrefix + ScienceConstructibleElement.State.Available, false);
                            DeedImage.Image = guiDeed.GetImage(Gui.ImageSize.Medium);
                            MinimalDeedImage.TintColor = Gui.GetColor(TechnologyItem2.TechnologyStateIconPrefix + ScienceConstructibleElement.State.Available, false);

                            DeedWon.Visible = false;
                            OtherWinningFactionGroup.Visible = false;
                            return;
                        }

                        break;
                    }
                case QuestState.Completed:
                    {
                        DeedBackground.TintColor = Gui.GetColor(TechnologyItem2.TechnologyStateBackgroundPrefix + ScienceConstructibleElement.State.Researched, false);
                        DeedImage.Image = Gui.GetTexture(this.guiDeed.QuestGuiElement, Gui.ImageSize.Medium);
                        MinimalDeedImage.TintColor = Gui.GetColor(TechnologyItem2.TechnologyStateIconPrefix + ScienceConstructibleElement.State.Researched, false);

                        DeedWon.Visible = true;
                        OtherWinningFactionGroup.Visible = false;
                        return;
                    }
                case QuestState.Failed:
                    {
                        DeedBackground.TintColor = Gui.GetColor(TechnologyItem2.TechnologyStateBackgroundPrefix + ScienceConstructibleElement.State.Disabled, false);
                        DeedImage.Image = Gui.GetTexture(this.guiDeed.QuestGuiElement, Gui.ImageSize.MediumInverted);
                        MinimalDeedImage.TintColor = Gui.GetColor(TechnologyItem2.TechnologyStateIconPrefix + ScienceConstructibleElement.State.Disabled, false);

                        DeedWon.Visible = false;

                        // A failed deed shows the logo of the empire that completed a quest
                        // sharing its instance; if no such quest is found, the logo is hidden.
                        OtherWinningFactionGroup.Visible = true;
                        GuiEmpire winningEmpire = FindWinningEmpire();
                        if (winningEmpire != null)
                        {
                            OtherWinningFactionLogo.Texture = winningEmpire.GetImageTexture(Gui.ImageSize.Small, Gui.PlayerEmpire);
                            OtherWinningFactionLogo.TintColor = winningEmpire.Color;
                        }
                        else
                        {
                            OtherWinningFactionLogo.Visible = false;
                        }
                        return;
                    }
            }
        }

        // Fallback look for a deed that cannot be pursued yet; the highlight animation is hidden
        // as well.
        DeedBackground.TintColor = Gui.GetColor(TechnologyItem2.TechnologyStateBackgroundPrefix + ScienceConstructibleElement.State.NotAvailable, false);
        DeedImage.Image = Gui.GetTexture(this.guiDeed.QuestGuiElement, Gui.ImageSize.MediumInverted);
        MinimalDeedImage.TintColor = Gui.GetColor(TechnologyItem2.TechnologyStateIconPrefix + ScienceConstructibleElement.State.NotAvailable, false);

        DeedWon.Visible = false;
        OtherWinningFactionGroup.Visible = false;
        HighlightBackground.AgeTransform.Visible = false;
    }

    protected override void Awake()
    {
        base.Awake();
        this.zoomMultiplier = base.GetComponent<GuiValueObserverMultiplier>();
    }

    /// <summary>
    /// The sector shows only when this empire has researched the stage and progress is above
    /// float.Epsilon. It spans from MinAngle to MinAngle plus 360 × progress; for example, 0.25
    /// gives 90 degrees.
    /// </summary>
    private void RefreshProgressionTrack()
    {
        ProgressionTrack.AgeTransform.Visible = IsDeedAvailable();
        if (ProgressionTrack.AgeTransform.Visible)
        {
            float progression = ComputeProgression();

            ProgressionTrack.AgeTransform.Visible = progression > float.Epsilon;
            if (ProgressionTrack.AgeTransform.Visible)
            {
                ProgressionTrack.MaxAngle = ProgressionTrack.MinAngle + (360f * progression);
                ProgressionTrack.TintColor = empire.Color;
            }
        }
    }

    /// <summary>
    /// The tooltip is released first. When guiDeed is null it stays empty; otherwise it shows the
    /// deed's own tooltip if the stage is researched or the deed failed, and the localized
    /// uninitialized text in any other case.
    /// </summary>
    private void SetupTooltipContent()
    {
        this.Tooltip.ReleaseData();
        if (this.guiDeed != null)
        {
            if (IsDeedAvailable() || this.deed.State == QuestState.Failed)
            {
                Tooltip.Class = this.guiDeed.TooltipClass;
                Tooltip.Target = this.guiDeed;
                Tooltip.Anchor = null;
                Tooltip.AnchorMode = AgeTooltipAnchorMode.AtMousePosition;
            }
            else
            {
                Tooltip.Class = "Simple";
                Tooltip.Content = Gui.Localize(DeedUninitialized);
                Tooltip.Anchor = null;
                Tooltip.AnchorMode = AgeTooltipAnchorMode.AutoPosition;
            }
        }
    }

    /// <summary>
    /// Returns a progression ratio between 0 and 1.
    /// </summary>
    /// <returns>a float value </returns>
    private float ComputeProgression()
    {
        if (deed.State == QuestState.Completed)
        {
            return 1f;
        }
        else
        {
            QuestProgressionRange progression = deed.GetCurrentStep().ObjectiveSets[0].Objectives[0].Progression;

            float value = 0f;
            if (progression.TryGetProgressRatio(Gui.PlayerEmpire.Index, out value))
                return value;
        }

        return 0f;
    }

    /// <summary>
    /// When the item is not bound it tracks null, which also hides the item.
    /// </summary>
    private void FindTrackedDeed()
    {
        Quest deed = null;

        if (IsBound)
        {
            deed = guiTechnologyStage.GetDeed(this.empire.Empire);
        }

        SetTrackedDeed(deed);
        this.AgeTransform.Visible = deed != null;
    }

    /// <summary>
    /// Removes the handlers from the old deed, from each tracked GUID still found in the
    /// repository, and from the repository change event. It then subscribes to the new deed and to
    /// every quest sharing its instance id, and builds a new GuiDeed.
    /// </summary>
    private void SetTrackedDeed(Quest deed)
    {
        if (this.deed != null)
        {
            this.deed.OnQuestUpdated -= Deed_OnQuestUpdate;

            foreach (GameEntityGUID questGuid in questGuids)
            {
                Quest quest = null;
                if (QuestRepositoryService.TryGetValue(questGuid, out quest))
                {
                    quest.OnQuestUpdated -= Deed_OnQuestUpdate;
                }
            }

            questGuids.Clear();

            QuestRepositoryService.QuestRepositoryChange -= QuestMgmtService_OnQuestRepositoryChanged;

            guiDeed = null;
        }
        this.deed = deed;
        // Resets the visibility latch so it is worked out again for the new deed.
        this.isDeedVisible = false;
        if (this.deed != null)
        {
            this.deed.OnQuestUpdated += Deed_OnQuestUpdate;

            List<Quest> quests = QuestManagementService.GetQuestsByInstanceId(this.deed.QuestInstanceID);
            if (quests != null)
            {
                for (int questIndex = 0; questIndex < quests.Count; ++questIndex)
                {
                    quests[questIndex].OnQuestUpdated += Deed_OnQuestUpdate;
                    questGuids.Add(quests[questIndex].GUID);
                }
            }

            // Catches quests that are added later to the same deed; see the handler below.
            QuestRepositoryService.QuestRepositoryChange += QuestMgmtService_OnQuestRepositoryChanged;

            guiDeed = new GuiDeed(this.deed, guiTechnologyStage);
        }
    }

    /// <summary>
    /// Rewards appear only when the stage is researched and the deed has not failed; every slot
    /// beyond the shown count is hidden. Example: with 3 rewards and 2 slots, 2 are bound and a
    /// warning reports 1 skipped.
    /// </summary>
    private void RefreshRewards()
    {
        int shownRewardCount = 0;
        if (IsDeedAvailable())
        {
            // An InProgress deed previews its rewards; in any other state the owned rewards are
            // looked up.
            QuestReward.State expectedRewardState = deed.State == QuestState.InProgress ? QuestReward.State.Preview : QuestReward.State.Owned;

            QuestStep currentStep = deed.GetCurrentStep();
            QuestObjectiveSet ownObjectiveSet = currentStep.GetOwnObjectiveSet();

            // Fills the reused rewards list field from the current step's own objective set.
            guiDeed.FindDroppables(rewards, ownObjectiveSet, expectedRewardState);

            if (deed.State != QuestState.Failed && rewards.Count > 0)
            {
                shownRewardCount = Mathf.Min(Rewards.Length, rewards.Count);
                for (int rewardIndex = 0; rewardIndex < shownRewardCount; ++rewardIndex)
                {
                    Rewards[rewardIndex].Bind(rewards[rewardIndex]);
                    Rewards[rewardIndex].AgeTransform.Visible = true;
                }

                if (Rewards.Length < rewards.Count)
                {
                    Gui.LogWarning("DeedItem cannot display more than 2 rewards. Skipping the {0} left.", rewards.Count - Rewards.Length);
                }
            }
        }
        for (int rewardIndex = shownRewardCount; rewardIndex < Rewards.Length; ++rewardIndex)
        {
            Rewards[rewardIndex].AgeTransform.Visible = false;
        }
    }

    private void RefreshHighlight()
    {
        // Starts the modifiers only when they are not already running, so repeated refreshes do
        // not restart the animation. Each item gets a random start delay of 0 to 5 seconds, so the
        // items do not pulse together.
        if (IsDeedAvailable() && deed.State == QuestState.InProgress)
        {
            if (!HighlightBackground.ModifiersRunning)
            {
                HighlightBackground.StartModifiers(true);
                HighlightBackground.AgeTransform.Visible = true;
                for (int index = 0; index < HighlightBackground.ModifierItems.Length; ++index)
                {
                    HighlightBackground.ModifierItems[index].StartDelay = Random.value * 5f;
                }
            }
        }
        else
        {
            HighlightBackground.ResetModifiers(true, true);
            HighlightBackground.AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// True when this empire's science department has researched the stage definition.
    /// </summary>
    private bool IsDeedAvailable()
    {
        DepartmentOfScience department = empire.Empire.GetAgency<DepartmentOfScience>();
        return guiTechnologyStage.TechnologyStageDefinition.IsResearched(department.ResearchSimulationObjectWrapper);
    }

    /// <summary>
    /// Indicates if this deed is visible. A deed is visible once it is available to the player, or once any major empire
    /// has researched its technology stage, or while in god mode.
    /// </summary>
    /// <returns>true if the deed is visible</returns>
    private bool IsDeedVisible()
    {
        // Once set, the latch skips the research checks on later calls.
        if (!isDeedVisible)
        {
            isDeedVisible = IsDeedAvailable();
        }

        if (!isDeedVisible && guiTechnologyStage != null)
        {
            foreach (MajorEmpire majorEmpire in Gui.Game.EnumerableMajorEmpires)
            {
                DepartmentOfScience majorEmpireScience = majorEmpire.GetAgency<DepartmentOfScience>();
                if (majorEmpireScience == null)
                {
                    continue;
                }
                if (majorEmpireScience.GetTechnologyState(guiTechnologyStage.TechnologyStageDefinition) == ScienceConstructibleElement.State.Researched)
                {
                    isDeedVisible = true;
                    break;
                }
            }
        }

        // God mode forces visibility without setting the latch.
        return GodGalaxyCursor.IsGuiInGodMode() || isDeedVisible;
    }

    /// <summary>
    /// Returns the empire of the first completed quest found while enumerating the tracked GUIDs,
    /// or null when none has completed.
    /// </summary>
    private GuiEmpire FindWinningEmpire()
    {
        foreach (GameEntityGUID guid in questGuids)
        {
            Quest quest = null;
            if (QuestRepositoryService.TryGetValue(guid, out quest) && quest.State == QuestState.Completed)
            {
                return Gui.GuiWrapperProviderService.GetGuiEmpire(quest.EmpireIndex);
            }
        }

        return null;
    }

    /// <summary>
    /// Any update to the deed or to a quest sharing its instance triggers a full Refresh.
    /// </summary>
    private void Deed_OnQuestUpdate(Quest deed)
    {
        Refresh();
    }

    /// <summary>
    /// Only additions are handled. A new quest is tracked when its name matches the tracked deed's
    /// name and its GUID is not yet in the set. This handler is subscribed only while a deed is
    /// tracked.
    /// </summary>
    private void QuestMgmtService_OnQuestRepositoryChanged(object sender, QuestRepositoryChangeEventArgs args)
    {
        if (args.Action == QuestRepositoryChangeAction.Add)
        {
            if (!questGuids.Contains(args.QuestGUID))
            {
                Quest quest = null;
                if (QuestRepositoryService.TryGetValue(args.QuestGUID, out quest) && quest.Name == deed.Name)
                {
                    quest.OnQuestUpdated += Deed_OnQuestUpdate;
                    questGuids.Add(args.QuestGUID);
                }
            }
        }
    }

    private void QuestMgmt_Reload()
    {
        SetTrackedDeed(null);
    }

    private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
    {
        GodButton.Enable = GodGalaxyCursor.IsGuiInGodMode();
    }

    /// <summary>
    /// Holding left shift sends -1, so the deed completes with no winner; otherwise the local
    /// player wins. The order is posted to the server.
    /// </summary>
    private void OnGodButtonClicked(GameObject sender)
    {
        if (deed != null && GodGalaxyCursor.IsGuiInGodMode())
        {
            const int typeOfCompletion = -1;   // -1 to force
            int empireWinningIndex = Input.GetKey(KeyCode.LeftShift) ?
                typeOfCompletion :             // (means neither, so nobody will win)
                Gui.PlayerEmpire.Index;        // local player
            OrderForceQuestCompletion order = new OrderForceQuestCompletion(deed.QuestInstanceID, empireWinningIndex, true);
            Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
        }
    }
}
