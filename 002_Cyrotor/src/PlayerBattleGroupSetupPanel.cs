/*
 * Fills the player's side of the battle setup notification. The flotillas panel is rebound with
 * non-reinforcement flotillas and refreshed at once. The reinforcement reordering controls are
 * then set from the reinforcement garrison selected in notificationBattleSetup. Selecting,
 * including or moving a reinforcement changes the leader empire's contender setup, reorganizes the
 * reinforcements and marks the panel dirty. The changes show at the next Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PlayerBattleGroupSetupPanel : BattleGroupSetupPanel
{
	protected override void Refresh()
	{
		base.Refresh();
		this.BattleFlotillasPanel.Unbind();
		this.BattleFlotillasPanel.Hide(true);
		List<GuiFlotilla> guiFlotillas = new List<GuiFlotilla>();
		for (int i = 0; i < this.EncounterGroup.Setup.FlotillaSetups.Count; i++)
		{
			if (!this.EncounterGroup.Setup.FlotillaSetups[i].Reinforcement)
			{
				// Unlike the report panel, the count passed here is the total number of flotilla
				// setups, reinforcements included; the last argument is always true.
				guiFlotillas.Add(new GuiFlotilla(this.EncounterGroup.Setup.FlotillaSetups[i], i, this.EncounterGroup.Setup.FlotillaSetups.Count, this.EncounterGroup.Status == EncounterEntityStatus.Destroyed, true));
			}
		}
		this.BattleFlotillasPanel.Bind(this.mainGuiBattleGarrisons, guiFlotillas, base.gameObject, this.OtherEmpire);
		this.BattleFlotillasPanel.Show(true);
		// Refreshes the flotillas panel immediately instead of waiting for its next dirty pass.
		this.BattleFlotillasPanel.RefreshNow();
		// The default tooltip; the no-selection branch may replace it.
		this.ReinforcementReorderingGroup.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%NotificationBattleSetupReinforcementReorderingDescription"), FailureFlags.NotInEarlyAccess, null, null, null);
		if (this.notificationBattleSetup.SelectedReinforcementGarrisonSetup != null)
		{
			this.ReinforcementReorderingGroup.Enable = true;
			// Up is disabled when the selected garrison comes first in the list, and Down when it
			// comes last; with a single reinforcement, both are disabled. An empty list leaves
			// both buttons as they were.
			if (this.reinforcementGuiBattleGarrisons.Count > 0)
			{
				this.MoveReinforcementUpButton.Enable = (this.notificationBattleSetup.SelectedReinforcementGarrisonSetup.GarrisonGUID != this.reinforcementGuiBattleGarrisons[0].GUID);
				this.MoveReinforcementDownButton.Enable = (this.notificationBattleSetup.SelectedReinforcementGarrisonSetup.GarrisonGUID != this.reinforcementGuiBattleGarrisons[this.reinforcementGuiBattleGarrisons.Count - 1].GUID);
			}
		}
		else
		{
			// With nothing selected, the whole group is disabled and both buttons are reset to
			// enabled.
			this.ReinforcementReorderingGroup.Enable = false;
			this.MoveReinforcementUpButton.Enable = true;
			this.MoveReinforcementDownButton.Enable = true;
			// The tooltip explains why reordering is unavailable. It uses the forbidden text when
			// the player's group has no reinforcement setups, and the no-tech text when an invalid
			// setup reports a MustHaveTechnology failure. Otherwise the default stays.
			EncounterGroup groupByEmpireIndex = this.notificationBattleSetup.GetEncounter().GetGroupByEmpireIndex(Gui.PlayerEmpire.Index);
			if (groupByEmpireIndex.Setup.ReinforcementFlotillaSetups != null && groupByEmpireIndex.Setup.ReinforcementFlotillaSetups.Count > 0)
			{
				List<FailureInfo> reinforcementFailures = new List<FailureInfo>();
				for (int j = 0; j < groupByEmpireIndex.Setup.ReinforcementFlotillaSetups.Count; j++)
				{
					EncounterFlotillaSetup encounterFlotillaSetup = groupByEmpireIndex.Setup.ReinforcementFlotillaSetups[j];
					if (!encounterFlotillaSetup.IsFlotillaValid)
					{
						// Only flotillas already marked invalid are re-checked, and their failures
						// are collected into one shared list.
						encounterFlotillaSetup.FlotillaDefinition.IsFlotillaValid(groupByEmpireIndex.PlayPrerequisiteContext, reinforcementFailures);
					}
				}
				if (FailureInfo.ContainsFlag(FailureFlags.MustHaveTechnology, reinforcementFailures))
				{
					this.ReinforcementReorderingGroup.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%NotificationBattleSetupReinforcementReorderingNoTechDescription"), FailureFlags.NotInEarlyAccess, null, null, null);
				}
			}
			else
			{
				this.ReinforcementReorderingGroup.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%NotificationBattleSetupReinforcementReorderingForbiddenDescription"), FailureFlags.NotInEarlyAccess, null, null, null);
			}
		}
	}

	protected override void BindReinforcementGarrisonPanel(AgeTransform tableItem, GuiBattleGarrison guiBattleGarrison, int index)
	{
		ReinforcementGarrisonSetupPanel component = tableItem.GetComponent<ReinforcementGarrisonSetupPanel>();
		if (component != null)
		{
			component.ShowHeroShip = true;
			component.Bind(guiBattleGarrison, base.gameObject, this.OtherEmpire, true);
			component.Show(true);
		}
	}

	private void ChangeSelectedReinforcementRanking(int rankingDiff)
	{
		// Changes the setup of the contender whose index matches the leader's empire. The selected
		// garrison's ranking moves by rankingDiff; for example, ranking 2 moved up (-1) becomes 1.
		// Only the first match is changed. If no contender matches, nothing changes and the panel
		// is not marked dirty.
		for (int i = 0; i < this.EncounterGroup.Setup.ContenderSetups.Count; i++)
		{
			EncounterContenderSetup encounterContenderSetup = this.EncounterGroup.Setup.ContenderSetups[i];
			if (encounterContenderSetup.ContenderIndex == this.EncounterGroup.Leader.Empire.Index)
			{
				encounterContenderSetup.SetGarrisonSetupRanking(this.notificationBattleSetup.SelectedReinforcementGarrisonSetup, this.notificationBattleSetup.SelectedReinforcementGarrisonSetup.Ranking + rankingDiff);
				this.EncounterGroup.Setup.ReorganizeReinforcements();
				base.Dirty = true;
				break;
			}
		}
	}

	private void OnReinforcementGarrisonSelected(ReinforcementGarrisonSetupPanel reinforcementGarrisonPanel)
	{
		// Clicking the garrison that is already selected deselects it; any other garrison becomes
		// the new selection.
		if (this.notificationBattleSetup.SelectedReinforcementGarrisonSetup != reinforcementGarrisonPanel.GuiBattleGarrisons[0].GarrisonData)
		{
			this.notificationBattleSetup.SelectedReinforcementGarrisonSetup = (reinforcementGarrisonPanel.GuiBattleGarrisons[0].GarrisonData as EncounterGarrisonSetup);
		}
		else
		{
			this.notificationBattleSetup.SelectedReinforcementGarrisonSetup = null;
		}
		base.Dirty = true;
	}

	private void OnReinforcementGarrisonIncluded(ReinforcementGarrisonSetupPanel reinforcementGarrisonPanel, bool include)
	{
		for (int i = 0; i < this.EncounterGroup.Setup.ContenderSetups.Count; i++)
		{
			EncounterContenderSetup encounterContenderSetup = this.EncounterGroup.Setup.ContenderSetups[i];
			// Includes or excludes the clicked garrison for the leader empire's contender, then
			// reorganizes the reinforcements, as in ChangeSelectedReinforcementRanking.
			if (encounterContenderSetup.ContenderIndex == this.EncounterGroup.Leader.Empire.Index)
			{
				encounterContenderSetup.InvolveGarrisonInEncounter(this.EncounterGroup.Encounter, reinforcementGarrisonPanel.GuiBattleGarrisons[0].GarrisonData as EncounterGarrisonSetup, include);
				this.EncounterGroup.Setup.ReorganizeReinforcements();
				base.Dirty = true;
				break;
			}
		}
	}

	private void MoveReinforcementUpCb(GameObject obj = null)
	{
		// Both move callbacks log a warning and do nothing when no reinforcement is selected.
		if (this.notificationBattleSetup.SelectedReinforcementGarrisonSetup == null)
		{
			Gui.LogWarning("Trying to change the ranking of a reinforcement while no reinforcement is selected");
			return;
		}
		this.ChangeSelectedReinforcementRanking(-1);
	}

	private void MoveReinforcementDownCb(GameObject obj = null)
	{
		if (this.notificationBattleSetup.SelectedReinforcementGarrisonSetup == null)
		{
			Gui.LogWarning("Trying to change the ranking of a reinforcement while no reinforcement is selected");
			return;
		}
		this.ChangeSelectedReinforcementRanking(1);
	}

	public BattleFlotillasPanel BattleFlotillasPanel;

	public AgeTransform ReinforcementReorderingGroup;

	public AgeControlButton MoveReinforcementUpButton;

	public AgeControlButton MoveReinforcementDownButton;
}
