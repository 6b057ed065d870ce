/*
 * Lets the local player pick a strategy before a ground battle starts. Refresh reads the spawn
 * report to fill in the manpower labels, the power gauge, one play card per available strategy,
 * and troop lines that preview the counts each play adds. Selecting a card stores the play name on
 * the notification and marks the window dirty, so cards and troop lines are rebound against that
 * choice. Setting NotificationGroundBattleSetup moves the BattleStarted subscription to the new
 * notification, and that event locks the window into its ready state. A time-limited setup runs a
 * coroutine that narrows the timer gauge while the window is shown.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System.Collections;
using UnityEngine;

public class GroundBattleSetupNotificationWindow : GroundBattleNotificationWindow
{
	/// <summary>
	/// Registry key under which OnSwitchWatchBattleCb saves the watch-battle toggle.
	/// </summary>
	public static readonly StaticString WatchGroundBattleToggleRegistryPath = (StaticString)"UserOptions/WatchGroundBattleToggle";

	public Transform GroundBattlePlayCardPrefab;

	public AgeControlToggle WatchBattleToggle;

	public AgeTransform GroundBattlePlayCardGroup;

	public AgeTransform GroundBattlePlayCardTable;

	public AgeTransform StartBattleButton;

	public GuiButtonAligner StartBattleButtonAligner;

	public AgePrimitiveLabel StartBattleLabel;

	public AgeTransform ReplayFeedback;

	public AgePrimitiveLabel ReadyLabel;

	public AgeTransform TimerGauge;

	private NotificationGroundBattleSetup notificationGroundBattleSetup;

	private UnityEngine.Coroutine timerCoroutine;

	/// <summary>
	/// Recorded by BindPlayCard when a card's play matches the notification's selected play, and
	/// read by BindTroopLine. It stays null until a card matches.
	/// </summary>
	private GroundBattlePlayCard selectedPlayCard;

	protected override GroundBattle GroundBattle => NotificationGroundBattleSetup.GroundBattle;

	private NotificationGroundBattleSetup NotificationGroundBattleSetup
	{
		get
		{
			return notificationGroundBattleSetup;
		}
		set
		{
			// The handler is removed from the old notification before it is added to the new one.
			// Reassigning the same notification therefore leaves a single handler, and old
			// notifications no longer reach this window.
			if (notificationGroundBattleSetup != null)
			{
				notificationGroundBattleSetup.BattleStarted -= NotificationBattleSetupCommon_BattleStarted;
			}
			notificationGroundBattleSetup = value;
			if (notificationGroundBattleSetup != null)
			{
				notificationGroundBattleSetup.BattleStarted += NotificationBattleSetupCommon_BattleStarted;
			}
		}
	}

	private bool IsAttacker => LeftEmpire == GroundBattle.AttackerEmpire;

	private bool IsDefender => LeftEmpire == GroundBattle.DefenderEmpire;

	/// <summary>
	/// Ready once the left side's own strategy is set; which flag is checked depends on whether
	/// LeftEmpire is the attacker or the defender.
	/// </summary>
	private bool IsReady => (IsAttacker && GroundBattle.IsAttackerStrategySet) || (IsDefender && GroundBattle.IsDefenderStrategySet);

	protected override void OnBeginShow(bool instant)
	{
		NotificationGroundBattleSetup = (GuiNotification as NotificationGroundBattleSetup);
		// Without a setup notification the window hides itself, and base.OnBeginShow is not
		// called.
		if (NotificationGroundBattleSetup == null)
		{
			Diagnostics.LogWarning("Trying to show a GroundBattleSetupNotificationWindow without any GuiNotification.");
			Gui.GuiService.HideWindow(this, false);
		}
		else
		{
			base.OnBeginShow(instant);
			ReplayFeedback.Visible = false;
			if (NotificationGroundBattleSetup.IsTimeLimited)
			{
				LaunchTimer();
			}
		}
	}

	protected override void Refresh()
	{
		NotificationGroundBattleSetup = (GuiNotification as NotificationGroundBattleSetup);
		Diagnostics.Assert(NotificationGroundBattleSetup != null);
		base.Refresh();
		float leftInitManpower = Mathf.Round(GroundBattle.SpawnReport.OpponentInitManPowers[base.LeftEmpireManpowerIndex]);
		float leftTotalManpower = Mathf.Round(GroundBattle.SpawnReport.OpponentTotalManPowers[base.LeftEmpireManpowerIndex]);
		float leftManpowerLimit = Mathf.Ceil(GroundBattle.SpawnReport.OpponentManPowerLimits[base.LeftEmpireManpowerIndex]);
		float rightInitManpower = Mathf.Round(GroundBattle.SpawnReport.OpponentInitManPowers[base.RightEmpireManpowerIndex]);
		float rightTotalManpower = Mathf.Round(GroundBattle.SpawnReport.OpponentTotalManPowers[base.RightEmpireManpowerIndex]);
		float rightManpowerLimit = Mathf.Ceil(GroundBattle.SpawnReport.OpponentManPowerLimits[base.RightEmpireManpowerIndex]);
		base.LeftManpowerValueLabel.Text = $"{leftInitManpower}/{leftManpowerLimit} [manPower]";
		base.RightManpowerValueLabel.Text = $"{rightInitManpower}/{rightManpowerLimit} [manPower]";
		// The footer shows total minus initial manpower, and only when the total exceeds the
		// limit. For example, init 10, limit 10 and total 14 shows 4 [manPower]; with a total of
		// 10 the footer is hidden.
		if (leftTotalManpower > leftManpowerLimit)
		{
			base.LeftFooter.Visible = true;
			base.LeftReinforcementValueLabel.Text = $"{leftTotalManpower - leftInitManpower} [manPower]";
		}
		else
		{
			base.LeftFooter.Visible = false;
		}
		if (rightTotalManpower > rightManpowerLimit)
		{
			base.RightFooter.Visible = true;
			base.RightReinforcementValueLabel.Text = $"{rightTotalManpower - rightInitManpower} [manPower]";
		}
		else
		{
			base.RightFooter.Visible = false;
		}
		// Unlike the report window, the gauge compares initial manpower.
		BattlePowerGauge.Refresh(leftInitManpower, LeftEmpire.DefaultColor, rightInitManpower, DisplayedRightEmpire.DefaultColor, 0.5f);
		WatchBattleToggle.State = NotificationGroundBattleSetup.WatchBattle;
		// The title falls back to an empty system name when the defender has no colonized star
		// system.
		string systemName = string.Empty;
		ColonizedStarSystem defenderColonizedStarSystem = GroundBattle.DefenderColonizedStarSystem;
		if (defenderColonizedStarSystem != null)
		{
			systemName = defenderColonizedStarSystem.Node.LocalizedName;
		}
		BattleTitle.Text = Gui.Localize("%NotificationGroundBattleSetupTitleFormat", systemName);
		// Plays are bound before troops because BindPlayCard sets selectedPlayCard, which
		// BindTroopLine reads for the preview.
		RefreshPlays();
		RefreshTroops();
		RefreshReadyState(IsReady);
	}

	protected override void BindTroopLine(AgeTransform tableItem, GuiTroop guiTroop, int index)
	{
		TroopLine component = tableItem.GetComponent<TroopLine>();
		if (component != null)
		{
			// Opponent index 0 is the attacker and 1 is the defender, matching the
			// AvailableStrategies indexing in RefreshPlays.
			int opponentIndex = guiTroop.IsAttacker ? 0 : 1;
			int troopTypeIndex = (int)guiTroop.TroopType;
			float troopInitCount = GroundBattle.SpawnReport.OpponentTroopTypeInitCounts[opponentIndex][index];
			float initialCount = troopInitCount;
			// For the player's own side, the preview adds the units the selected play grants for
			// this troop type; for example, a base of 5 plus 3 from the play shows 5 and 8. For
			// the other side, it adds the spawn report's best-manpower extra count. The own side
			// keeps the base count when no card is selected or the play has no entry.
			if (IsAttacker && guiTroop.IsAttacker || (IsDefender && !guiTroop.IsAttacker))
			{
				if (selectedPlayCard != null)
				{
					StaticString key = selectedPlayCard.PlayName;
					int[] value = null;
					if (GroundBattle.SpawnReport.OpponentAdditionalInitCounts[opponentIndex].AdditionalUnitsByStrategies.TryGetValue(key, out value))
					{
						initialCount = troopInitCount + value[troopTypeIndex];
					}
				}
			}
			else
			{
				initialCount = troopInitCount + GroundBattle.SpawnReport.GetBestManpowerAdditionalCount(opponentIndex, troopTypeIndex);
			}
			component.Refresh(LeftEmpire, guiTroop, troopInitCount, initialCount, TroopLine.TroopCountFormat.Setup, !guiTroop.IsOnLeft);
		}
	}

	private void RefreshPlays()
	{
		GroundBattleSpawnReportAvailableStrategy[] availableStrategies = null;
		// Only the left empire's strategies are shown: index 0 for the attacker and 1 for the
		// defender. If it is neither, an error is logged and the cards are left as they were.
		if (IsAttacker)
		{
			availableStrategies = GroundBattle.SpawnReport.AvailableStrategies[0];
		}
		else
		{
			if (!IsDefender)
			{
				Diagnostics.LogError("Left Empire is neither the attacker nor the defender. Wtf ?");
				return;
			}
			availableStrategies = GroundBattle.SpawnReport.AvailableStrategies[1];
		}
		GroundBattlePlayCardTable.ReserveChildren(availableStrategies.Length, GroundBattlePlayCardPrefab, "GroundBattlePlayCard");
		GroundBattlePlayCardTable.RefreshChildrenIList(availableStrategies, BindPlayCard);
		GroundBattlePlayCardTable.ArrangeChildren(false);
	}

	private void RefreshReadyState(bool state)
	{
		GroundBattlePlayCard[] groundBattlePlayCards = GroundBattlePlayCardTable.GetComponentsInChildren<GroundBattlePlayCard>();
		// Ready disables the start button and every card. Not ready re-enables the button and
		// restores each card to its own IsEnabled state.
		if (state)
		{
			StartBattleLabel.Visible = false;
			ReadyLabel.Visible = true;
			StartBattleButton.Enable = false;
			StartBattleButton.AgeTooltip.Content = Gui.Localize("%NotificationBattleSetupReadyDescription");
			for (int i = 0; i < groundBattlePlayCards.Length; i++)
			{
				groundBattlePlayCards[i].AgeTransform.Enable = false;
			}
		}
		else
		{
			StartBattleLabel.Visible = true;
			ReadyLabel.Visible = false;
			StartBattleButton.Enable = true;
			StartBattleButton.AgeTooltip.Content = Gui.Localize("%NotificationBattleSetupStartBattleDescription");
			for (int j = 0; j < groundBattlePlayCards.Length; j++)
			{
				groundBattlePlayCards[j].AgeTransform.Enable = groundBattlePlayCards[j].IsEnabled;
			}
		}
		// The aligner is pointed at whichever label is visible before aligning, so the button fits
		// the text that is shown.
		StartBattleButtonAligner.ButtonText = ((!StartBattleLabel.Visible) ? ReadyLabel : StartBattleLabel);
		StartBattleButtonAligner.Align();
		if (ReplayFeedback.Visible)
		{
			// The tooltip was replaced above, so this replay note is appended only once per call.
			StartBattleButton.AgeTooltip.Content += "\n" + Gui.Localize("%NotificationBattleSetupStartButtonDescriptionReplayable");
		}
		// The timer gauge is shown only while waiting for a choice in a time-limited setup.
		TimerGauge.Visible = (!state && NotificationGroundBattleSetup.IsTimeLimited);
	}

	private void LaunchTimer()
	{
		// Any running timer is stopped first, so repeated shows keep a single coroutine.
		if (timerCoroutine != null)
		{
			StopCoroutine(timerCoroutine);
			timerCoroutine = null;
		}
		timerCoroutine = StartCoroutine(UpdateTimer_Coroutine());
	}

	private IEnumerator UpdateTimer_Coroutine()
	{
		// Updates once per frame until the window is hidden, then clears the handle.
		while (this.Shown)
		{
			float remainingTimeRatio = NotificationGroundBattleSetup.GetTimeLeftRatio();
			// The gauge closes in from both sides toward the middle: a ratio of 1 spans 0 to 100,
			// 0.5 spans 25 to 75, and 0 collapses to 50.
			TimerGauge.PercentLeft = 50f - 50f * remainingTimeRatio;
			TimerGauge.PercentRight = 50f + 50f * remainingTimeRatio;
			yield return null;
		}
		timerCoroutine = null;
	}

	private void BindPlayCard(AgeTransform tableItem, GroundBattleSpawnReportAvailableStrategy play, int index)
	{
		GroundBattlePlayCard component = tableItem.GetComponent<GroundBattlePlayCard>();
		if (component != null)
		{
			component.Bind(base.gameObject, GroundBattle, play.Name, play.FailureFlags);
			// The card matching the stored play is toggled on, kept from fading when disabled, and
			// remembered for the troop preview.
			if (NotificationGroundBattleSetup.SelectedPlay == play.Name)
			{
				component.Toggle.State = true;
				component.AgeTransform.FadeOnDisable = false;
				selectedPlayCard = component;
			}
		}
	}

	private void ResetPlayCards()
	{
		GroundBattlePlayCard[] groundBattlePlayCards = GroundBattlePlayCardTable.GetComponentsInChildren<GroundBattlePlayCard>();
		for (int i = 0; i < groundBattlePlayCards.Length; i++)
		{
			groundBattlePlayCards[i].Reset();
		}
	}

	private void OnSwitchWatchBattleCb(GameObject obj = null)
	{
		// The choice is saved to the registry as the user's option and copied to this
		// notification.
		Cyrotor.Unity.Framework.Application.Registry.SetValue(WatchGroundBattleToggleRegistryPath, WatchBattleToggle.State);
		NotificationGroundBattleSetup.WatchBattle = WatchBattleToggle.State;
	}

	private void OnStartBattleCb(GameObject obj = null)
	{
		NotificationGroundBattleSetup.StartBattle();
		Gui.PlaySound(1515154789u);
	}

	private void OnTogglePlayCard(GroundBattlePlayCard playCard)
	{
		// A null card is ignored. Otherwise the play name is stored on the notification and the
		// window is marked dirty.
		if (playCard != null)
		{
			NotificationGroundBattleSetup.SelectedPlay = playCard.PlayName;
			Dirty = true;
		}
	}

	private void NotificationBattleSetupCommon_BattleStarted()
	{
		RefreshReadyState(true);
	}
}
