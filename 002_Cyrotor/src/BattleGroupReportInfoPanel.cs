/*
 * Extends the group info header for the battle report. Garrisons come from the group's live
 * contenders instead of their setups. Refresh adds an injured overlay and a resurrection icon on
 * the hero portrait. Bind runs the base binding and then takes the report notification from the
 * battle report window. That notification must be a NotificationBattleReport for Refresh to read
 * hero injury state.
 */
using System.Linq;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class BattleGroupReportInfoPanel : BattleGroupInfoPanel
{
	public AgePrimitiveImage DestroyedForeground;

	public AgePrimitiveImage ResurrectionIcon;

	private NotificationBattleReport notificationBattleReport;

	public override void Bind(EncounterGroup encounterGroup)
	{
		base.Bind(encounterGroup);
		BattleReportNotificationWindow window = Gui.GuiService.GetWindow<BattleReportNotificationWindow>(true);
		notificationBattleReport = window.GuiNotification as NotificationBattleReport;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (MainHeroPortrait.Visible)
		{
			// A hero missing from the report dictionary leaves the value false, so the destroyed
			// overlay stays hidden.
			notificationBattleReport.MainHeroesAndInjuredState.TryGetValue(MainGuiHero.Hero.GUID, out var value);
			DestroyedForeground.AgeTransform.Visible = value;
			// The hero's ship is looked up only in the first garrison. If it is not found there,
			// the resurrection icon stays hidden.
			GuiBattleShip heroGuiBattleShip = guiBattleGarrisons[0].GetGuiBattleShips(true).FirstOrDefault((GuiBattleShip match) => match.GUID.Equals(MainGuiHero.Ship.GUID));
			// An injured hero shows the destroyed overlay instead of the resurrection icon, even
			// if its ship was resurrected.
			ResurrectionIcon.AgeTransform.Visible = heroGuiBattleShip != null && heroGuiBattleShip.IsResurrected && !value;
		}
	}

	protected override void BuildMainGuiBattleGarrisons(EncounterGroup encounterGroup)
	{
		bool ownRetreated = encounterGroup.HasRetreated();
		bool enemyRetreated = false;
		if (encounterGroup.Encounter.GetEnemyGroup(encounterGroup.Index) != null)
		{
			enemyRetreated = encounterGroup.Encounter.GetEnemyGroup(encounterGroup.Index).HasRetreated();
		}
		// Civilian retreat display is requested when either this group or the enemy group has
		// retreated. When there is no enemy group, only this group's retreat counts.
		bool showRetreatCivilian = enemyRetreated || ownRetreated;
		for (int i = 0; i < encounterGroup.Contenders.Count; i++)
		{
			EncounterContender encounterContender = encounterGroup.Contenders[i];
			if (encounterContender.Empire.Index != encounterGroup.Leader.Empire.Index)
			{
				continue;
			}
			for (int j = 0; j < encounterContender.Garrisons.Length; j++)
			{
				GuiBattleGarrison guiBattleGarrison = new GuiBattleGarrison(encounterContender.Garrisons[j], encounterGroup.Status == EncounterEntityStatus.Destroyed, showRetreatCivilian);
				if (!guiBattleGarrison.IsReinforcement)
				{
					guiBattleGarrisons.Add(guiBattleGarrison);
				}
			}
		}
	}
}
