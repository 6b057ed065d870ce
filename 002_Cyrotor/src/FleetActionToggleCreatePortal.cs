/*
 * Plays a sound right after the inherited code starts the create-portal action.
 */
using UnityEngine;

public class FleetActionToggleCreatePortal : FleetActionToggle
{
	public FleetActionToggleCreatePortal()
	{
	}

	protected override void StartEntityAction()
	{
		base.StartEntityAction();
		Gui.PlaySound(2766522839u);
	}
}
