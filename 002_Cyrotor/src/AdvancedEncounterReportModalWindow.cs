/*
 * Shows a modal battle report for one finished encounter, taken from a battle-report notification.
 * OnBeginShow reads the encounter and treats its left group as the player side and its right group
 * as the enemy side. It binds the panels, play cards, gauges and labels to those two groups and
 * fills the phase rows. The main content stays hidden until OnEndShow, which plays the entry
 * modifiers only when the encounter differs from the last one shown and otherwise resets them.
 * Toggle callbacks show or hide the fleet panels and redraw the damage gauges, and hover callbacks
 * light up the flotilla cards and phase header that match a flotilla stat row.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AdvancedEncounterReportModalWindow : GuiModalWindow, ISelectedEncounterPlayProvider
{
	/// <summary>
	/// Minimum number of phase rows. FilterPhaseReports pads the list with nulls up to this count,
	/// so two battle phases give two reports plus one empty row.
	/// </summary>
	public static readonly int DisplayedPhaseCount = 3;

	public Transform BattlePlayCardPrefab;

	public AgePrimitiveLabel BattleTitle;

	public BattleGroupInfoPanel PlayerBattleGroupInfoPanel;

	public AgeControlToggle ShowPlayerFleetsToggle;

	public BattleGroupReportPanel PlayerBattleGroupReportPanel;

	public BattleGroupInfoPanel EnemyBattleGroupInfoPanel;

	public AgeControlToggle ShowEnemyFleetsToggle;

	public EnemyBattleGroupReportPanel EnemyBattleGroupReportPanel;

	public BattlePowerGauge BattlePowerGauge;

	public AgeTransform PlayerPlayCardContainer;

	public AgeTransform EnemyPlayCardContainer;

	public AgeTransform Container3D;

	public EncounterPlayScreen3D EncounterPlayScreen3D;

	public AgePrimitiveLabel PlayerCPLabel;

	public AgePrimitiveFrame PlayerCPFrame;

	public AgePrimitiveLabel EnemyCPLabel;

	public AgePrimitiveFrame EnemyCPFrame;

	public DamageGauge PlayerDamageGauge;

	public AgePrimitiveLabel PlayerTotalDamageLabel;

	public AgePrimitiveFrame PlayerTotalDamageFrame;

	public AgeTooltip PlayerTotalDamageTooltip;

	public DamageGauge EnemyDamageGauge;

	public AgePrimitiveLabel EnemyTotalDamageLabel;

	public AgePrimitiveFrame EnemyTotalDamageFrame;

	public AgeTooltip EnemyTotalDamageTooltip;

	public AgeTransform AdvancedReportPhaseItemContainer;

	public AgeControlToggle ShowMissedDamageToggle;

	public AgeTransform PlayerFlotillaCard2DContainer;

	public AgeTransform EnemyFlotillaCard2DContainer;

	/// <summary>
	/// Rows for the phase list, rebuilt on each show. Null entries at the end are padding for empty
	/// rows.
	/// </summary>
	private List<EncounterPhaseReport> filteredPhaseReports = new List<EncounterPhaseReport>();

	private BattlePlayCard playerPlayCard;

	private BattlePlayCard enemyPlayCard;

	/// <summary>
	/// Encounter shown last time. OnEndShow and DelayedRefresh compare it with the current
	/// encounter to choose between a full entry animation with a 1.8 second wait, or a modifier
	/// reset with a one-frame wait.
	/// </summary>
	private GameEntityGUID lastEncounterGUID;

	/// <summary>
	/// Reads PlayerEncounterGroup, so it only works after OnBeginShow has assigned the groups.
	/// </summary>
	public EncounterPlayDefinition SelectedPlayerPlayDefinition
	{
		get
		{
			return PlayerEncounterGroup.Setup.PlayDefinition;
		}
	}

	private Empire PlayerLeaderEmpire
	{
		get
		{
			return PlayerEncounterGroup.Leader.Empire;
		}
	}

	private Empire EnemyLeaderEmpire
	{
		get
		{
			return EnemyEncounterGroup.Leader.Empire;
		}
	}

	/// <summary>
	/// Created from the prefab under its container on first access and placed at the container's
	/// origin; later accesses reuse the same card.
	/// </summary>
	private BattlePlayCard PlayerPlayCard
	{
		get
		{
			if (playerPlayCard == null)
			{
				playerPlayCard = PlayerPlayCardContainer.InstantiateChild<BattlePlayCard>(BattlePlayCardPrefab, "PlayerPlayCard");
				playerPlayCard.AgeTransform.X = 0f;
				playerPlayCard.AgeTransform.Y = 0f;
			}
			return playerPlayCard;
		}
	}

	/// <summary>
	/// Same lazy creation as PlayerPlayCard, under the enemy container.
	/// </summary>
	private BattlePlayCard EnemyPlayCard
	{
		get
		{
			if (enemyPlayCard == null)
			{
				enemyPlayCard = EnemyPlayCardContainer.InstantiateChild<BattlePlayCard>(BattlePlayCardPrefab, "EnemyPlayCard");
				enemyPlayCard.AgeTransform.X = 0f;
				enemyPlayCard.AgeTransform.Y = 0f;
			}
			return enemyPlayCard;
		}
	}

	public NotificationBattleReport NotificationBattleReport { get; set; }

	public Encounter Encounter { get; set; }

	/// <summary>
	/// Assigned in OnBeginShow from the notification's left group index, and used as the player
	/// side throughout the window.
	/// </summary>
	public EncounterGroup PlayerEncounterGroup { get; private set; }

	public EncounterGroup EnemyEncounterGroup { get; private set; }

	public GameEntityGUID PlayerEncounterEntityGUID
	{
		get
		{
			return PlayerEncounterGroup.EncounterEntityGUID;
		}
	}

	/// <summary>
	/// Exit and right click also switch off the battle-report notification before the base class
	/// handles the input.
	/// </summary>
	public override bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.Exit || inputAction == InputAction.RightClick)
		{
			Gui.GuiNotificationService.ToggleGuiNotification(NotificationBattleReport, false);
		}
		return base.HandleInput(inputAction);
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		PlayerBattleGroupReportPanel.Load();
		EnemyBattleGroupReportPanel.Load();
	}

	protected override void Unload()
	{
		base.Unload();
		PlayerBattleGroupReportPanel.Unload();
		EnemyBattleGroupReportPanel.Unload();
	}

	/// <summary>
	/// NotificationBattleReport must be set before showing. If it yields no encounter, the window
	/// hides itself and returns before base.OnBeginShow, so nothing gets bound.
	/// </summary>
	protected override void OnBeginShow(bool instant)
	{
		Gui.AssertNotNull(NotificationBattleReport);
		Encounter = NotificationBattleReport.GetEncounter();
		if (Encounter == null)
		{
			Gui.LogWarning("Trying to show the advanced report without any encounter.");
			Gui.GuiService.HideWindow(this, false);
			return;
		}
		// Each report panel receives its own group and the opposing group's leader empire.
		PlayerEncounterGroup = Encounter.Groups[NotificationBattleReport.LeftEmpireGroupIndex];
		EnemyEncounterGroup = Encounter.Groups[NotificationBattleReport.RightEmpireGroupIndex];
		PlayerBattleGroupReportPanel.Bind(PlayerEncounterGroup, EnemyEncounterGroup.Leader.Empire);
		EnemyBattleGroupReportPanel.Bind(EnemyEncounterGroup, PlayerEncounterGroup.Leader.Empire);
		base.OnBeginShow(instant);
		Dirty = true;
		Container3D.StartAllModifiers(true, false);
		// Title and tooltip come from the GUI element named after the player group's end-battle
		// status. Fixed fallback text is used when no such element exists.
		GuiElement descriptor = Gui.GetGuiElement(PlayerEncounterGroup.GetDescriptorNameFromType("EndBattleStatus"));
		if (descriptor != null)
		{
			BattleTitle.Text = Gui.Localize(descriptor.Title);
			BattleTitle.AgeTransform.AgeTooltip.Content = descriptor.Description;
		}
		else
		{
			BattleTitle.Text = "Unknown encounter result";
			BattleTitle.AgeTransform.AgeTooltip.Content = string.Empty;
		}
		// The fleet report panels start hidden. ShowPlayerFleetsToggle and ShowEnemyFleetsToggle
		// reveal them through their callbacks.
		PlayerBattleGroupReportPanel.Hide(true);
		EnemyBattleGroupReportPanel.Hide(true);
		PlayerBattleGroupInfoPanel.Bind(PlayerEncounterGroup);
		EnemyBattleGroupInfoPanel.Bind(EnemyEncounterGroup);
		PlayerBattleGroupInfoPanel.RefreshNow();
		EnemyBattleGroupInfoPanel.RefreshNow();
		PlayerBattleGroupInfoPanel.Show(true);
		EnemyBattleGroupInfoPanel.Show(true);
		// Each play card is wrapped in a slot and bound with its own leader, the opposing leader
		// and its own flotilla setups.
		GuiBattlePlaySlot playerGuiBattlePlaySlot = new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(PlayerEncounterGroup.PlayDefinition));
		PlayerPlayCard.Bind(this, playerGuiBattlePlaySlot, PlayerEncounterGroup.Leader.Empire, false, false, 0, null, EnemyEncounterGroup.Leader.Empire, PlayerEncounterGroup.Setup.FlotillaSetups);
		GuiBattlePlaySlot enemyGuiBattlePlaySlot = new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(EnemyEncounterGroup.PlayDefinition));
		EnemyPlayCard.Bind(this, enemyGuiBattlePlaySlot, EnemyEncounterGroup.Leader.Empire, false, false, 0, null, PlayerEncounterGroup.Leader.Empire, EnemyEncounterGroup.Setup.FlotillaSetups);
		BattlePowerGauge.Refresh(PlayerEncounterGroup, EnemyEncounterGroup, false, true);
		EncounterPlayScreen3D.OnShow(this, PlayerEncounterGroup, EnemyEncounterGroup, false, "EncounterReport");
		RefreshCPLabel(PlayerCPLabel, PlayerCPFrame, PlayerEncounterGroup);
		RefreshCPLabel(EnemyCPLabel, EnemyCPFrame, EnemyEncounterGroup);
		// The group arguments are swapped for the enemy gauge. OnSwitchShowMissedDamageToggleCb
		// repeats both Refresh calls when the missed-damage toggle changes.
		PlayerDamageGauge.Refresh(PlayerEncounterGroup, EnemyEncounterGroup, ShowMissedDamageToggle.State, "Player");
		PlayerTotalDamageLabel.TintColor = PlayerLeaderEmpire.Color;
		PlayerTotalDamageFrame.TintColor = PlayerLeaderEmpire.Color;
		// The label shows the formatted amount, and the tooltip shows the floored whole number;
		// 152.7 becomes "152".
		float playerDamage = DamageGauge.GetFlotillasPropertyValue(PlayerEncounterGroup, SimulationProperties.Flotilla.DamageApplied);
		PlayerTotalDamageLabel.Text = Gui.FormatAmount(playerDamage, true, true, false) + " [damageApplied]";
		PlayerTotalDamageTooltip.Content = Gui.Localize("%AdvancedReportModalWindowPlayerTotalDamageDescription", Mathf.Floor(playerDamage).ToString());
		EnemyDamageGauge.Refresh(EnemyEncounterGroup, PlayerEncounterGroup, ShowMissedDamageToggle.State, "Enemy");
		EnemyTotalDamageLabel.TintColor = EnemyLeaderEmpire.Color;
		EnemyTotalDamageFrame.TintColor = EnemyLeaderEmpire.Color;
		// The enemy total reads the same DamageApplied property from the enemy group, but its
		// label carries the damageReceived tag.
		float enemyDamage = DamageGauge.GetFlotillasPropertyValue(EnemyEncounterGroup, SimulationProperties.Flotilla.DamageApplied);
		EnemyTotalDamageLabel.Text = Gui.FormatAmount(enemyDamage, true, true, false) + " [damageReceived]";
		EnemyTotalDamageTooltip.Content = Gui.Localize("%AdvancedReportModalWindowEnemyTotalDamageDescription", Mathf.Floor(enemyDamage).ToString());
		// Filtering must come first, because the container builds one row per list entry, null
		// padding included.
		FilterPhaseReports();
		AdvancedReportPhaseItemContainer.RefreshChildrenIList(filteredPhaseReports, RefreshAdvancedReportPhaseItems);
		// The camouflage notice is suppressed if either side retreated.
		if (PlayerEncounterGroup != null && EnemyEncounterGroup != null)
		{
			bool playerRetreated = PlayerEncounterGroup.HasRetreated();
			bool enemyRetreated = EnemyEncounterGroup.HasRetreated();
			RefreshCamouflageLabel(playerRetreated || enemyRetreated);
		}
		// Hidden here and revealed in OnEndShow, where their modifiers are started or reset.
		MainContainer.Visible = false;
		EncounterPlayScreen3D.AgeTransform.Visible = false;
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		MainContainer.Visible = true;
		EncounterPlayScreen3D.AgeTransform.Visible = true;
		// A new encounter plays the entry modifiers from the start, while reopening the same
		// encounter resets them instead.
		if (lastEncounterGUID != Encounter.GUID)
		{
			MainContainer.StartAllModifiers(true, true);
			EncounterPlayScreen3D.AgeTransform.StartAllModifiers(true, true);
		}
		else
		{
			MainContainer.ResetAllModifiers(false, true, true);
			EncounterPlayScreen3D.AgeTransform.ResetAllModifiers(false, true, true);
		}
		// Started before lastEncounterGUID is updated. A coroutine runs up to its first yield
		// inside StartCoroutine, so DelayedRefresh still compares against the previous GUID.
		StartCoroutine(DelayedRefresh());
		lastEncounterGUID = Encounter.GUID;
	}

	/// <summary>
	/// The info panels are unbound and hidden here and again in OnEndHide. The 3D container's exit
	/// modifiers only run for non-instant hides.
	/// </summary>
	protected override void OnBeginHide(bool instant)
	{
		PlayerBattleGroupInfoPanel.Unbind();
		EnemyBattleGroupInfoPanel.Unbind();
		PlayerBattleGroupInfoPanel.Hide(true);
		EnemyBattleGroupInfoPanel.Hide(true);
		if (!instant)
		{
			Container3D.StartAllModifiers(false, false);
		}
		base.OnBeginHide(instant);
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Clearing the toggles keeps them in step with the report panels, which OnBeginShow hides
		// on the next show.
		ShowPlayerFleetsToggle.State = false;
		ShowEnemyFleetsToggle.State = false;
		if (EncounterPlayScreen3D != null)
		{
			EncounterPlayScreen3D.OnHide();
		}
		PlayerBattleGroupInfoPanel.Unbind();
		EnemyBattleGroupInfoPanel.Unbind();
		PlayerBattleGroupInfoPanel.Hide(true);
		EnemyBattleGroupInfoPanel.Hide(true);
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (EncounterPlayScreen3D != null)
		{
			EncounterPlayScreen3D.Refresh();
		}
	}

	/// <summary>
	/// Keeps, in order, only the reports whose phase in the encounter sequence definition is a
	/// battle phase, then pads with nulls up to DisplayedPhaseCount. For example, four reports with
	/// two battle phases give two reports and one null. If the sequence definition is missing, an
	/// error is logged and the list stays empty with no padding.
	/// </summary>
	private void FilterPhaseReports()
	{
		filteredPhaseReports.Clear();
		IDatabase<EncounterSequenceDefinition> database = Databases.GetDatabase<EncounterSequenceDefinition>(false);
		Gui.AssertNotNull(database);
		EncounterSequenceDefinition value = null;
		if (!database.TryGetValue(ServerEncounter.encounterSequenceName, out value))
		{
			Gui.LogError("Couldn't find the encounter sequence.");
			return;
		}
		for (int i = 0; i < Encounter.PhaseReports.Count; i++)
		{
			EncounterPhaseReport encounterPhaseReport = Encounter.PhaseReports[i];
			// PhaseIndex indexes the sequence definition's phase array directly.
			if (value.Phases[encounterPhaseReport.PhaseIndex].IsBattlePhase)
			{
				filteredPhaseReports.Add(encounterPhaseReport);
			}
		}
		while (filteredPhaseReports.Count < DisplayedPhaseCount)
		{
			filteredPhaseReports.Add(null);
		}
	}

	/// <summary>
	/// Shows the total command points and the remaining command points, which are the total minus
	/// LostCP; 20 total with 7 lost shows 20 and 13.
	/// </summary>
	private void RefreshCPLabel(AgePrimitiveLabel label, AgePrimitiveFrame frame, EncounterGroup encounterGroup)
	{
		float commandPoints = encounterGroup.GetPropertyValue(SimulationProperties.EncounterGroup.CommandPoints);
		float remainingCommandPoints = commandPoints - encounterGroup.GetPropertyValue(SimulationProperties.EncounterGroup.LostCP);
		label.Text = Gui.Localize("%AdvancedReportModalWindowCommandPointsTitle", commandPoints, remainingCommandPoints);
		frame.TintColor = encounterGroup.Leader.Empire.Color;
	}

	/// <summary>
	/// Called once per row, including padding rows whose phaseReport is null. The window's game
	/// object and the row index are passed through to the item.
	/// </summary>
	private void RefreshAdvancedReportPhaseItems(AgeTransform tableItem, EncounterPhaseReport phaseReport, int index)
	{
		AdvancedReportPhaseItem component = tableItem.GetComponent<AdvancedReportPhaseItem>();
		if (component != null)
		{
			component.Refresh(base.gameObject, phaseReport, PlayerEncounterGroup, EnemyEncounterGroup, index);
		}
	}

	/// <summary>
	/// The label shows only when nobody retreated and the enemy panel reports a camouflaged ship in
	/// its garrison. Nothing happens if the panel or label is absent.
	/// </summary>
	private void RefreshCamouflageLabel(bool hasAnyContenderRetreated)
	{
		if (EnemyBattleGroupReportPanel != null && EnemyBattleGroupReportPanel.CamouflageRevealedLabel != null)
		{
			EnemyBattleGroupReportPanel.CamouflageRevealedLabel.Visible = !hasAnyContenderRetreated && EnemyBattleGroupReportPanel.IsAnyShipCamouflagedInGarrison();
		}
	}

	private void OnMouseEnterFlotillaStatItem(AdvancedReportPhaseFlotillaStatItem flotillaStatItem)
	{
		if (flotillaStatItem != null)
		{
			HighlightOnHoverFlotillaStatItem(flotillaStatItem, true);
		}
	}

	private void OnMouseLeaveFlotillaStatItem(AdvancedReportPhaseFlotillaStatItem flotillaStatItem)
	{
		if (flotillaStatItem != null)
		{
			HighlightOnHoverFlotillaStatItem(flotillaStatItem, false);
		}
	}

	/// <summary>
	/// Sets the same state on both the flotilla-index toggle and the range-icon toggle of every
	/// player and enemy card whose VisualFlotillaIndex equals the stat item's. It also sets the
	/// phase-name toggle of the phase row whose ItemIndex equals PhaseItemIndex. Mouse enter passes
	/// true and mouse leave passes false.
	/// </summary>
	private void HighlightOnHoverFlotillaStatItem(AdvancedReportPhaseFlotillaStatItem flotillaStatItem, bool state)
	{
		for (int i = 0; i < PlayerFlotillaCard2DContainer.Children.Count; i++)
		{
			EncounterPlayFlotillaCard2D playerCard = PlayerFlotillaCard2DContainer.Children[i].GetComponent<EncounterPlayFlotillaCard2D>();
			if (playerCard.Card3D.VisualFlotillaIndex == flotillaStatItem.VisualFlotillaIndex)
			{
				AgeControlToggle toggle = playerCard.Card3D.FlotillaIndex.GetComponent<AgeControlToggle>();
				if (toggle != null)
				{
					toggle.State = state;
				}
				toggle = playerCard.RangeIconGroup.GetComponent<AgeControlToggle>();
				if (toggle != null)
				{
					toggle.State = state;
				}
			}
		}
		for (int j = 0; j < EnemyFlotillaCard2DContainer.Children.Count; j++)
		{
			EncounterPlayFlotillaCard2D enemyCard = EnemyFlotillaCard2DContainer.Children[j].GetComponent<EncounterPlayFlotillaCard2D>();
			if (enemyCard.Card3D.VisualFlotillaIndex == flotillaStatItem.VisualFlotillaIndex)
			{
				AgeControlToggle toggle = enemyCard.Card3D.FlotillaIndex.GetComponent<AgeControlToggle>();
				if (toggle != null)
				{
					toggle.State = state;
				}
				toggle = enemyCard.RangeIconGroup.GetComponent<AgeControlToggle>();
				if (toggle != null)
				{
					toggle.State = state;
				}
			}
		}
		for (int k = 0; k < AdvancedReportPhaseItemContainer.Children.Count; k++)
		{
			AdvancedReportPhaseItem phaseItem = AdvancedReportPhaseItemContainer.Children[k].GetComponent<AdvancedReportPhaseItem>();
			if (phaseItem.ItemIndex == flotillaStatItem.PhaseItemIndex)
			{
				AgeControlToggle toggle = phaseItem.PhaseNameGroup.GetComponent<AgeControlToggle>();
				if (toggle != null)
				{
					toggle.State = state;
				}
			}
		}
	}

	/// <summary>
	/// Routed through HandleInput so the back button also switches off the notification.
	/// </summary>
	private void OnBackCb(GameObject obj = null)
	{
		HandleInput(InputAction.Exit);
	}

	private void OnShowPlayerFleetsCb(GameObject obj = null)
	{
		if (ShowPlayerFleetsToggle.State)
		{
			PlayerBattleGroupReportPanel.Show();
		}
		else
		{
			PlayerBattleGroupReportPanel.Hide();
		}
	}

	private void OnShowEnemyFleetsCb(GameObject obj = null)
	{
		if (ShowEnemyFleetsToggle.State)
		{
			EnemyBattleGroupReportPanel.Show();
		}
		else
		{
			EnemyBattleGroupReportPanel.Hide();
		}
	}

	private void OnSwitchShowMissedDamageToggleCb(GameObject obj = null)
	{
		PlayerDamageGauge.Refresh(PlayerEncounterGroup, EnemyEncounterGroup, ShowMissedDamageToggle.State, "Player");
		EnemyDamageGauge.Refresh(EnemyEncounterGroup, PlayerEncounterGroup, ShowMissedDamageToggle.State, "Enemy");
	}

	/// <summary>
	/// Waits 1.8 seconds when the encounter differs from the last one shown, otherwise one frame,
	/// then refreshes the 3D screen.
	/// </summary>
	private IEnumerator DelayedRefresh()
	{
		if (lastEncounterGUID != Encounter.GUID)
		{
			yield return new WaitForSeconds(1.8f);
		}
		else
		{
			yield return null;
		}
		EncounterPlayScreen3D.Refresh();
	}
}
