/*
 * Drives the pre-battle setup window. On show it takes the battle-setup notification from
 * GuiNotification and binds the left panels to the player's encounter group and the right panels
 * to the enemy group. It also subscribes to the encounter's auto-start event, to every group's
 * setup-modified event and to the notification's BattleStarted event. Setup changes only set
 * Dirty, and Refresh then redraws the title, panels, power gauge, arena, selected play card and
 * ready state in one pass. The play arrows cycle the player's chosen play through AvailablePlays,
 * while start, retreat and auto-start unhook the setup listeners before handing off to the
 * notification. Once the player's setup is validated or the battle has started, RefreshReadyState
 * locks most controls.
 */
#region using declarations

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class BattleSetupNotificationWindow : BattleCommonNotificationWindow
{
    #region Fields
    /// <summary>
    /// Registry key under which OnSwitchWatchBattleCb stores the watch-battle toggle state.
    /// </summary>
    public static readonly StaticString WatchSpaceBattleToggleRegistryPath = "UserOptions/WatchSpaceBattleToggle";

    /// <summary>
    /// Confirmation message keys chosen by OnRetreatCb; when none of them applies, the retreat goes
    /// ahead without a message box.
    /// </summary>
    private static readonly StaticString NoRetreatPossibleLocalizationKey = "%NotificationBattleSetupNoRetreatPossible";
    private static readonly StaticString UnknownRetreatLocalizationKey = "%NotificationBattleSetupUnknownRetreat";
    private static readonly StaticString RetreatAllFleetsDestroyedLocalizationKey = "%NotificationBattleSetupRetreatAllFleetsDestroyed";

    public AgeControlButton PreviousPlayButton;
    public AgeControlButton NextPlayButton;

    public AgeTransform SelectedPlayCardContainer;
    public BattleGroupSetupPanel LeftBattleGroupSetupPanel;
    public BattleGroupSetupPanel RightBattleGroupSetupPanel;

    public AgeControlToggle WatchBattleToggle;
    public AgeTransform StartBattleButton;
    public AgeTransform StartBattleLabel;
    public AgePrimitiveLabel StartBattleReadyLabel;
    public AgeTransform StartBattleIcon;
    public AgeModifierSet StartBattleReadyIconModifier;

    public AgeTransform RetreatButton;

    public AgeTransform ArenaGroup;
    public AgeTransform PowerBalanceGroup;
    public AgeTransform PlayInfoContainer;
    public AgeTransform AdvancedPlayButton;
    public AgeTransform MoveReinforcementUp;
    public AgeTransform MoveReinforcementDown;
    public AgeTransform PlayGroup;
    public AgeTransform ReplayFeedback;

    public AgeTransform TimerGauge;

    /// <summary>
    /// Handle of the running timer coroutine. LaunchTimer stops any previous one before starting a
    /// new one, so only one coroutine updates the gauge, and the coroutine clears this handle when
    /// the window stops being shown.
    /// </summary>
    private UnityEngine.Coroutine timerCoroutine;

    /// <summary>
    /// Backing field; assign it only through the NotificationBattleSetup property so that the
    /// BattleStarted handler moves along with it.
    /// </summary>
    private NotificationBattleSetup notificationBattleSetup;

    /// <summary>
    /// Created on first access by SelectedPlayCard; do not read the field directly.
    /// </summary>
    private BattlePlayCard selectedPlayCard;

    /// <summary>
    /// Reused buffer that holds the cleaned ready-label text measured in OnBeginShow.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder();

    #endregion

    #region Properties

    /// <summary>
    /// Null when there is no notification. PlayerEncounterGroup and EnemyEncounterGroup index into
    /// it without a null check, so they may only be read once Encounter is known to be non-null.
    /// </summary>
    protected override Encounter Encounter
    {
        get { return this.NotificationBattleSetup != null ? this.NotificationBattleSetup.GetEncounter() : null; }
    }

    protected override EncounterGroup PlayerEncounterGroup
    {
        get { return this.Encounter.Groups[this.NotificationBattleSetup.LeftEmpireGroupIndex]; }
    }

    protected override EncounterGroup EnemyEncounterGroup
    {
        get { return this.Encounter.Groups[this.NotificationBattleSetup.RightEmpireGroupIndex]; }
    }

    private NotificationBattleSetup NotificationBattleSetup
    {
        get { return notificationBattleSetup; }
        // The setter unhooks BattleStarted from the previous notification before hooking the new
        // one, so reassigning it on every show keeps exactly one subscription and the old
        // notification stops calling this window.
        set
        {
            if (notificationBattleSetup != null)
            {
                notificationBattleSetup.BattleStarted -= NotificationBattleSetup_BattleStarted;
            }

            notificationBattleSetup = value;
            if (notificationBattleSetup != null)
            {
                notificationBattleSetup.BattleStarted += NotificationBattleSetup_BattleStarted;
            }
        }
    }

    private BattlePlayCard SelectedPlayCard
    {
        get
        {
            if (null == selectedPlayCard)
            {
                // On first access the card is created under SelectedPlayCardContainer and placed
                // at its origin; later accesses reuse it.
                selectedPlayCard = this.SelectedPlayCardContainer.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "SelectedPlayCard");
                selectedPlayCard.AgeTransform.X = 0;
                selectedPlayCard.AgeTransform.Y = 0;
            }

            return selectedPlayCard;
        }
    }

    /// <summary>
    /// Count of available plays, used as the modulus when the play arrows wrap the index around.
    /// </summary>
    private int MaxPlayIndex
    {
        get { return this.PlayerEncounterGroup.AvailablePlays.Count; }
    }

    private int SelectedPlayIndex
    {
        // Linear search, by reference, for the group's current setup play among the available
        // plays; it returns -1 when that play is not in the list or is null.
        get
        {
            ReadOnlyCollection<EncounterPlayDefinition> availablePlays = this.PlayerEncounterGroup.AvailablePlays;

            for (int i = 0; i < availablePlays.Count; i++)
            {
                if (availablePlays[i] == this.PlayerEncounterGroup.Setup.PlayDefinition)
                {
                    return i;
                }
            }

            return -1;
        }

        // Writes the play at the given index into the group's setup, then rebinds the card with
        // that index. The value must lie in 0..Count-1, because the collection indexer throws
        // outside that range.
        set
        {
            ReadOnlyCollection<EncounterPlayDefinition> availablePlays = this.PlayerEncounterGroup.AvailablePlays;
            this.PlayerEncounterGroup.SetSetupPlay(availablePlays[value]);
            GuiBattlePlaySlot playSlot = new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.SelectedPlay));
            (this.SelectedPlayCard).Bind(this, playSlot, this.PlayerEncounterGroup.Leader.Empire, false, false, value, null, null, this.PlayerEncounterGroup.Setup.FlotillaSetups);
        }
    }

    /// <summary>
    /// Null when there is no encounter; otherwise it is the player's current setup play, which can
    /// itself be null.
    /// </summary>
    private EncounterPlayDefinition SelectedPlay
    {
        get
        {
            if (this.Encounter != null)
            {
                return this.PlayerEncounterGroup.Setup.PlayDefinition;
            }

            return null;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Public entry that switches the window into the locked ready state, the same as when the
    /// notification raises BattleStarted.
    /// </summary>
    public void NotifyBattleStarted()
    {
        this.NotificationBattleSetup_BattleStarted();
    }

    #region Gui Callbacks
    protected override void OnBeginShow(bool instant)
    {
        // The cast yields null for any other notification type. Both guards run before any group
        // is touched, because the group properties need a notification and an encounter.
        this.NotificationBattleSetup = this.GuiNotification as NotificationBattleSetup;
        if (this.NotificationBattleSetup == null)
        {
            Gui.LogWarning("Trying to show a BattleSetupNotificationWindow without any GuiNotification.");
            Gui.GuiService.HideWindow(this, false);
            return;
        }

        if (this.Encounter == null)
        {
            Gui.LogWarning("Trying to show a BattleSetupNotificationWindow without any encounter.");
            Gui.GuiService.HideWindow(this, false);
            return;
        }

        // Each setup panel is given its own group plus the opposing leader's empire.
        this.LeftBattleGroupSetupPanel.Bind(this.PlayerEncounterGroup, this.EnemyEncounterGroup.Leader.Empire);
        this.RightBattleGroupSetupPanel.Bind(this.EnemyEncounterGroup, this.PlayerEncounterGroup.Leader.Empire);
        this.LeftBattleGroupInfoPanel.Bind(this.PlayerEncounterGroup);
        this.RightBattleGroupInfoPanel.Bind(this.EnemyEncounterGroup);
        // Auto-start routes into OnStartBattleCb, so it follows the same path as pressing the
        // start button.
        this.PlayerEncounterGroup.Encounter.BattleAutoStart += EncounterContender_BattleAutoStart;
        base.OnBeginShow(instant);

        // Measures the localized ready label plus its left and right margins and widens the start
        // button only if the label doesn't fit; the button never shrinks. For example, a 120-pixel
        // text with margins of 8 and 8 gives 136, so a 130-pixel button grows to 136.
        string lineOfText = Gui.Localize(this.StartBattleReadyLabel.Text);
        AgeUtils.CleanLine(lineOfText, ref this.stringBuilder);
        float labelWidth = this.StartBattleReadyLabel.Font.ComputeTextWidth(this.stringBuilder.ToString(), this.StartBattleReadyLabel.UsedSize,
                                                                            this.StartBattleReadyLabel.ForceCaps) + this.StartBattleReadyLabel.AgeTransform.PixelMarginLeft +
                           this.StartBattleReadyLabel.AgeTransform.PixelMarginRight;
        if (labelWidth > this.StartBattleButton.Width)
        {
            this.StartBattleButton.Width = labelWidth;
        }

        this.LeftBattleGroupSetupPanel.Show(true);
        this.RightBattleGroupSetupPanel.Show(true);
        this.LeftBattleGroupInfoPanel.Show(true);
        this.RightBattleGroupInfoPanel.Show(true);

        // The timer gauge runs only for time-limited setups.
        if (this.NotificationBattleSetup.IsTimeLimited)
        {
            LaunchTimer();
        }

        this.RefreshNow();

        this.ReplayFeedback.Visible = this.Encounter.CanBeReplayed;

        // Every group is subscribed, not only the player's, so a setup change on either side marks
        // the window dirty.
        for (int i = 0; i < this.Encounter.Groups.Length; i++)
        {
            this.Encounter.Groups[i].OnSetupModified += this.EncounterGroup_OnSetupModified;
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        if (this.Encounter != null)
        {
            this.PlayerEncounterGroup.Encounter.BattleAutoStart -= EncounterContender_BattleAutoStart;
        }

        // The loop condition re-checks Encounter and Groups, so hiding still works after
        // OnBeginShow returned early; removing a delegate that was never added has no effect in
        // C#.
        for (int i = 0; this.Encounter != null && this.Encounter.Groups != null && i < this.Encounter.Groups.Length; i++)
        {
            this.Encounter.Groups[i].OnSetupModified -= this.EncounterGroup_OnSetupModified;
        }

        base.OnBeginHide(instant);
    }

    protected override void OnEndHide()
    {
        // The panels are hidden only after the hide transition has ended.
        this.LeftBattleGroupSetupPanel.Hide(true);
        this.RightBattleGroupSetupPanel.Hide(true);
        this.LeftBattleGroupInfoPanel.Hide(true);
        this.RightBattleGroupInfoPanel.Hide(true);
        base.OnEndHide();
    }

    /// <summary>
    /// RefreshPlayGroup must run before RefreshReadyState, because RefreshReadyState ANDs the play
    /// arrows' Enable values that RefreshPlayGroup has just set.
    /// </summary>
    protected override void Refresh()
    {
        if (this.Encounter == null)
        {
            Gui.LogWarning("Trying to refresh a BattleSetupNotificationWindow without any encounter.");
            return;
        }

        base.Refresh();
        this.NotificationTitle.Text = this.NotificationBattleSetup.GetTitle();
        this.WatchBattleToggle.State = this.NotificationBattleSetup.WatchBattle;
        this.RefreshBattleTitle();
        this.LeftBattleGroupInfoPanel.RefreshNow();
        this.RightBattleGroupInfoPanel.RefreshNow();
        this.LeftBattleGroupSetupPanel.RefreshNow();
        this.RightBattleGroupSetupPanel.RefreshNow();
        this.BattlePowerGauge.Refresh(this.PlayerEncounterGroup, this.EnemyEncounterGroup, true, false);
        GuiBattleHelpers.RefreshLocationAndArena(this.Encounter, null, null, this.ArenaNameLabel, this.ArenaGroupTooltip);
        this.RefreshPlayGroup();
        this.RefreshReadyState(this.PlayerEncounterGroup.HasSetupBeenValidated);
    }

    protected override void OnShowLocationCb(GameObject obj = null)
    {
        Encounter encounter = this.NotificationBattleSetup.GetEncounter();
        // Acts only when the encounter has at least two groups: it moves the galaxy view to the
        // encounter's orbit and closes the notification.
        if (encounter != null && encounter.Groups.Length >= 2)
        {
            Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(encounter.Orbit.GalaxyPosition);
            Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        }
    }

    private void RefreshBattleTitle()
    {
        Encounter encounter = this.NotificationBattleSetup.GetEncounter();
        GameNode node = encounter.Arena.Orbit;
        // When the arena has no orbit, the title keeps its previous text.
        if (node != null)
        {
            this.BattleTitle.Text = Gui.Localize("%NotificationBattleSetupTitleFormat", node.LocalizedName);
        }
    }

    private void LaunchTimer()
    {
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }

        this.timerCoroutine = this.StartCoroutine(this.UpdateTimer_Coroutine());
    }

    /// <summary>
    /// Every frame while the window is shown, the gauge is drawn symmetrically around 50. A ratio
    /// of 1 gives 0 to 100, a ratio of 0.25 gives 37.5 to 62.5, and a ratio of 0 collapses the
    /// gauge to 50. When the loop exits, the handle is cleared.
    /// </summary>
    private IEnumerator UpdateTimer_Coroutine()
    {
        while (Shown)
        {
            float remainingTimeRatio = this.NotificationBattleSetup.GetTimeLeftRatio();

            this.TimerGauge.PercentLeft = 50 - 50 * remainingTimeRatio;
            this.TimerGauge.PercentRight = 50 + 50 * remainingTimeRatio;

            yield return null;
        }

        timerCoroutine = null;
    }

    private void RefreshPlayGroup()
    {
        // The play arrows are enabled only while a play is selected; otherwise the card is unbound
        // and hidden.
        if (this.SelectedPlay != null)
        {
            GuiBattlePlaySlot playSlot = new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.SelectedPlay));
            (this.SelectedPlayCard).Bind(this, playSlot, this.PlayerEncounterGroup.Leader.Empire, false, false, this.SelectedPlayIndex, null, null, this.PlayerEncounterGroup.Setup.FlotillaSetups);
            this.SelectedPlayCard.AgeTransform.Visible = true;

            this.NextPlayButton.Enable = true;
            this.PreviousPlayButton.Enable = true;
        }
        else
        {
            SelectedPlayCard.Unbind();
            SelectedPlayCard.AgeTransform.Visible = false;

            this.NextPlayButton.Enable = false;
            this.PreviousPlayButton.Enable = false;
        }
    }

    /// <summary>
    /// Passing true locks setup editing and navigation. The play arrows stay enabled only if
    /// RefreshPlayGroup left them enabled and the setup isn't ready.
    /// </summary>
    private void RefreshReadyState(bool isReady)
    {
        this.StartBattleLabel.Visible = !isReady;
        this.StartBattleReadyLabel.Visible = isReady;
        this.StartBattleButton.Enable = !isReady;
        this.StartBattleButton.AgeTooltip.Content = isReady ? Gui.Localize("%NotificationBattleSetupReadyDescription") : Gui.Localize("%NotificationBattleSetupStartButtonDescription");
        // Replayable encounters get an extra line appended to whichever tooltip was chosen above.
        if (this.ReplayFeedback.Visible)
        {
            this.StartBattleButton.AgeTooltip.Content += "\n" + Gui.Localize("%NotificationBattleSetupStartButtonDescriptionReplayable");
        }
        // When ready, the icon's modifiers start. Otherwise each modifier item is paused and
        // ResetToEnd is called on it.
        if (isReady)
        {
            this.StartBattleReadyIconModifier.StartModifiers(true);
        }
        else
        {
            foreach (AgeModifierItem ageModifierItem in this.StartBattleReadyIconModifier.ModifierItems)
            {
                ageModifierItem.PauseAnimation();
                ageModifierItem.ResetToEnd(false);
            }
        }

        this.StartBattleReadyIconModifier.AgeTransform.Visible = isReady;
        this.StartBattleIcon.Visible = !isReady;
        this.MoveReinforcementDown.Enable = !isReady;
        this.MoveReinforcementUp.Enable = !isReady;
        this.PlayGroup.Enable = !isReady;
        this.NextNotificationButton.Enable = !isReady;
        this.PreviousNotificationButton.Enable = !isReady;
        this.MinimizeButton.Enable = !isReady;
        this.ShowLocationButton.Enable = !isReady;
        this.AdvancedPlayButton.Enable = !isReady;
        this.WatchBattleToggle.Enable = !isReady;
        this.NextPlayButton.Enable = !isReady && this.NextPlayButton.Enable;
        this.PreviousPlayButton.Enable = !isReady && this.PreviousPlayButton.Enable;
        this.RetreatButton.Enable = !isReady;
        this.TimerGauge.Visible = !isReady && this.NotificationBattleSetup.IsTimeLimited;
        this.RetreatButton.Visible = !isReady;
    }

    private void OnPreviousPlayCb()
    {
        // Adding Count-1 steps back one place with wrap-around. With 3 plays, index 0 gives
        // (0+2)%3 = 2, and index -1 gives (-1+2)%3 = 1. The arrows are only enabled while a play
        // is selected.
        this.SelectedPlayIndex = (this.SelectedPlayIndex + (this.MaxPlayIndex - 1)) % this.MaxPlayIndex;
        this.Dirty = true;
        Gui.PlaySound(2377587757u);
    }

    private void OnNextPlayCb()
    {
        // Steps forward with wrap-around. With 3 plays, index 2 gives (2+1)%3 = 0, and index -1
        // gives 0.
        this.SelectedPlayIndex = (this.SelectedPlayIndex + 1) % this.MaxPlayIndex;
        this.Dirty = true;
        Gui.PlaySound(2377587757u);
    }

    private void OnAdvancedPlayCb(GameObject obj)
    {
        // The modal opens only when a notification and a selected play exist, and the notification
        // is closed first. The analytics notice below is sent in either case.
        if (this.NotificationBattleSetup != null && this.SelectedPlay != null)
        {
            Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);

            AdvancedEncounterPlayModalWindow advancedEncounterPlayModalWindow = Gui.GuiService.GetWindow<AdvancedEncounterPlayModalWindow>(true);
            advancedEncounterPlayModalWindow.NotificationBattleSetup = this.NotificationBattleSetup;
            Gui.GuiService.ShowWindow(advancedEncounterPlayModalWindow, false);
        }

        // Do analytics
        IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
        if (prismGameService != null)
        {
            prismGameService.Notify(PrismDataType.BattleUsedAdvancedSetup, null, this.Encounter);
        }
    }

    private void OnSwitchWatchBattleCb(GameObject obj = null)
    {
        // Saves the toggle's current state to the registry when the toggle is switched.
        Cyrotor.Unity.Framework.Application.Registry.SetValue(WatchSpaceBattleToggleRegistryPath, this.WatchBattleToggle.State);
        Gui.PlaySound(1627673176u);
    }

    private void OnStartBattleCb(GameObject obj)
    {
        // The setup listeners are removed before StartBattle, so later setup changes no longer set
        // Dirty on this window.
        for (int i = 0; i < this.Encounter.Groups.Length; i++)
        {
            this.Encounter.Groups[i].OnSetupModified -= this.EncounterGroup_OnSetupModified;
        }

        this.NotificationBattleSetup.StartBattle();
        Gui.PlaySound(1788294083u);
    }

    private void OnRetreatCb(GameObject obj = null)
    {
        // Checks only the player's own fleets, inside the group that matches the player's empire
        // index. The last warning that applies wins, and the all-destroyed warning overrides every
        // other one.
        StaticString retreatConfirmMessageKey = null;
        // Starts as true and is cleared as soon as any ship of a player fleet has a health ratio
        // above 0.6. After that, the ship loop is skipped for later fleets. For example, 50/100 =
        // 0.5 keeps the flag, while 70/100 = 0.7 clears it. With no player fleets at all, the flag
        // stays true.
        bool playerFleetAllDestroyed = true;
        List<Fleet> fleetsThatCanRetreatIfThereIsNowhereToRetreat = new List<Fleet>();
        EncounterGroup playerEncounterGroup = this.Encounter.GetGroupByEmpireIndex(Gui.PlayerEmpire.Index);
        for (int j = 0; j < playerEncounterGroup.Setup.ContenderSetups.Count; j++)
        {
            EncounterContenderSetup contenderSetup = playerEncounterGroup.Setup.ContenderSetups[j];
            for (int k = 0; k < contenderSetup.GarrisonSetups.Count; k++)
            {
                var garrisonSetup = contenderSetup.GarrisonSetups[k];
                var fleet = garrisonSetup.Garrison as Fleet;
                if (fleet == null || fleet.Empire != Gui.PlayerEmpire)
                {
                    continue;
                }

                for (int l = 0; l < fleet.Ships.Count && playerFleetAllDestroyed; l++)
                {
                    Ship ship = fleet.Ships[l];
                    float shipHealthRatio = ship.Health / ship.MaximumHealth;

                    // A player fleet is ok and can escape, no need to warn
                    if (shipHealthRatio > 0.6f)
                    {
                        playerFleetAllDestroyed = false;
                    }
                }

                GameNode initialNode = fleet.Position.GetOrbit();
                // When there is no escape node, the fleet is added to the list if any link touches
                // a node whose visibility layer for the player is at or below Unit. The no-retreat
                // key is set only while that list, which is shared across all fleets, is still
                // empty.
                var retreatNode = EncounterGarrison.GetBestEscapeNodeForFleet(fleet, initialNode);
                // No nodes to retreat to, just give the option to player
                if (retreatNode == null)
                {
                    for (int r = 0; r < initialNode.Links.Count; r++)
                    {
                        Link link = initialNode.Links[r];
                        if (link.ExtremityNode1.Visibility[Gui.PlayerEmpire] <= EntityVisibility.Layer.Unit
                            || link.ExtremityNode2.Visibility[Gui.PlayerEmpire] <= EntityVisibility.Layer.Unit)
                        {
                            fleetsThatCanRetreatIfThereIsNowhereToRetreat.Add(fleet);
                            break;
                        }
                    }

                    if (fleetsThatCanRetreatIfThereIsNowhereToRetreat.Count == 0)
                    {
                        retreatConfirmMessageKey = NoRetreatPossibleLocalizationKey;
                    }
                }
                else
                {
                    // An escape node exists, but the player sees it at Unit layer or below, so the
                    // unknown-destination warning is chosen.
                    EntityVisibility.Layer destinationVisibility = retreatNode.Visibility[Gui.PlayerEmpire];
                    if (destinationVisibility <= EntityVisibility.Layer.Unit)
                    {
                        retreatConfirmMessageKey = UnknownRetreatLocalizationKey;
                    }
                }
            }
        }

        if (playerFleetAllDestroyed)
        {
            retreatConfirmMessageKey = RetreatAllFleetsDestroyedLocalizationKey;
        }

        // With a key, a confirmation box calls OnRetreatValidated. Without one, that callback is
        // invoked directly with Ok, so both paths end in the same code.
        if (retreatConfirmMessageKey != null)
        {
            Gui.GuiService.ShowMessage(retreatConfirmMessageKey, MessageBoxType.IMPORTANT, this.OnRetreatValidated, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
        }
        else
        {
            this.OnRetreatValidated(null, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
        }
    }

    private void OnRetreatValidated(object sender, MessageBoxResultEventArgs e)
    {
        // Only Ok retreats; cancelling leaves the window and its listeners as they were.
        if (e.Result == MessageBoxResult.Ok)
        {
            for (int i = 0; i < this.Encounter.Groups.Length; i++)
            {
                // The listeners are removed before Retreat for the same reason as in
                // OnStartBattleCb.
                this.Encounter.Groups[i].OnSetupModified -= this.EncounterGroup_OnSetupModified;
            }

            this.NotificationBattleSetup.Retreat();
            Gui.PlaySound(2815364156u);
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        this.Dirty = true;
    }

    private void EncounterGroup_OnSetupModified()
    {
        // Only marks the window dirty, so a burst of setup changes leads to one later Refresh.
        this.Dirty = true;
    }

    private void EncounterContender_BattleAutoStart(object sender, EncounterBattleAutoStartEventArgs e)
    {
        this.OnStartBattleCb(this.gameObject);
    }

    private void NotificationBattleSetup_BattleStarted()
    {
        this.RefreshReadyState(true);
    }

    #endregion
    #endregion
}
