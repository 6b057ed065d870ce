/*
 * Drives a battle-report notification window that shows the outcome of one encounter between the
 * player's group (left side) and the enemy group (right side). OnBeginShow takes the shown
 * notification as a battle report, binds the left and right report and info panels, and subscribes
 * to encounter events. Those events only set Dirty, which routes redrawing through Refresh.
 * Refresh fills titles, play cards, the retreat state, the war-exhaust line and the watch button.
 * OnBeginHide removes the subscriptions and stops the replay countdown, and buttons lead to the
 * advanced report, a rewatch, or a replay order.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Also acts as the ISelectedEncounterPlayProvider handed to each bound BattlePlayCard, exposing
/// the play definitions chosen by both sides.
/// </summary>
public class BattleReportNotificationWindow : global::BattleCommonNotificationWindow, global::ISelectedEncounterPlayProvider
{
	/// <summary>
	/// Null until OnBeginShow has stored the report, or when the report resolves to no encounter;
	/// members below that index Groups assume it is non-null.
	/// </summary>
	protected override Encounter Encounter
	{
		get
		{
			return (this.NotificationBattleReport == null) ? null : this.NotificationBattleReport.GetEncounter();
		}
	}

	/// <summary>
	/// The report's left empire group index selects the player's side; the enemy side uses the
	/// right index.
	/// </summary>
	protected override global::EncounterGroup PlayerEncounterGroup
	{
		get
		{
			return this.Encounter.Groups[this.NotificationBattleReport.LeftEmpireGroupIndex];
		}
	}

	protected override global::EncounterGroup EnemyEncounterGroup
	{
		get
		{
			return this.Encounter.Groups[this.NotificationBattleReport.RightEmpireGroupIndex];
		}
	}

	public GameEntityGUID PlayerEncounterEntityGUID
	{
		get
		{
			return this.PlayerEncounterGroup.EncounterEntityGUID;
		}
	}

	public EncounterPlayDefinition SelectedPlayerPlayDefinition
	{
		get
		{
			return this.PlayerEncounterGroup.Setup.PlayDefinition;
		}
	}

	public EncounterPlayDefinition SelectedEnemyPlayDefinition
	{
		get
		{
			return this.EnemyEncounterGroup.Setup.PlayDefinition;
		}
	}

	private NotificationBattleReport NotificationBattleReport { get; set; }

	/// <summary>
	/// Created lazily on first access inside HoveredBattlePlayCardContainer, placed at the
	/// container origin and hidden, so one shared card serves hover previews and tooltip anchoring
	/// for both sides.
	/// </summary>
	private BattlePlayCard HoveredBattlePlayCard
	{
		get
		{
			if (this.hoveredBattlePlayCard == null)
			{
				this.hoveredBattlePlayCard = this.HoveredBattlePlayCardContainer.InstantiateChild<global::BattlePlayCard>(this.BattlePlayCardPrefab, "PlayerBattlePlayCard");
				this.hoveredBattlePlayCard.AgeTransform.X = 0f;
				this.hoveredBattlePlayCard.AgeTransform.Y = 0f;
				this.hoveredBattlePlayCard.AgeTransform.Visible = false;
			}
			return this.hoveredBattlePlayCard;
		}
	}

	protected override IEnumerator Load()
	{
		// The base load finishes before the two report panels load.
		yield return base.Load();
		this.LeftBattleGroupReportPanel.Load();
		this.RightBattleGroupReportPanel.Load();
		yield break;
	}

	protected override void Unload()
	{
		base.Unload();
		this.LeftBattleGroupReportPanel.Unload();
		this.RightBattleGroupReportPanel.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		// The same report object is read by every later refresh, so it is stored before anything
		// else here.
		this.NotificationBattleReport = (this.GuiNotification as NotificationBattleReport);
		Gui.AssertNotNull(this.NotificationBattleReport);
		// Bails out before the event subscriptions, which is why OnBeginHide checks for a null
		// encounter before unsubscribing.
		if (this.Encounter == null)
		{
			Gui.LogWarning("Trying to show a BattleReportNotificationWindow without any encounter.");
			Gui.GuiService.HideWindow(this, false);
			return;
		}
		// Each report panel receives its own group plus the opposing empire: the left panel gets
		// the player group and the enemy empire, the right panel the reverse.
		this.LeftBattleGroupReportPanel.Bind(this.PlayerEncounterGroup, this.EnemyEncounterGroup.Leader.Empire);
		this.RightBattleGroupReportPanel.Bind(this.EnemyEncounterGroup, this.PlayerEncounterGroup.Leader.Empire);
		this.LeftBattleGroupInfoPanel.Bind(this.PlayerEncounterGroup);
		this.RightBattleGroupInfoPanel.Bind(this.EnemyEncounterGroup);
		base.OnBeginShow(instant);
		this.LeftBattleGroupReportPanel.Show(true);
		this.RightBattleGroupReportPanel.Show(true);
		this.LeftBattleGroupInfoPanel.Show(true);
		this.RightBattleGroupInfoPanel.Show(true);
		// These handlers only mark the window dirty; OnBeginHide removes the same two handlers, so
		// the pairs must stay matched or the encounter keeps calling a hidden window.
		this.Encounter.StateChanged += new EventHandler<EncounterStateChangedEventArgs>(this.Encounter_StateChanged);
		this.Encounter.WarExhaustTrendDifferenceChange += new EventHandler<EventArgs>(this.Encounter_WarExhaustTrendDifferenceChange);
		// Replay is offered only for a replayable encounter that has not reached Finished;
		// OnDismissCb uses the same test to treat dismissal as refusing the replay.
		this.ReplayButton.Visible = (this.Encounter.CanBeReplayed && this.Encounter.State != EncounterState.Finished);
		this.ReplayButton.Enable = true;
	}

	protected override void OnBeginHide(bool instant)
	{
		if (this.Encounter != null)
		{
			this.Encounter.StateChanged -= new EventHandler<EncounterStateChangedEventArgs>(this.Encounter_StateChanged);
			this.Encounter.WarExhaustTrendDifferenceChange -= new EventHandler<EventArgs>(this.Encounter_WarExhaustTrendDifferenceChange);
		}
		// Stops any running replay countdown and hides its sector before the base hide runs.
		this.StopReplayTimer();
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		this.LeftBattleGroupReportPanel.Hide(true);
		this.RightBattleGroupReportPanel.Hide(true);
		this.LeftBattleGroupInfoPanel.Hide(true);
		this.RightBattleGroupInfoPanel.Hide(true);
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		// Reads the encounter straight from the report, so a report whose encounter is gone logs a
		// warning and leaves the window unchanged, base refresh included.
		Encounter encounter = this.NotificationBattleReport.GetEncounter();
		if (encounter == null)
		{
			Gui.LogWarning("Trying to refresh a BattleReportNotificationWindow without any encounter.");
			return;
		}
		base.Refresh();
		this.NotificationTitle.Text = this.NotificationBattleReport.GetTitle();
		this.RefreshBattleTitle();
		this.LeftBattleGroupReportPanel.RefreshNow();
		this.RightBattleGroupReportPanel.RefreshNow();
		this.LeftBattleGroupInfoPanel.RefreshNow();
		this.RightBattleGroupInfoPanel.RefreshNow();
		this.BattlePowerGauge.Refresh(this.PlayerEncounterGroup, this.EnemyEncounterGroup, false, false);
		GuiBattleHelpers.RefreshLocationAndArena(this.Encounter, null, null, this.ArenaNameLabel, this.ArenaGroupTooltip);
		this.RefreshPlayGroup();
		// Rewatching defaults to allowed when there is no session service or session, and
		// otherwise follows the lobby game setting, whose default is also true.
		bool isRewatchAllowed = true;
		ISessionService sessionService = Services.GetService<ISessionService>();
		if (sessionService != null && sessionService.Session != null)
		{
			isRewatchAllowed = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.AllowSpaceBattleRewatch, true);
		}
		EncounterContender playerContender = this.Encounter.GetContenderByEmpireIndex(this.PlayerEncounterGroup.Leader.Empire.Index);
		EncounterContender enemyContender = this.Encounter.GetContenderByEmpireIndex(this.EnemyEncounterGroup.Leader.Empire.Index);
		bool hasPlayerRetreated = playerContender.EncounterMode == EncounterMode.Retreat;
		bool hasEnemyRetreated = enemyContender.EncounterMode == EncounterMode.Retreat;
		// When either side retreated, the play cards are replaced by a retreat message and the
		// advanced report is disabled with a failure tooltip. If both retreated, the
		// player-retreated text wins.
		bool hasAnyContenderRetreated = hasPlayerRetreated || hasEnemyRetreated;
		if (hasAnyContenderRetreated)
		{
			this.BattlePlayCardsGroup.Visible = false;
			this.OpponentHasRetreatedGroup.Visible = true;
			this.OpponentHasRetreatedLabel.Text = Gui.Localize((!hasPlayerRetreated) ? "%NotificationBattleReportOpponentRetreatedTitle" : "%NotificationBattleReportPlayerRetreatedTitle");
			this.AdvancedReportButton.Enable = false;
			this.AdvancedReportButton.GetComponent<AgeTooltip>().Content = Gui.FormatFailure("%NotificationBattleReportAdvancedReportButtonDescription", FailureFlags.ContenderHasRetreated, null, null, null);
		}
		else
		{
			this.BattlePlayCardsGroup.Visible = true;
			this.OpponentHasRetreatedGroup.Visible = false;
			this.AdvancedReportButton.Enable = true;
			this.AdvancedReportButton.GetComponent<AgeTooltip>().Content = Gui.Localize("%NotificationBattleReportAdvancedReportButtonDescription");
		}
		// The right panel's camouflage note is hidden whenever anyone retreated.
		this.RefreshCamouflage(hasAnyContenderRetreated);
		// Hidden by default and shown only when both displayed empires are major empires and the
		// enemy's diplomatic relation toward the player is in the war state.
		this.WarExhaustGroup.Visible = false;
		MajorEmpire enemyMajorEmpire;
		MajorEmpire playerMajorEmpire;
		if ((enemyMajorEmpire = (enemyContender.DisplayedEmpire as MajorEmpire)) != null && (playerMajorEmpire = (playerContender.DisplayedEmpire as MajorEmpire)) != null)
		{
			DepartmentOfForeignAffairs enemyForeignAffairs = enemyContender.Empire.GetAgency<DepartmentOfForeignAffairs>();
			Gui.AssertNotNull(enemyForeignAffairs);
			DiplomaticRelation diplomaticRelation = enemyForeignAffairs.GetDiplomaticRelation(playerContender.Empire);
			if (diplomaticRelation != null && diplomaticRelation.State != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.Major.War)
			{
				this.WarExhaustGroup.Visible = true;
				this.RefreshWarPressureGroup();
			}
		}
		// Watch needs rewatching allowed and neither side retreated; the label switches to the
		// rewatch text once the encounter has been watched.
		this.WatchButton.Visible = (isRewatchAllowed && !hasPlayerRetreated && !hasEnemyRetreated);
		this.WatchButtonLabel.Text = ((!this.Encounter.HasBeenWatched) ? BattleReportNotificationWindow.WatchButtonLabelLocalizationKey : BattleReportNotificationWindow.RewatchButtonLabelLocalizationKey);
	}

	protected override void OnDismissCb(GameObject obj = null)
	{
		base.OnDismissCb(obj);
		// Closing the notification while a replay was still possible counts as this player
		// refusing it.
		if (this.Encounter.CanBeReplayed && this.Encounter.State != EncounterState.Finished)
		{
			this.OnReplayRefused();
		}
	}

	private void RefreshBattleTitle()
	{
		if (this.PlayerEncounterGroup != null)
		{
			// The player group's end-battle-status descriptor names the GUI element whose title
			// and description become the battle title and its tooltip; with no group or no such
			// element a fixed fallback text is shown.
			GuiElement guiElement = Gui.GetGuiElement(this.PlayerEncounterGroup.GetDescriptorNameFromType("EndBattleStatus"));
			if (guiElement != null)
			{
				this.BattleTitle.Text = Gui.Localize(guiElement.Title);
				this.BattleTitle.AgeTransform.AgeTooltip.Content = guiElement.Description;
				return;
			}
		}
		this.BattleTitle.Text = "Unknown encounter result";
		this.BattleTitle.AgeTransform.AgeTooltip.Content = string.Empty;
	}

	private void RefreshPlayGroup()
	{
		// Each card gets the play chosen by its side, that side's empire, the opposing empire and
		// its flotilla setups; both tooltips anchor to the shared hover card.
		this.PlayerBattlePlayCard.Bind(this, new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.SelectedPlayerPlayDefinition)), this.PlayerEncounterGroup.Leader.Empire, false, false, -1, null, this.EnemyEncounterGroup.Leader.Empire, this.PlayerEncounterGroup.Setup.FlotillaSetups);
		this.PlayerBattlePlayCard.Tooltip.Anchor = this.HoveredBattlePlayCard.AgeTransform;
		this.EnemyBattlePlayCard.Bind(this, new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(this.SelectedEnemyPlayDefinition)), this.EnemyEncounterGroup.Leader.Empire, false, false, -1, null, this.PlayerEncounterGroup.Leader.Empire, this.EnemyEncounterGroup.Setup.FlotillaSetups);
		this.EnemyBattlePlayCard.Tooltip.Anchor = this.HoveredBattlePlayCard.AgeTransform;
	}

	private void RefreshWarPressureGroup()
	{
		// The encounter's trend difference is flipped for a defending player, so a positive value
		// reads in the player's favour: a defender with 2.5 sees -2.5 in the negative red colour,
		// an attacker sees 2.5 in blue, and zero stays neutral and prints "-".
		float trendDifference = this.NotificationBattleReport.Encounter.WarExhaustTrendDifference;
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		Game.AssertNotNull(diplomaticWarRepositoryService);
		WarInstance warInstance;
		// Without a war instance between the two leaders the label and icon keep their previous
		// content.
		if (!diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(this.PlayerEncounterGroup.Leader.Empire, this.EnemyEncounterGroup.Leader.Empire, out warInstance))
		{
			return;
		}
		if (warInstance.GetRole(this.PlayerEncounterGroup.Leader.Empire) == WarGroup.Role.Defender)
		{
			trendDifference *= -1f;
		}
		Color color = Gui.GetColor("ColorLabelVariable", false);
		if (trendDifference > 0f)
		{
			color = Gui.GetColor("WarExhaustColorPositiveBlue", false);
		}
		else if (trendDifference < 0f)
		{
			color = Gui.GetColor("WarExhaustColorNegativeRed", false);
		}
		// The colour key opens a coloured span that "#REVERT#" closes, so only the number is
		// tinted after the localized title.
		string colorKey = color.ToAgeHexaKey(true);
		string valueText = (trendDifference != 0f) ? trendDifference.ToString(1, false, true) : "-";
		this.WarExhaustLabel.Text = string.Format("{0} {1}{2}{3}", new object[]
		{
			Gui.Localize(Gui.GetTitle(DiplomacyScreen.WarExhaustGuiElementName)),
			colorKey,
			valueText,
			"#REVERT#"
		});
		// The label is centred first, and the icon is then placed just to its left using the
		// label's new X.
		this.WarExhaustLabel.AgeTransform.CenterOnParentHorizontally();
		this.WarExhaustIcon.Texture = Gui.GetTexture(DiplomacyScreen.WarExhaustGuiElementName, Gui.ImageSize.Small, null);
		this.WarExhaustIcon.AgeTransform.X = this.WarExhaustLabel.AgeTransform.X - this.WarExhaustIcon.AgeTransform.Width;
		// The per-turn exhaust trend with the enemy, scaled by game speed and by 100, is compared
		// in absolute value with the war's trend cap; within 0.01 of the cap, the maximum-reached
		// text is appended.
		float exhaustTrend = Gui.PlayerGuiEmpire.GetExhaustTrendWith(this.EnemyEncounterGroup.Leader.DisplayedEmpire) * Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier) * 100f;
		if (Math.Abs(Math.Abs(exhaustTrend) - WarInstance.WarExhaustTrendCap) < 0.01f)
		{
			AgePrimitiveLabel warExhaustLabel = this.WarExhaustLabel;
			warExhaustLabel.Text = warExhaustLabel.Text + " " + Gui.Localize(BattleReportNotificationWindow.MaximumWarExhaustReachedLocalizationKey);
		}
	}

	private void RefreshCamouflage(bool hasAnyContenderRetreated)
	{
		if (this.RightBattleGroupReportPanel != null && this.RightBattleGroupReportPanel.CamouflageRevealedLabel != null)
		{
			this.RightBattleGroupReportPanel.CamouflageRevealedLabel.Visible = (!hasAnyContenderRetreated && this.RightBattleGroupReportPanel.IsAnyShipCamouflagedInGarrison());
		}
	}

	private EncounterPlayDefinition GetSelectedPlay()
	{
		Encounter encounter = this.NotificationBattleReport.GetEncounter();
		if (encounter != null)
		{
			return this.PlayerEncounterGroup.PlayDefinition;
		}
		return null;
	}

	/// <summary>
	/// Stopping first keeps at most one countdown running.
	/// </summary>
	private void StartReplayTimer()
	{
		this.StopReplayTimer();
		this.timerCoroutine = base.StartCoroutine(this.ReplayCoroutine());
	}

	/// <summary>
	/// Counts 40 seconds down frame by frame and shrinks the sector's angle in proportion: after 10
	/// seconds, 30 remain, the ratio is 0.75 and the angle is 270 degrees. When time runs out the
	/// replay button is disabled and the handle is cleared, while the sector stays visible until
	/// StopReplayTimer.
	/// </summary>
	private IEnumerator ReplayCoroutine()
	{
		float totalReplayTime = 40f;
		float remainingTime = totalReplayTime;
		this.ReplayTimerSector.AgeTransform.Visible = true;
		while (totalReplayTime > float.Epsilon && remainingTime > float.Epsilon)
		{
			float ratio = remainingTime / totalReplayTime;
			this.ReplayTimerSector.MaxAngle = 360f * ratio;
			yield return null;
			remainingTime -= Time.deltaTime;
		}
		this.ReplayButton.Enable = false;
		this.timerCoroutine = null;
		yield break;
	}

	private void StopReplayTimer()
	{
		if (this.timerCoroutine != null)
		{
			base.StopCoroutine(this.timerCoroutine);
			this.timerCoroutine = null;
		}
		this.ReplayTimerSector.AgeTransform.Visible = false;
	}

	private void OnAdvancedReportCb(GameObject obj)
	{
		// The notification is closed before the modal advanced report opens, and the report object
		// is handed to the modal before it is shown.
		Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
		global::AdvancedEncounterReportModalWindow window = Gui.GuiService.GetWindow<global::AdvancedEncounterReportModalWindow>(true);
		window.NotificationBattleReport = this.NotificationBattleReport;
		Gui.GuiService.ShowWindow(window, false);
		IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
		if (prismGameService != null)
		{
			prismGameService.Notify(PrismDataType.BattleUsedAdvancedReport, null, this.Encounter);
		}
	}

	private void OnWatchCb(GameObject obj)
	{
		GalaxyEncounter galaxyEncounter = null;
		IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
		GameObject gameObject;
		// The galaxy-side object for the encounter is found by its GUID; if it is missing or lacks
		// a GalaxyEncounter component, an error is logged and no watch starts.
		if (galaxyEntityFactoryService.TryGetValue(this.Encounter.GUID, out gameObject))
		{
			galaxyEncounter = gameObject.GetComponent<GalaxyEncounter>();
		}
		if (galaxyEncounter != null)
		{
			galaxyEncounter.StartPostExecutionWatch(Gui.PlayerEmpire.Index, this.Encounter);
			IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
			if (prismGameService != null)
			{
				prismGameService.Notify(PrismDataType.BattleRewatched, null, this.Encounter);
			}
		}
		else
		{
			Diagnostics.LogError("Failed to retrieve GalaxyEncounter #{0}", new object[]
			{
				this.Encounter.GUID
			});
		}
	}

	private void OnReplayCb(GameObject obj)
	{
		this.OnReplayWanted();
	}

	private void OnReplayWanted()
	{
		// Posts the replay order through the active player controller, then closes the
		// notification.
		OrderReplayEncounter order = new OrderReplayEncounter(this.Encounter.GUID);
		Gui.GetActivePlayerController().PostOrder(order);
		Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
	}

	private void OnReplayRefused()
	{
		this.Encounter.OnReplayRefusedBy(Gui.PlayerEmpire);
	}

	/// <summary>
	/// Rebinds the shared hover card to the hovered card's slot, empire, index and setups, then
	/// places it above that card, lifted by its own height plus bottom margin.
	/// </summary>
	private void OnMouseEnterPlayCb(GameObject obj = null)
	{
		BattlePlayCard component = obj.GetComponent<BattlePlayCard>();
		if (component != null)
		{
			this.HoveredBattlePlayCard.Bind(this, component.GuiBattlePlaySlot, component.Empire, false, false, component.Index, null, component.OpposingEmpire, component.FlotillaSetups);
			this.HoveredBattlePlayCard.Toggle.Visible = true;
			this.HoveredBattlePlayCard.Toggle.State = false;
			float y = component.AgeTransform.Y - this.HoveredBattlePlayCard.AgeTransform.Height - this.HoveredBattlePlayCard.AgeTransform.PixelMarginBottom;
			this.HoveredBattlePlayCard.AgeTransform.Y = y;
			// Player cards align the preview with the container's left edge; enemy cards
			// right-align it, at container width minus card width.
			if (component.Empire == this.PlayerEncounterGroup.Leader.Empire)
			{
				this.HoveredBattlePlayCard.AgeTransform.X = 0f;
			}
			else
			{
				this.HoveredBattlePlayCard.AgeTransform.X = this.HoveredBattlePlayCardContainer.Width - this.hoveredBattlePlayCard.AgeTransform.Width;
			}
			this.HoveredBattlePlayCard.AgeTransform.Visible = true;
		}
	}

	private void OnMouseLeavePlayCb(GameObject obj = null)
	{
		// Hidden and unbound together, so the shared card keeps no old binding between hovers.
		this.HoveredBattlePlayCard.AgeTransform.Visible = false;
		this.HoveredBattlePlayCard.Unbind();
	}

	/// <summary>
	/// A resolution-scale change only marks the window dirty, so it is redrawn through Refresh.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		base.Dirty = true;
	}

	private void Encounter_StateChanged(object sender, EncounterStateChangedEventArgs e)
	{
		base.Dirty = true;
	}

	private void Encounter_WarExhaustTrendDifferenceChange(object sender, EventArgs e)
	{
		base.Dirty = true;
	}

	public static readonly StaticString MaximumWarExhaustReachedLocalizationKey = "%NotificationBattleReportMaximumWarExhaustReached";

	private static readonly StaticString WatchButtonLabelLocalizationKey = "%NotificationBattleReportWatchButtonTitle";

	private static readonly StaticString RewatchButtonLabelLocalizationKey = "%NotificationBattleReportRewatchButtonTitle";

	public AgeTransform BattlePlayCardsGroup;

	public AgeTransform HoveredBattlePlayCardContainer;

	public global::BattlePlayCard PlayerBattlePlayCard;

	public global::BattlePlayCard EnemyBattlePlayCard;

	public AgeTransform OpponentHasRetreatedGroup;

	public AgePrimitiveLabel OpponentHasRetreatedLabel;

	public PlayerBattleGroupReportPanel LeftBattleGroupReportPanel;

	public EnemyBattleGroupReportPanel RightBattleGroupReportPanel;

	public AgeTransform AdvancedReportButton;

	public AgeTransform ReplayButton;

	public AgeTransform WatchButton;

	public AgePrimitiveLabel WatchButtonLabel;

	public AgePrimitiveSector ReplayTimerSector;

	[Header("WarExhaust")]
	public AgeTransform WarExhaustGroup;

	public AgePrimitiveLabel WarExhaustLabel;

	public AgePrimitiveImage WarExhaustIcon;

	/// <summary>
	/// Non-null only while ReplayCoroutine is running; StopReplayTimer and the coroutine's own end
	/// reset it.
	/// </summary>
	private UnityEngine.Coroutine timerCoroutine;

	/// <summary>
	/// Backing field of HoveredBattlePlayCard; read it through the property so the card exists
	/// before use.
	/// </summary>
	private BattlePlayCard hoveredBattlePlayCard;
}
