/*
 * Shows the outcome of a finished ground battle. Refresh reads the notification's battle report
 * and fills in the manpower labels, the power gauge, the troop lines, the destroyed populations
 * and improvements, the pirate-lair loot and the war-exhaust line. The notification is re-read
 * from GuiNotification in both OnBeginShow and Refresh, and the GroundBattle property that most
 * members read goes through it. The constructible repository is held as a weak reference from game
 * creation until release; RefreshReportPanel needs it to turn improvement names into displayable
 * items. The buttons either dismiss the report or post replay and stand-by orders to the server.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Post-battle report window. The left side is always LeftEmpire. In Refresh, leftAttacked records
/// whether that side attacked, which decides whose result and strategy go on the left.
/// </summary>
public class GroundBattleReportNotificationWindow : GroundBattleNotificationWindow
{
	public Transform DestroyedPopulationItemPrefab;

	public Transform DestroyedImprovementItemPrefab;

	public Transform LootSeizedItemPrefab;

	public GroundBattlePlayCard LeftPlayCard;

	public GroundBattlePlayCard RightPlayCard;

	public AgeTooltip PopulationDeathTooltip;

	public AgeTransform DestroyedPopulationsTable;

	public AgeTooltip ImprovementsDestroyedTooltip;

	public AgeControlScrollView DestroyedImprovementsScrollView;

	public AgeTransform DestroyedImprovementsTable;

	public AgeTransform SystemReportPanel;

	public AgeTransform StandByButton;

	public AgeTransform ContinueButton;

	public AgeTransform WillContinueLabel;

	public AgePrimitiveLabel PirateLairTitle;

	public AgeTransform LootSeizedPanel;

	public AgeTransform LootSeizedTable;

	[Header("WarExhaust")]
	public AgeTransform WarExhaustGroup;

	public AgePrimitiveLabel WarExhaustLabel;

	public AgePrimitiveImage WarExhaustIcon;

	public AgeTransform ReplayButton;

	public AgePrimitiveSector ReplayTimerSector;

	private UnityEngine.Coroutine timerCoroutine;

	/// <summary>
	/// Filled by OnGameCreated once the service exists and cleared in OnGameReleasing.
	/// RefreshReportPanel dereferences its Target, so it can only be used between those two calls.
	/// </summary>
	private Cyrotor.WeakReference<IConstructibleRepositoryService> constructibleRepository;

	/// <summary>
	/// Overrides the base window's battle source, so the base class reads the same battle this
	/// report describes. It resolves only after NotificationGroundBattleReport has been set.
	/// </summary>
	protected override GroundBattle GroundBattle => NotificationGroundBattleReport.GroundBattle;

	private NotificationGroundBattleReport NotificationGroundBattleReport
	{
		get;
		set;
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// Waits until the repository service is registered, so the coroutine does not finish with
		// constructibleRepository still null.
		yield return Gui.WaitForServiceThenAssignWeakRef(delegate(Cyrotor.WeakReference<IConstructibleRepositoryService> serviceWeakRef)
		{
			constructibleRepository = serviceWeakRef;
		});
	}

	protected override void OnGameReleasing()
	{
		// The reference is dropped before base cleanup, so the window keeps no repository from a
		// game that is being released.
		constructibleRepository = null;
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		// This is set before calling the base so that GroundBattle, which reads through this
		// property, resolves to the current notification's battle.
		NotificationGroundBattleReport = (GuiNotification as NotificationGroundBattleReport);
		Diagnostics.Assert(NotificationGroundBattleReport != null);
		base.OnBeginShow(instant);
		// If the notification dismisses itself as invalid, the replay setup below is skipped.
		if (NotificationGroundBattleReport.DismissIfInvalid())
		{
			return;
		}
		ReplayButton.Visible = false;
		bool flag = false;
		if (ReplayButton.Visible && flag)
		{
			StartReplayTimer();
		}
	}

	protected override void OnEndHide()
	{
		// Stopping the timer on hide keeps the replay coroutine from running on a window that is
		// no longer shown.
		StopReplayTimer();
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		// The notification is re-read here so that GroundBattle resolves to the current
		// notification before base.Refresh and the reads below.
		NotificationGroundBattleReport = (GuiNotification as NotificationGroundBattleReport);
		Diagnostics.Assert(NotificationGroundBattleReport != null);
		// leftAttacked means the left side attacked. isPirateLair means the battle is at a pirate
		// lair.
		bool leftAttacked = GroundBattle.AttackerEmpire == LeftEmpire;
		bool isPirateLair = GroundBattle.Location == global::GroundBattle.GroundBattleLocation.PirateLair;
		base.Refresh();
		// When the report is not valid, the gauge, manpower labels, footers, troop tables and
		// system report are hidden. Only the title, play cards, buttons and war-exhaust line are
		// still refreshed.
		bool isValid = GroundBattle.BattleReport.IsValid;
		BattlePowerGauge.AgeTransform.Visible = isValid;
		base.LeftManpowerValueLabel.AgeTransform.Visible = isValid;
		base.LeftFooter.Visible = isValid;
		base.RightManpowerValueLabel.AgeTransform.Visible = isValid;
		base.RightFooter.Visible = isValid;
		if (isValid)
		{
			// Final and total manpower are rounded to whole numbers, while the limit is rounded
			// up. For example, a final of 12.4 with a limit of 20.1 is shown as 12/21 [manPower].
			float leftFinalManpower = Mathf.Round(GroundBattle.BattleReport.OpponentFinalManPowers[base.LeftEmpireManpowerIndex]);
			float leftTotalManpower = Mathf.Round(GroundBattle.BattleReport.OpponentTotalManPowers[base.LeftEmpireManpowerIndex]);
			float leftManpowerLimit = Mathf.Ceil(GroundBattle.BattleReport.OpponentManPowerLimits[base.LeftEmpireManpowerIndex]);
			float rightFinalManpower = Mathf.Round(GroundBattle.BattleReport.OpponentFinalManPowers[base.RightEmpireManpowerIndex]);
			float rightTotalManpower = Mathf.Round(GroundBattle.BattleReport.OpponentTotalManPowers[base.RightEmpireManpowerIndex]);
			float rightManpowerLimit = Mathf.Ceil(GroundBattle.BattleReport.OpponentManPowerLimits[base.RightEmpireManpowerIndex]);
			base.LeftManpowerValueLabel.Text = $"{leftFinalManpower}/{leftManpowerLimit} [manPower]";
			base.RightManpowerValueLabel.Text = $"{rightFinalManpower}/{rightManpowerLimit} [manPower]";
			// The footer shows reinforcements as total minus final: a total of 18 and a final of
			// 12 reads 6 [manPower]. When the total does not exceed the final, the footer is
			// hidden.
			if (leftTotalManpower > leftFinalManpower)
			{
				base.LeftFooter.Visible = true;
				base.LeftReinforcementValueLabel.Text = $"{leftTotalManpower - leftFinalManpower} [manPower]";
			}
			else
			{
				base.LeftFooter.Visible = false;
			}
			if (rightTotalManpower > rightFinalManpower)
			{
				base.RightFooter.Visible = true;
				base.RightReinforcementValueLabel.Text = $"{rightTotalManpower - rightFinalManpower} [manPower]";
			}
			else
			{
				base.RightFooter.Visible = false;
			}
			// After a surrender, the gauge is drawn as 1 to 0 in the attacker's favour instead of
			// from manpower. If the left side attacked it fills the whole bar, otherwise the right
			// side does.
			if (!GroundBattle.BattleReport.DefenderSurrendered)
			{
				BattlePowerGauge.Refresh(leftFinalManpower, LeftEmpire.DefaultColor, rightFinalManpower, DisplayedRightEmpire.DefaultColor, 0.5f);
			}
			else
			{
				BattlePowerGauge.Refresh(leftAttacked ? 1 : 0, LeftEmpire.DefaultColor, leftAttacked ? 0 : 1, DisplayedRightEmpire.DefaultColor, 0.5f);
			}
		}
		GroundBattleResult result = leftAttacked ? GroundBattle.GetAttackerResult() : GroundBattle.GetDefenderResult();
		// The result's enum name is appended to EndBattleStatus to find the GUI element whose
		// title becomes the window title; for example, DecisiveVictory looks up
		// EndBattleStatusDecisiveVictory.
		GuiElement guiElement = Gui.GetGuiElement((StaticString)("EndBattleStatus" + result.ToString()));
		BattleTitle.Text = Gui.Localize(guiElement.Title);
		LeftTroopsTable.Visible = isValid;
		RightTroopsTable.Visible = isValid;
		// The system report appears for non-lair battles with a valid report. Loot and the lair
		// title appear only when a pirate lair is won decisively.
		SystemReportPanel.Visible = (isValid && !isPirateLair);
		LootSeizedPanel.Visible = (isPirateLair && result == GroundBattleResult.DecisiveVictory);
		PirateLairTitle.Visible = (isPirateLair && result == GroundBattleResult.DecisiveVictory);
		if (isValid)
		{
			RefreshTroops();
			// The visibility flags set above decide which tables are rebuilt.
			if (SystemReportPanel.Visible)
			{
				RefreshReportPanel();
			}
			if (LootSeizedPanel.Visible)
			{
				RefreshLootSeizedPanel();
			}
		}
		StaticString leftStrategy = leftAttacked ? GroundBattle.AttackerStrategy : GroundBattle.DefenderStrategy;
		StaticString rightStrategy = (!leftAttacked) ? GroundBattle.AttackerStrategy : GroundBattle.DefenderStrategy;
		LeftPlayCard.Bind(base.gameObject, GroundBattle, leftStrategy, null);
		RightPlayCard.Bind(base.gameObject, GroundBattle, rightStrategy, null);
		// Stand-by and continue are offered only when the left side attacked and the result was
		// not decisive either way. Otherwise the plain dismiss button is shown.
		if (result == GroundBattleResult.DecisiveDefeat || result == GroundBattleResult.DecisiveVictory || !leftAttacked)
		{
			StandByButton.Visible = false;
			ContinueButton.Visible = false;
			WillContinueLabel.Visible = false;
			DismissButton.Visible = true;
		}
		else
		{
			StandByButton.Visible = true;
			ContinueButton.Visible = true;
			WillContinueLabel.Visible = true;
			DismissButton.Visible = false;
		}
		// A major or minor victory at a lair gives the damaged title, and a decisive one gives the
		// destroyed title. For other results the text is left unchanged, but the label is hidden
		// unless the victory was decisive.
		if (isPirateLair)
		{
			if (result == GroundBattleResult.MajorVictory || result == GroundBattleResult.MinorVictory)
			{
				PirateLairTitle.Text = Gui.Localize("%NotificationGroundBattlePirateLairDamaged");
			}
		}
		if (isPirateLair && result == GroundBattleResult.DecisiveVictory)
		{
			PirateLairTitle.Text = Gui.Localize("%NotificationGroundBattlePirateLairDestroyed");
		}
		// The war-exhaust line appears only when both attacker and defender are major empires.
		WarExhaustGroup.Visible = (GroundBattle.AttackerEmpire is MajorEmpire && GroundBattle.DefenderEmpire is MajorEmpire);
		if (WarExhaustGroup.Visible)
		{
			RefreshWarPressureGroup();
		}
	}

	protected override void BindTroopLine(AgeTransform tableItem, GuiTroop guiTroop, int index)
	{
		TroopLine component = tableItem.GetComponent<TroopLine>();
		if (component != null)
		{
			float initialCount = 0f;
			float finalCount = 0f;
			// Counts come from the attacker or defender arrays depending on the troop's side, with
			// index as the troop's row in the table. The last argument flips the line for troops
			// not on the left.
			initialCount = ((!guiTroop.IsAttacker) ? GroundBattle.BattleReport.DefenderTroopTypeInitCounts[index] : GroundBattle.BattleReport.AttackerTroopTypeInitCounts[index]);
			finalCount = ((!guiTroop.IsAttacker) ? GroundBattle.BattleReport.DefenderTroopTypeFinalCounts[index] : GroundBattle.BattleReport.AttackerTroopTypeFinalCounts[index]);
			component.Refresh(LeftEmpire, guiTroop, initialCount, finalCount, TroopLine.TroopCountFormat.Report, !guiTroop.IsOnLeft);
		}
	}

	protected override void OnDismissCb(GameObject obj = null)
	{
		base.OnDismissCb(obj);
		// Dismissing a battle that can still be replayed also posts a refusal for this player to
		// the server.
		if (GroundBattle.CanBeReplayed && !GroundBattle.Finished)
		{
			OnReplayRefused();
		}
	}

	private void RefreshReportPanel()
	{
		Diagnostics.Assert(GroundBattle != null);
		Diagnostics.Assert(GroundBattle.BattleReport != null);
		List<GroundBattleBattleReportPopulationCount> destroyedPopulations = GroundBattle.BattleReport.DestroyedPopulations;
		List<StaticString> destroyedImprovements = GroundBattle.BattleReport.DestroyedImprovements;
		int populationDeathCount = 0;
		// Total deaths sum every destroyed population's count; for example, entries of 2 and 3
		// give 5 in the tooltip.
		for (int i = 0; i < destroyedPopulations.Count; i++)
		{
			populationDeathCount += destroyedPopulations[i].Count;
		}
		PopulationDeathTooltip.Content = Gui.Localize("%NotificationGroundBattleReportPopulationDeathDescription", populationDeathCount.ToString());
		// The table is first sized to the list, then each row is bound by
		// RefreshDestroyedPopulation, then the rows are laid out.
		DestroyedPopulationsTable.ReserveChildren(destroyedPopulations.Count, DestroyedPopulationItemPrefab, "DestroyedPopulation");
		DestroyedPopulationsTable.RefreshChildrenIList(destroyedPopulations, RefreshDestroyedPopulation);
		DestroyedPopulationsTable.ArrangeChildren(false);
		List<IGuiConstructible> destroyedConstructibles = new List<IGuiConstructible>();
		// Names not found in the repository are skipped, so the improvements tooltip counts only
		// resolved entries and can be lower than the report's list.
		for (int j = 0; j < destroyedImprovements.Count; j++)
		{
			IConstructible value = null;
			if (constructibleRepository.Target.TryGetValue(destroyedImprovements[j], out value))
			{
				destroyedConstructibles.Add(Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(value));
			}
		}
		ImprovementsDestroyedTooltip.Content = Gui.Localize("%NotificationGroundBattleReportImprovementsDestroyedDescription", destroyedConstructibles.Count.ToString());
		DestroyedImprovementsTable.ReserveChildren(destroyedConstructibles.Count, DestroyedImprovementItemPrefab, "DestroyedImprovement");
		DestroyedImprovementsTable.RefreshChildrenIList(destroyedConstructibles, RefreshDestroyedImprovement);
		DestroyedImprovementsTable.ArrangeChildren(false);
	}

	private void RefreshLootSeizedPanel()
	{
		Diagnostics.Assert(GroundBattle != null);
		Diagnostics.Assert(GroundBattle.BattleReport != null);
		// Each loot entry becomes one row, bound by RefreshLootSeized with the attacker empire,
		// the entry's key and its amount.
		IDictionary<StaticString, float> attackerLoot = GroundBattle.BattleReport.AttackerLoot;
		int count = attackerLoot.Count;
		LootSeizedTable.ReserveChildren(count, LootSeizedItemPrefab, "LootSeized");
		LootSeizedTable.RefreshChildrenIDictionary(attackerLoot, RefreshLootSeized);
		LootSeizedTable.ArrangeChildren(false);
	}

	private void RefreshDestroyedPopulation(AgeTransform tableItem, GroundBattleBattleReportPopulationCount populationCount, int index)
	{
		// Rows without the expected component are left unbound instead of raising an error.
		PopulationCount component = tableItem.GetComponent<PopulationCount>();
		if (component != null)
		{
			component.Bind(populationCount);
		}
	}

	private void RefreshDestroyedImprovement(AgeTransform tableItem, IGuiConstructible guiConstructible, int index)
	{
		DestroyedImprovementItem component = tableItem.GetComponent<DestroyedImprovementItem>();
		if (component != null)
		{
			component.Bind(guiConstructible);
		}
	}

	private void RefreshLootSeized(AgeTransform tableItem, KeyValuePair<StaticString, float> kvp, int index)
	{
		LootSeizedItem component = tableItem.GetComponent<LootSeizedItem>();
		if (component != null)
		{
			component.RefreshLoot(GroundBattle.AttackerEmpire, kvp.Key, kvp.Value);
		}
	}

	private void RefreshWarPressureGroup()
	{
		// A positive difference is coloured blue and a negative one red. Zero keeps the default
		// label colour and shows a dash instead of a number.
		float warExhaustTrendDifference = NotificationGroundBattleReport.WarExhaustTrendDifference;
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(DiplomacyScreen.WarExhaustGuiElementName);
		Color color = Gui.GetColor("ColorLabelVariable");
		if (warExhaustTrendDifference > 0f)
		{
			color = Gui.GetColor("WarExhaustColorPositiveBlue");
		}
		else if (warExhaustTrendDifference < 0f)
		{
			color = Gui.GetColor("WarExhaustColorNegativeRed");
		}
		string str = color.ToAgeHexaKey(true);
		string differenceText = (warExhaustTrendDifference != 0f) ? warExhaustTrendDifference.ToString(1, false, true) : "-";
		// The colour key goes before the value and #REVERT# follows it, so only the number is
		// tinted.
		WarExhaustLabel.Text = $"{Gui.Localize(extendedGuiElement.Title)} {str}{differenceText}#REVERT#";
		WarExhaustLabel.AgeTransform.CenterOnParentHorizontally();
		WarExhaustIcon.Texture = Gui.GetTexture(extendedGuiElement.Name, Gui.ImageSize.Small, null);
		// The label is centred first, because the icon's X is computed from the label's position
		// to sit directly to its left.
		WarExhaustIcon.AgeTransform.X = WarExhaustLabel.AgeTransform.X - WarExhaustIcon.AgeTransform.Width;
		// The trend with the right empire is scaled by game speed and turned into a percent. When
		// its magnitude is within 0.01 of WarInstance.WarExhaustTrendCap, the maximum-reached text
		// is appended; for example, a trend of -0.05 at speed 1 gives 5, which would match a cap
		// of 5.
		float exhaustTrendPercent = Gui.PlayerGuiEmpire.GetExhaustTrendWith(DisplayedRightEmpire) * Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier) * 100f;
		if (Math.Abs(Math.Abs(exhaustTrendPercent) - WarInstance.WarExhaustTrendCap) < 0.01f)
		{
			AgePrimitiveLabel warExhaustLabel = WarExhaustLabel;
			warExhaustLabel.Text = warExhaustLabel.Text + " " + Gui.Localize(BattleReportNotificationWindow.MaximumWarExhaustReachedLocalizationKey);
		}
	}

	private void StartReplayTimer()
	{
		// Stopping first ensures that only one replay timer coroutine runs at a time.
		StopReplayTimer();
		timerCoroutine = StartCoroutine(ReplayCoroutine());
	}

	private IEnumerator ReplayCoroutine()
	{
		float totalReplayTime = 40f;
		float remainingTime = totalReplayTime;
		ReplayTimerSector.AgeTransform.Visible = true;
		ReplayButton.Enable = true;
		while (totalReplayTime > float.Epsilon && remainingTime > float.Epsilon)
		{
			// The sector's angle is the remaining fraction of 360 degrees: 20 of 40 seconds left
			// gives 180.
			float ratio = remainingTime / totalReplayTime;
			ReplayTimerSector.MaxAngle = 360f * ratio;
			yield return null;
		}
		ReplayButton.Enable = false;
		timerCoroutine = null;
	}

	private void StopReplayTimer()
	{
		if (timerCoroutine != null)
		{
			StopCoroutine(timerCoroutine);
			timerCoroutine = null;
		}
		// The sector is hidden even when no coroutine was running.
		ReplayTimerSector.AgeTransform.Visible = false;
	}

	private void OnStandByCb(GameObject obj = null)
	{
		// The stand-by order is posted before dismissing. The dismissal then also sends a replay
		// refusal if the battle is still replayable.
		GroundBattle.OrderStandBy();
		OnDismissCb();
	}

	private void OnContinueCb(GameObject obj = null)
	{
		OnDismissCb();
	}

	private void OnReplayCb(GameObject obj)
	{
		OnReplayWanted();
	}

	private void OnReplayWanted()
	{
		// Marks this player as wanting the replay on the server, then hides this notification.
		OrderSetGroundBattleReplayStatus order = new OrderSetGroundBattleReplayStatus(GroundBattle.GUID, Gui.PlayerEmpire.Index, GroundBattleReplayStatusType.Wanted);
		Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
		Gui.GuiNotificationService.ToggleGuiNotification(base.GuiNotification, false);
	}

	private void OnReplayRefused()
	{
		OrderSetGroundBattleReplayStatus order = new OrderSetGroundBattleReplayStatus(GroundBattle.GUID, Gui.PlayerEmpire.Index, GroundBattleReplayStatusType.Refused);
		Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
	}
}
