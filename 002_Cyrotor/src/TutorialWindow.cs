/*
 * Shows the player empire's active tutorial quest in TutorialPopupPanel and applies each tutorial
 * page's highlights and UI disablers. When the player empire changes, the window swaps its
 * DepartmentOfInternalAffairs, whose setter moves the quest journal subscriptions. Those journal
 * events and updates of the active quest all lead to UpdateDisplayedTutorial, which rebinds the
 * popup only when the active tutorial differs from the one already shown. Page changes reported by
 * the popup rebuild highlights and raise a page-opened event, and the visibility of other windows
 * is cached for layering the popup.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class TutorialWindow : GuiWindow
{
    /// <summary>
    /// This field is mandatory. The script will not work without it.
    /// </summary>
    public TutorialPopupPanel TutorialPopupPanel;

    /// <summary>
    /// This field is optional but highlighting will not work without it.
    /// </summary>
    public GuiHighlightManager HighlightManager;

    #region Public Properties
    /// <summary>
    /// The setter detaches the three journal handlers from the old department before attaching them
    /// to the new one, so events from a previous journal stop reaching this window; assigning the
    /// same department again removes and re-adds each handler, leaving one subscription.
    /// </summary>
    private DepartmentOfInternalAffairs privateDepartmentOfInternalAffairs;

    public DepartmentOfInternalAffairs DepartmentOfInternalAffairs
    {
        get
        {
            return this.privateDepartmentOfInternalAffairs;
        }
        set
        {
            if (this.privateDepartmentOfInternalAffairs != null)
            {
                this.privateDepartmentOfInternalAffairs.QuestJournal.ActiveQuestChange -= new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_ActiveQuestChange);
                this.privateDepartmentOfInternalAffairs.QuestJournal.JournalChange -= new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_JournalChange);
                this.privateDepartmentOfInternalAffairs.QuestJournal.QuestVisibilityChange -= new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_QuestVisibilityChange);
            }

            this.privateDepartmentOfInternalAffairs = value;

            if (this.privateDepartmentOfInternalAffairs != null)
            {
                this.privateDepartmentOfInternalAffairs.QuestJournal.ActiveQuestChange += new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_ActiveQuestChange);
                this.privateDepartmentOfInternalAffairs.QuestJournal.JournalChange += new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_JournalChange);
                this.privateDepartmentOfInternalAffairs.QuestJournal.QuestVisibilityChange += new EventHandler<QuestJournalChangeEventArgs>(this.QuestJournal_QuestVisibilityChange);
            }
        }
    }

    public Empire PlayerEmpire { get; private set; }

    public bool IsAnyScreenVisible { get; private set; }

    public bool IsAnyNotificationVisible { get; private set; }

    public bool IsAnyModalVisible { get; private set; }

    private Quest activeQuest;

    /// <summary>
    /// Follows the same pattern for the quest's OnQuestUpdated handler; UpdateDisplayedTutorial
    /// compares against the backing field and writes through this property, so the subscription
    /// follows the displayed quest.
    /// </summary>
    private Quest ActiveQuest
    {
        get
        {
            return this.activeQuest;
        }
        set
        {
            if (this.activeQuest != null)
            {
                this.activeQuest.OnQuestUpdated -= new Quest.QuestUpdated(this.Quest_OnQuestUpdated);
            }

            this.activeQuest = value;

            if (this.activeQuest != null)
            {
                this.activeQuest.OnQuestUpdated += new Quest.QuestUpdated(this.Quest_OnQuestUpdated);
            }
        }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// The three flags are cached even when hidden, so a later UpdateDisplayedTutorial layers the
    /// popup with current values; the highlight and popup updates run only while visible.
    /// </summary>
    public void UpdateVisibilityAccordingToOtherWindows(IGuiGameWindowService gameWindowService, bool visible)
    {
        this.Visible = visible;
        this.AgeTransform.Enable = this.Visible;

        this.IsAnyScreenVisible = gameWindowService.IsAnyScreenVisible;
        this.IsAnyNotificationVisible = gameWindowService.IsAnyNotificationVisible;
        this.IsAnyModalVisible = gameWindowService.IsAnyModalVisible;

        if (visible)
        {
            // @MODDERS : here is a point where any modder will find a hint about how update the GUI elements visibility according to other windows, in addition to calling Refresh() method.
            this.HighlightManager.UpdateHighlightsLayer(gameWindowService);
            this.TutorialPopupPanel.UpdateLayerAndVisibilityAccordingToOtherWindows(this.IsAnyScreenVisible, this.IsAnyNotificationVisible, this.IsAnyModalVisible);
        }
    }

    #endregion Public Methods

    #region Game Window

    /// <summary>
    /// The page-changed handler is attached after the popup loads, and Unload detaches it before
    /// unloading the popup, in the reverse order.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();

        this.TutorialPopupPanel.Load();
        this.TutorialPopupPanel.TutorialPageChanged += this.TutorialPopupPanel_OnTutorialPageChangedCb;
    }

    protected override void Unload()
    {
        this.TutorialPopupPanel.TutorialPageChanged -= this.TutorialPopupPanel_OnTutorialPageChangedCb;
        this.TutorialPopupPanel.Unload();

        this.HighlightManager.ClearHighlights(true, true);

        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        this.TutorialPopupPanel.Init();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.TutorialPopupPanel.Hide(true);

        this.UpdateDisplayedTutorial();

        this.Dirty = true;
    }

    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();

        this.HighlightManager.ClearHighlights(true, true);
        this.TutorialPopupPanel.Hide(true);
    }

    #endregion Game Window

    #region Private Methods

    /// <summary>
    /// There are four cases: a non-null tutorial different from activeQuest is bound and announced;
    /// the same tutorial changes nothing; no tutorial with a bound popup clears highlights, unbinds
    /// and drops ActiveQuest; no tutorial with an unbound popup changes nothing.
    /// DepartmentOfInternalAffairs must be set before this runs, as its journal is read without a
    /// null check.
    /// </summary>
    private void UpdateDisplayedTutorial()
    {
        Quest activeTutorial = this.DepartmentOfInternalAffairs.QuestJournal.ActiveTutorial;

        if (activeTutorial != null)
        {
            if (activeTutorial != this.activeQuest)
            {
                // ActiveQuest is set first because the event below reads activeQuest, and the
                // setter moves the update subscription to the new quest.
                this.ActiveQuest = activeTutorial;

                // Unbind before Bind releases the previous tutorial, then the popup is layered
                // using the cached visibility flags.
                this.TutorialPopupPanel.Unbind();
                this.TutorialPopupPanel.Bind(activeTutorial);
                this.TutorialPopupPanel.UpdateLayerAndVisibilityAccordingToOtherWindows(this.IsAnyScreenVisible, this.IsAnyNotificationVisible, this.IsAnyModalVisible);
                this.TutorialPopupPanel.Dirty = true;

                IEventService eventService = Services.GetService<IEventService>();
                if (eventService != null)
                {
                    eventService.Notify(new EventTutorial_DisplayedTutorialChanged(this.PlayerEmpire, this.activeQuest));
                }
            }
        }
        else if (this.TutorialPopupPanel.IsBound)
        {
            this.HighlightManager.ClearHighlights(true, false);
            this.TutorialPopupPanel.Unbind();
            this.ActiveQuest = null;
        }
    }

    /// <summary>
    /// The old department is detached before PlayerEmpire changes; a null empire leaves the window
    /// with no new department and no display refresh.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        if (this.PlayerEmpire != null)
        {
            this.DepartmentOfInternalAffairs = null;
        }

        this.PlayerEmpire = playerEmpire;

        if (this.PlayerEmpire != null)
        {
            this.DepartmentOfInternalAffairs = this.PlayerEmpire.GetAgency<DepartmentOfInternalAffairs>();
            this.UpdateDisplayedTutorial();
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Any change of active quest re-evaluates, without filtering by definition type.
    /// </summary>
    private void QuestJournal_ActiveQuestChange(object sender, QuestJournalChangeEventArgs e)
    {
        this.UpdateDisplayedTutorial();
    }

    /// <summary>
    /// Only journal changes about tutorial quests trigger an update; other quest kinds are ignored,
    /// as in the visibility handler below.
    /// </summary>
    private void QuestJournal_JournalChange(object sender, QuestJournalChangeEventArgs e)
    {
        // @MODDERS : to respond relevantly to a edited tutorial at runtime, some modder will need to update the display according to QuestJournal_JournalChange and or QuestJournal_QuestVisibilityChange events.
        if (e.Quest.QuestDefinition is TutorialDefinition)
        {
            this.UpdateDisplayedTutorial();
        }
    }

    private void QuestJournal_QuestVisibilityChange(object sender, QuestJournalChangeEventArgs e)
    {
        if (e.Quest.QuestDefinition is TutorialDefinition)
        {
            this.UpdateDisplayedTutorial();
        }
    }

    private void Quest_OnQuestUpdated(Quest quest)
    {
        this.UpdateDisplayedTutorial();
    }

    /// <summary>
    /// Highlights from the previous page are always cleared, even when newPage is null; only a
    /// non-null page sets lane highlighting, creates its highlights for activeQuest, applies
    /// disablers and raises the page-opened event.
    /// </summary>
    private void TutorialPopupPanel_OnTutorialPageChangedCb(int pageIndex, TutorialGuiElement.TutorialPage newPage)
    {
        this.HighlightManager.ClearHighlights(false, false);
        if (newPage != null)
        {
            // @MODDERS : A TutorialPage element contains Highlights, Disablers, HighlightLanes bool, and a TrackedDefinition AnchorData to navigate around or trigger events.
            this.HighlightManager.AreLanesHighlighted = newPage.HighlightLanes;

            if (newPage.Highlights != null)
            {
                this.HighlightManager.CreateHighlights(this.activeQuest, newPage.Highlights);
            }
            if (newPage.Disablers != null)
            {
                ITutorialGuiDisabler tutorialGuiDisabler = Services.GetService<ITutorialGuiDisabler>();
                Gui.Assert(!(tutorialGuiDisabler == null));
                // Each disabler sets its DisabledKey to its Disable flag; keys not listed on this
                // page keep whatever state earlier pages gave them.
                for (int i = 0; i < newPage.Disablers.Length; i++)
                {
                    TutorialGuiElement.Disabler disabler = newPage.Disablers[i];
                    tutorialGuiDisabler.UpdateDisabledKey(disabler.DisabledKey, disabler.Disable);
                }
            }

            IEventService es = Services.GetService<IEventService>();
            if (es != null)
            {
                // The event takes its empire from Gui.PlayerEmpire and the quest through
                // ActiveQuest, with the page index as given by the popup.
                es.Notify(new EventTutorialPageOpened(Gui.PlayerEmpire, ActiveQuest, pageIndex));
            }
        }
    }

    #endregion
}
