/*
 * Builds the battle report for one encounter group. Bind sorts the leader empire's garrisons into
 * main and reinforcement lists and skips garrisons with no ships. It also picks the first main
 * garrison with a hero. Refresh hides the reinforcement section, arranges the tables and shows the
 * retreat-failed label only when the group retreated and its main garrison found no escape node.
 * The lists are cleared on each Bind and on Unbind, so rebinding replaces any earlier report.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class BattleGroupReportPanel : GuiPanel
{
	public Transform ReinforcementGarrisonPanelPrefab;

	public AgeTransform AllBattleGarrisonPanelsTable;

	public AgeControlScrollView AllBattleGarrisonPanelsScrollView;

	public AgePrimitiveLabel InvolvedReinforcementTitleLabel;

	public AgeTransform ReinforcementGarrisonPanelsTable;

	public AgeTransform ContentTable;

	public AgePrimitiveLabel RetreatFailedLabel;

	protected NotificationBattleReport notificationBattleReport;

	protected List<GuiBattleGarrison> mainGuiBattleGarrisons = new List<GuiBattleGarrison>();

	protected List<GuiBattleGarrison> reinforcementGuiBattleGarrisons = new List<GuiBattleGarrison>();

	public EncounterGroup EncounterGroup { get; private set; }

	public EncounterContender LeaderContender { get; private set; }

	protected Empire OtherEmpire { get; set; }

	private GuiHero MainGuiHero { get; set; }

	public virtual void Bind(EncounterGroup encounterGroup, Empire otherEmpire)
	{
		// The report notification is read from the battle report window, and the lists are cleared
		// so each Bind starts from an empty report.
		AllBattleGarrisonPanelsTable.StrictVisibility = true;
		BattleReportNotificationWindow window = Gui.GuiService.GetWindow<BattleReportNotificationWindow>(true);
		notificationBattleReport = window.GuiNotification as NotificationBattleReport;
		EncounterGroup = encounterGroup;
		LeaderContender = encounterGroup.Leader;
		OtherEmpire = otherEmpire;
		mainGuiBattleGarrisons.Clear();
		reinforcementGuiBattleGarrisons.Clear();
		bool hasRetreated = encounterGroup.HasRetreated();
		bool enemyHasRetreated = false;
		if (encounterGroup.Encounter.GetEnemyGroup(encounterGroup.Index) != null)
		{
			enemyHasRetreated = encounterGroup.Encounter.GetEnemyGroup(encounterGroup.Index).HasRetreated();
		}
		bool showRetreatCivilian = enemyHasRetreated || hasRetreated;
		for (int i = 0; i < EncounterGroup.Contenders.Count; i++)
		{
			EncounterContender encounterContender = EncounterGroup.Contenders[i];
			if (encounterContender.Empire.Index != encounterGroup.Leader.Empire.Index)
			{
				continue;
			}
			for (int j = 0; j < encounterContender.Garrisons.Length; j++)
			{
				EncounterGarrison encounterGarrison = encounterContender.Garrisons[j];
				// A garrison counts as destroyed when its group was destroyed, or when the group
				// retreated but this garrison has no estimated escape node.
				GuiBattleGarrison guiBattleGarrison = new GuiBattleGarrison(encounterGarrison, encounterContender.Group.Status == EncounterEntityStatus.Destroyed || (hasRetreated && encounterGarrison.EstimatedEscapeNode == null), showRetreatCivilian);
				// Garrisons with no ships to show are left out of both lists.
				if (guiBattleGarrison.GetGuiBattleShips(true).Count() == 0)
				{
					continue;
				}
				if (guiBattleGarrison.IsReinforcement)
				{
					reinforcementGuiBattleGarrisons.Add(guiBattleGarrison);
				}
				else
				{
					mainGuiBattleGarrisons.Add(guiBattleGarrison);
				}
			}
		}
		MainGuiHero = null;
		// The first main garrison with an assigned hero supplies the hero. Reinforcement garrisons
		// are never used for it.
		for (int k = 0; k < mainGuiBattleGarrisons.Count; k++)
		{
			if (mainGuiBattleGarrisons[k].AssignedHero != null)
			{
				MainGuiHero = new GuiHero(mainGuiBattleGarrisons[k].AssignedHero);
				break;
			}
		}
	}

	public void Unbind()
	{
		mainGuiBattleGarrisons.Clear();
		reinforcementGuiBattleGarrisons.Clear();
		OtherEmpire = null;
		LeaderContender = null;
		EncounterGroup = null;
	}

	public override void Load()
	{
		base.Load();
	}

	public override void Unload()
	{
		base.Unload();
	}

	/// <summary>
	/// Checks only the main garrisons, and reads their ships with the flag set to false. Returns on
	/// the first camouflaged ship found.
	/// </summary>
	public bool IsAnyShipCamouflagedInGarrison()
	{
		for (int i = 0; i < mainGuiBattleGarrisons.Count; i++)
		{
			foreach (GuiBattleShip guiBattleShip in mainGuiBattleGarrisons[i].GetGuiBattleShips(false))
			{
				if (guiBattleShip.IsCamouflaged)
				{
					return true;
				}
			}
		}
		return false;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Refreshes before resetting the scroll view, so the scroll starts at the top of the newly
		// arranged content.
		RefreshNow();
		AllBattleGarrisonPanelsScrollView.ResetUp();
	}

	protected override void Refresh()
	{
		base.Refresh();
		InvolvedReinforcementTitleLabel.Visible = false;
		ReinforcementGarrisonPanelsTable.Visible = false;
		AllBattleGarrisonPanelsTable.ArrangeChildren();
		if (!EncounterGroup.HasRetreated())
		{
			RetreatFailedLabel.Visible = false;
		}
		else
		{
			// Shown only for a retreated group whose main garrison has no escape node.
			RetreatFailedLabel.Visible = EncounterGroup.GetMainGarrison().EstimatedEscapeNode == null;
		}
		if (ContentTable != null)
		{
			ContentTable.ArrangeChildren();
		}
	}

	/// <summary>
	/// Yields lazily: every main garrison's ships first, then every reinforcement garrison's ships,
	/// each in list order. The lists are read only as the sequence is enumerated.
	/// </summary>
	protected IEnumerable<GuiBattleShip> GetGuiBattleShips()
	{
		for (int i = 0; i < mainGuiBattleGarrisons.Count; i++)
		{
			foreach (GuiBattleShip guiBattleShip in mainGuiBattleGarrisons[i].GetGuiBattleShips(true))
			{
				yield return guiBattleShip;
			}
		}
		for (int j = 0; j < reinforcementGuiBattleGarrisons.Count; j++)
		{
			foreach (GuiBattleShip guiBattleShip in reinforcementGuiBattleGarrisons[j].GetGuiBattleShips(true))
			{
				yield return guiBattleShip;
			}
		}
	}

	private void BindReinforcementGarrisonPanel(AgeTransform tableItem, GuiBattleGarrison guiBattleGarrison, int index)
	{
		ReinforcementGarrisonReportPanel component = tableItem.GetComponent<ReinforcementGarrisonReportPanel>();
		if (component != null)
		{
			// Each reinforcement panel is told to include hero ships, is bound with this panel's
			// game object as the client, and is then shown at once.
			component.ShowHeroShip = true;
			component.Bind(guiBattleGarrison, base.gameObject, OtherEmpire);
			component.Show(instant: true);
		}
	}

	private void UnbindReinforcementGarrisonPanels()
	{
		// Each child panel is hidden at once and then unbound.
		foreach (BattleGarrisonPanel item in ReinforcementGarrisonPanelsTable.GetChildren<BattleGarrisonPanel>())
		{
			item.Hide(instant: true);
			item.Unbind();
		}
	}

	private void OnReinforcementGarrisonPanelExpanded(ReinforcementGarrisonReportPanel reinforcementGarrisonPanel)
	{
		// After a reinforcement panel expands, the reinforcement table and then the outer garrison
		// table are re-arranged. The scroll view then recomputes its position for the new content
		// size.
		ReinforcementGarrisonPanelsTable.ArrangeChildren();
		AllBattleGarrisonPanelsTable.ArrangeChildren();
		AllBattleGarrisonPanelsScrollView.OnPositionRecomputed();
	}
}
