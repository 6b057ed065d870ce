/*
 * Shared base for battle notification windows, whose encounter, group and title properties default
 * to null or empty unless overridden. OnShowLocationCb uses the encounter, when it has at least
 * two groups, to move the galaxy overview to its orbit and then calls ToggleGuiNotification with
 * false.
 */
using Cyrotor;
using UnityEngine;

public class BattleCommonNotificationWindow : NotificationWindow
{
	public Transform BattlePlayCardPrefab;
	public AgePrimitiveLabel BattleTitle;
	public BattleGroupInfoPanel LeftBattleGroupInfoPanel;
	public BattleGroupInfoPanel RightBattleGroupInfoPanel;
	public AgeTransform BattleDisk;
	public BattlePowerGauge BattlePowerGauge;
	public AgeTooltip ArenaGroupTooltip;
	public AgePrimitiveLabel ArenaNameLabel;

	protected virtual Encounter Encounter
	{
		get
		{
			return null;
		}
	}

	protected virtual EncounterGroup PlayerEncounterGroup
	{
		get
		{
			return null;
		}
	}

	protected virtual EncounterGroup EnemyEncounterGroup
	{
		get
		{
			return null;
		}
	}

	protected virtual string TitleFormat
	{
		get
		{
			return string.Empty;
		}
	}

	protected override void OnShowLocationCb(GameObject obj = null)
	{
		Encounter encounter = this.Encounter;
		// Does nothing under the default null encounter.
		if (encounter != null && encounter.Groups.Length >= 2)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(encounter.Orbit.GalaxyPosition);
			Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
		}
	}
}
