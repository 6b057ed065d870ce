/*
 * Fleet action button for destroying a planet. Binding builds a tooltip model refreshed from the
 * fleet. The item blinks while the action can run. A click turns the toggle off and zooms the
 * galaxy view onto the star system node at the fleet's position. The action context comes from the
 * definition's available-context lookup for the fleet, which can write failures into the list it
 * is given.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class FleetActionButtonDestroyPlanet : FleetActionButton
{
	public static readonly StaticString ReadOnlyTooltipClass = new StaticString("DestroyPlanetFleetAction");

	private GuiDestroyPlanetFleetAction guiEntityAction;

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		// The tooltip model reflects the fleet only as it was at bind time; later changes need
		// another bind.
		this.guiEntityAction = new GuiDestroyPlanetFleetAction(this.EntityActionDefinition as DestroyPlanetFleetActionDefinition);
		this.guiEntityAction.RefreshFromFleet(this.Fleet);
	}

	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		return this.EntityActionDefinition.GetAvailableContext(this.Fleet, failureInfos);
	}

	protected override void OnClickCb(global::UnityEngine.GameObject obj = null)
	{
		StarSystemNode starSystemNode = Gui.Game.Galaxy.GameNodes[this.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
		Game.AssertNotNull(starSystemNode);
		IViewService viewService = Services.GetService<IViewService>();
		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		Gui.AssertNotNull(galaxyView);
		Gui.AssertNotNull(viewService);
		Gui.AssertNotNull(viewService.CurrentView);
		this.fleetActionItem.Toggle.State = false;
		Gui.PlaySound(2880363973u);
		galaxyView.ZoomInOnNode(starSystemNode);
	}

	protected override void DoRefresh()
	{
		base.DoRefresh();
		// Blinks only while CanBeExecuted returns true, and that check runs again after the base
		// refresh.
		this.fleetActionItem.ToggleButtonBlink(this.CanBeExecuted());
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		// Does not call base; it sets the tooltip class, target, context and content itself, using
		// the bound GUI action as the target.
		this.AgeTransform.AgeTooltip.Class = FleetActionButtonDestroyPlanet.ReadOnlyTooltipClass;
		this.AgeTransform.AgeTooltip.Target = this.guiEntityAction;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(this.EntityActionDefinition.Name), this.failureInfos);
	}
}
