/*
 * Fleet action control shown as a toggle rather than a button. The toggle state mirrors whether
 * the bound entity already has this action running. A toggle click starts the action when none is
 * running and cancels the running one otherwise. While the action runs, the item stays enabled,
 * failures are cleared, and the tutorial key is dropped.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xna.Simulation;

public abstract class FleetActionToggle : FleetActionControl
{
	public override void Load(StaticString actionDefinitionName)
	{
		base.Load(actionDefinitionName);
		this.fleetActionItem.Toggle.Visible = true;
		this.fleetActionItem.Button.Visible = false;
	}

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity,playerEmpire);
		this.fleetActionItem.OnGoingGroup.Visible = true;
	}

	public override void PostRefresh()
	{
		base.PostRefresh();
		// Only matters when PostRefresh left a key registered.
		if (string.IsNullOrEmpty(this.tutorialKey))
		{
			return;
		}
		EntityAction entityAction = this.GetEntityAction();
		// A running action removes the tutorial key even though the item is visible and enabled.
		if (entityAction != null)
		{
			this.RemoveTutorialKeyIFN();
		}
	}

	protected override void DoRefresh()
	{
		base.DoRefresh();
		EntityAction entityAction = this.GetEntityAction();
		// Set after the base refresh, which may have disabled the item because of failed checks.
		this.fleetActionItem.Toggle.State = (entityAction != null);
		if (this.fleetActionItem.Toggle.State)
		{
			this.fleetActionItem.SetEnable(true);
			// A running action shows no failure reasons; the list is cleared before the tooltip is
			// rebuilt.
			this.failureInfos.Clear();
			this.RefreshTooltip();
		}
	}

	protected virtual void OnToggleCb(global::UnityEngine.GameObject obj = null)
	{
		EntityAction entityAction = this.GetEntityAction();
		if (entityAction == null)
		{
			this.StartEntityAction();
		}
		else
		{
			this.CancelEntityAction(entityAction);
		}
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		// The tooltip model carries the current toggle state.
		GuiEntityActionToggle target = new GuiEntityActionToggle(this.EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction, this.fleetActionItem.Toggle.State, null);
		this.AgeTransform.AgeTooltip.Target = target;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(this.EntityActionDefinition.Name), this.failureInfos);
	}
}
