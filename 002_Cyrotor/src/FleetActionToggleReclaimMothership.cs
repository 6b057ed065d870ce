/*
 * Controls the reclaim-mothership toggle. The execution check adds a reason when the fleet is out
 * of orbit or when its node has no wrecked mothership, then sorts the reasons. Toggling with no
 * running action zooms the galaxy view onto the fleet's node instead of starting anything.
 * Toggling while one runs asks for confirmation, and OnCancelReclaimConfirmation cancels it only
 * on Ok. The tooltip shows the remaining turns of a running action, or the empire's duration
 * otherwise.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Xna.Simulation;

public class FleetActionToggleReclaimMothership : FleetActionToggle
{
	public FleetActionToggleReclaimMothership()
	{
	}

	public ReclaimMothershipFleetActionDefinition ReclaimMothershipFleetActionDefinition
	{
		get
		{
			return this.EntityActionDefinition as ReclaimMothershipFleetActionDefinition;
		}
	}

	protected override bool CanBeExecuted()
	{
		// A base failure ends the check early only when it carries the discard flag. Other base
		// failures stay in failureInfos, and the checks below add to them.
		if (!base.CanBeExecuted())
		{
			if (FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, this.failureInfos))
			{
				return false;
			}
		}

		// At most one location reason is added, because the node is inspected only when the fleet
		// is in orbit.
		if (!base.Fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(2, FailureFlags.FleetNotInOrbit, this.failureInfos);
		}
		else
		{
			GameNode gameNode = this.Fleet.GetGameNode();
			Gui.AssertNotNull(gameNode);
			if (!gameNode.HasWreckedMotherships)
			{
				FailureInfo.Add(1, FailureFlags.NoWreckedMothership, this.failureInfos);
			}
		}

		FailureInfo.SortDescending(this.failureInfos);
		// The action is executable only if no reason remains, whether from the base check or from
		// here.
		return this.failureInfos.Count == 0;
	}

	protected override void OnToggleCb(GameObject obj = null)
	{
		// The toggle's visual state is flipped here by hand, before either branch runs.
		this.fleetActionItem.Toggle.State = !this.fleetActionItem.Toggle.State;
		EntityAction entityAction = this.GetEntityAction();
		if (entityAction == null)
		{
			// The node is found by indexing the galaxy's node list with the fleet's node position.
			GameNode gameNode = global::Gui.Game.Galaxy.GameNodes[this.Fleet.Position.NodePosition.NodeIndex];
			Game.AssertNotNull(gameNode);
			IViewService viewService = Services.GetService<IViewService>();
			Gui.AssertNotNull(viewService);
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			Gui.AssertNotNull(galaxyView);
			Gui.PlaySound(625534513u);
			galaxyView.ZoomInOnNode(gameNode);
		}
		else
		{
			global::Gui.GuiService.ShowMessage(global::Gui.Localize("%ConfirmCancelReclaimDescription"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnCancelReclaimConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
		}
	}

	protected override void RefreshTooltip()
	{
		string contents = string.Empty;
		GuiEntityAction target;
		ReclaimMothershipFleetAction reclaimMothershipFleetAction = this.GetEntityAction() as ReclaimMothershipFleetAction;
		if (reclaimMothershipFleetAction != null)
		{
			// The description key gets an OnGoing prefix and receives the remaining turns as its
			// format argument.
			contents = global::Gui.Localize(global::Gui.GetDescription("OnGoing" + this.EntityActionDefinition.Name), new object[]
			{
				reclaimMothershipFleetAction.RemainingTurns
			});
			target = new GuiReclaimMothershipFleetAction(reclaimMothershipFleetAction.Definition, true);
			// While the action runs, failure reasons are dropped, so the tooltip shows only the
			// ongoing text.
			this.failureInfos.Clear();
		}
		else
		{
			contents = global::Gui.Localize(global::Gui.GetDescription(this.EntityActionDefinition.Name), new object[]
			{
				this.ReclaimMothershipFleetActionDefinition.GetDuration(this.Fleet.Empire)
			});
			target = new GuiReclaimMothershipFleetAction(this.ReclaimMothershipFleetActionDefinition, false);
		}

		this.AgeTransform.AgeTooltip.Target = target;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		this.AgeTransform.AgeTooltip.Content = global::Gui.FormatFailureInfos(contents, this.failureInfos);
	}

	private void OnCancelReclaimConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		// Any result other than Ok leaves the running action untouched.
		if (e.Result == MessageBoxResult.Ok)
		{
			EntityAction entityAction = this.GetEntityAction();
			Game.AssertNotNull(entityAction);
			this.CancelEntityAction(entityAction);
		}
	}
}
