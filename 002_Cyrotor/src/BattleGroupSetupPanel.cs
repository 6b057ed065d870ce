/*
 * Gathers one encounter group's pre-battle garrison setups for the leader's empire and holds the
 * state that the panel's children and refreshes read. Bind must run before the panel is shown. It
 * reads the current battle-setup notification and stores the group, its leader and the opposing
 * empire. It then splits the leader's garrison setups into main and reinforcement lists and keeps
 * the first hero found among the main garrisons. OnBeginShow lays the table out and scrolls it to
 * the top, and Unbind drops the references Bind took.
 */
using System.Linq;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class BattleGroupSetupPanel : GuiPanel
{
	public Transform ReinforcementGarrisonPanelPrefab;

	public AgeTransform AllBattleGarrisonPanelsTable;

	public AgeControlScrollView AllBattleGarrisonPanelsScrollView;

	public AgePrimitiveLabel AvailableReinforcementTitle;

	public AgeTransform ReinforcementGarrisonPanelsTable;

	protected NotificationBattleSetup notificationBattleSetup;

	protected List<GuiBattleGarrison> mainGuiBattleGarrisons = new List<GuiBattleGarrison>();

	protected List<GuiBattleGarrison> reinforcementGuiBattleGarrisons = new List<GuiBattleGarrison>();

	public EncounterGroup EncounterGroup { get; private set; }

	public EncounterContender LeaderContender { get; private set; }

	protected Empire OtherEmpire { get; set; }

	private GuiHero MainGuiHero { get; set; }

	public void Bind(EncounterGroup encounterGroup, Empire otherEmpire)
	{
		AllBattleGarrisonPanelsTable.StrictVisibility = true;
		BattleSetupNotificationWindow window = Gui.GuiService.GetWindow<BattleSetupNotificationWindow>();
		// The as cast yields null when the window's current notification is of another type.
		notificationBattleSetup = window.GuiNotification as NotificationBattleSetup;
		EncounterGroup = encounterGroup;
		LeaderContender = encounterGroup.Leader;
		OtherEmpire = otherEmpire;
		mainGuiBattleGarrisons.Clear();
		reinforcementGuiBattleGarrisons.Clear();
		// Only the setup whose ContenderIndex equals the leader's empire index adds garrisons, and
		// other contenders' setups are skipped. Both lists are cleared just above, so binding
		// again never duplicates entries.
		for (int i = 0; i < EncounterGroup.Setup.ContenderSetups.Count; i++)
		{
			EncounterContenderSetup encounterContenderSetup = EncounterGroup.Setup.ContenderSetups[i];
			if (encounterContenderSetup.ContenderIndex == encounterGroup.Leader.Empire.Index)
			{
				for (int j = 0; j < encounterContenderSetup.GarrisonSetups.Count; j++)
				{
					// Each wrapper is told whether the whole group is destroyed, and its own
					// IsReinforcement value picks the list it joins.
					GuiBattleGarrison guiBattleGarrison = new GuiBattleGarrison(encounterContenderSetup.GarrisonSetups[j], encounterGroup.Status == EncounterEntityStatus.Destroyed, true);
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
		}
		// The first main garrison in setup order that has an assigned hero wins; if none has one,
		// MainGuiHero stays null.
		MainGuiHero = null;
		for (int k = 0; k < mainGuiBattleGarrisons.Count; k++)
		{
			if (mainGuiBattleGarrisons[k].AssignedHero != null)
			{
				MainGuiHero = new GuiHero(mainGuiBattleGarrisons[k].AssignedHero);
				break;
			}
		}
	}

	/// <summary>
	/// Releases what Bind stored, but MainGuiHero keeps its value until the next Bind resets it.
	/// </summary>
	public void Unbind()
	{
		notificationBattleSetup = null;
		mainGuiBattleGarrisons.Clear();
		reinforcementGuiBattleGarrisons.Clear();
		OtherEmpire = null;
		LeaderContender = null;
		EncounterGroup = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The table is refreshed and arranged before ResetUp, so the scroll view resets against
		// the new layout.
		RefreshNow();
		AllBattleGarrisonPanelsScrollView.ResetUp();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// The reinforcement title and table are hidden on every refresh, so only the main garrison
		// area takes part in the arrangement.
		AvailableReinforcementTitle.Visible = false;
		ReinforcementGarrisonPanelsTable.Visible = false;
		AllBattleGarrisonPanelsTable.ArrangeChildren();
	}

	/// <summary>
	/// Binds one table item's reinforcement panel to a garrison and passes this panel's game object
	/// and the opposing empire; items without that component are left untouched.
	/// </summary>
	protected virtual void BindReinforcementGarrisonPanel(AgeTransform tableItem, GuiBattleGarrison guiBattleGarrison, int index)
	{
		ReinforcementGarrisonSetupPanel component = tableItem.GetComponent<ReinforcementGarrisonSetupPanel>();
		if (component != null)
		{
			component.ShowHeroShip = true;
			component.Bind(guiBattleGarrison, base.gameObject, OtherEmpire);
			component.Show(true);
		}
	}

	private void UnbindReinforcementGarrisonPanels()
	{
		// ToArray snapshots the children before each one is hidden and unbound.
		BattleGarrisonPanel[] children = ReinforcementGarrisonPanelsTable.GetChildren<BattleGarrisonPanel>().ToArray();
		foreach (BattleGarrisonPanel battleGarrisonPanel in children)
		{
			battleGarrisonPanel.Hide(true);
			battleGarrisonPanel.Unbind();
		}
	}

	/// <summary>
	/// After a reinforcement panel changes size, the inner table is arranged first and then the
	/// outer table that holds it. The scroll view is then told that positions were recomputed so
	/// its range follows the new height.
	/// </summary>
	private void OnReinforcementGarrisonPanelExpanded(ReinforcementGarrisonSetupPanel reinforcementGarrisonPanel)
	{
		ReinforcementGarrisonPanelsTable.ArrangeChildren();
		AllBattleGarrisonPanelsTable.ArrangeChildren();
		AllBattleGarrisonPanelsScrollView.OnPositionRecomputed();
	}
}
