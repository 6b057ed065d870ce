/*
 * Gives the root-node toggle's tooltip a fixed class before the inherited refresh fills it in.
 * With no tooltip attached, refresh does nothing.
 */
using UnityEngine;

public class FleetActionToggleRootNode : FleetActionToggle
{
	public FleetActionToggleRootNode()
	{
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}

		this.AgeTransform.AgeTooltip.Class = FleetActionToggleRootNode.ReadOnlyTooltipClass;
		base.RefreshTooltip();
	}

	private static readonly global::Cyrotor.StaticString ReadOnlyTooltipClass = new global::Cyrotor.StaticString("RootNodeFleetAction");
}
