/*
 * Aims the transfer-resources action at a colonized star system on the fleet's current node. The
 * tooltip uses a fixed class, a target built from the fleet and the action definition, and the
 * description with any failure reasons appended. The context builder returns null when the
 * position has no valid node, when no systems are recorded there, or when every one is lost.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class FleetActionToggleTransferResourcesIn : FleetActionToggle
{
	public FleetActionToggleTransferResourcesIn()
	{
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}

		GuiTransferResourcesFleetAction target = new GuiTransferResourcesFleetAction(this.Fleet, this.EntityActionDefinition);
		this.AgeTransform.AgeTooltip.Class = FleetActionToggleTransferResourcesIn.ReadOnlyTooltipClass;
		this.AgeTransform.AgeTooltip.Target = target;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(this.EntityActionDefinition.Name), this.failureInfos);
	}

	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		if (!this.Fleet.Position.NodePosition.IsValid)
		{
			return null;
		}

		GameNode gameNode = Gui.Game.Galaxy.GameNodes[this.Fleet.Position.NodePosition.NodeIndex];
		Game.AssertNotNull(gameNode);
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);
		IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(gameNode.NodePosition);
		if (values == null)
		{
			return null;
		}

		foreach (ColonizedStarSystem colonizedStarSystem in values)
		{
			// The first system that is not lost, in enumeration order, becomes the context; any
			// later ones are ignored.
			if (colonizedStarSystem.State != StarSystemState.Lost)
			{
				return new EntityActionContext_ColonizedStarSystem(colonizedStarSystem);
			}
		}

		return null;
	}

	private static readonly global::Cyrotor.StaticString ReadOnlyTooltipClass = new global::Cyrotor.StaticString("TransferResourcesFleetAction");
}
