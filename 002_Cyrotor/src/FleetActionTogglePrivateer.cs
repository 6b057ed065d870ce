/*
 * Extends the inherited refresh: while a privateer action runs, the toggle is enabled only if that
 * action can be stopped. Starting the action plays a sound.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class FleetActionTogglePrivateer : FleetActionToggle
{
	public FleetActionTogglePrivateer()
	{
	}

	protected override void DoRefresh()
	{
		base.DoRefresh();
		PrivateerFleetAction privateerFleetAction = this.GetEntityAction() as PrivateerFleetAction;
		if (privateerFleetAction != null)
		{
			// The list is cleared first, so the tooltip shows only the reasons CanBeStopped
			// reports.
			this.failureInfos.Clear();
			this.fleetActionItem.SetEnable(privateerFleetAction.CanBeStopped(this.failureInfos));
			this.RefreshTooltip();
		}
	}

	protected override void StartEntityAction()
	{
		base.StartEntityAction();
		Gui.PlaySound(2876391155u);
	}
}
