/*
 * Fleet action button that starts a ground battle on a besieged colonized system. Binding caches
 * the definition's first suitable system for the fleet and subscribes to its siege-state and
 * refresh events, each of which re-runs Refresh. Unbind removes both subscriptions. CanBeExecuted
 * replaces the base checks with a ground-battle chain that records one failure flag per failed
 * step. A click re-runs that chain and posts an entity-action order whose subject is the system.
 * The tooltip wraps a GuiGroundBattle, with a spawn report only when the action can run.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class FleetActionButtonGroundBattle : FleetActionButton
{
	public static readonly StaticString ReadOnlyTooltipClass = new StaticString("GroundBattleStarSystemAction");

	private ColonizedStarSystem colonizedStarSystem;

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity,playerEmpire);
		this.fleetActionItem.ActionPointGroup.Visible = false;
		GroundBattleStarSystemActionDefinition groundBattleStarSystemActionDefinition = this.EntityActionDefinition as GroundBattleStarSystemActionDefinition;
		// The system is looked up once here. CanBeExecuted and OnClickCb look it up again each
		// time, so it can differ from this cached one.
		this.colonizedStarSystem = groundBattleStarSystemActionDefinition.GetFirstSuitableSystem(this.Fleet, null);
		if (this.colonizedStarSystem != null)
		{
			this.colonizedStarSystem.OnSiegeStateChanged += this.ColonizedStarSystem_OnSiegeStateChanged;
			this.colonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
		}
	}

	public override void Unbind()
	{
		// Unsubscribes from the same instance that Bind subscribed to, before the base unbind
		// runs.
		if (this.colonizedStarSystem != null)
		{
			this.colonizedStarSystem.OnSiegeStateChanged -= this.ColonizedStarSystem_OnSiegeStateChanged;
			this.colonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
		}
		base.Unbind();
	}

	protected override bool CanBeExecuted()
	{
		// The checks run in a fixed order and stop at the first failure, so failureInfos holds the
		// failures of that step only. Example: a fleet that passes prerequisites but is not in
		// orbit gets only FleetNotInOrbit.
		this.failureInfos.Clear();
		Gui.AssertNotNull(this.Fleet);
		GroundBattleStarSystemActionDefinition groundBattleStarSystemActionDefinition = this.EntityActionDefinition as GroundBattleStarSystemActionDefinition;
		if (!groundBattleStarSystemActionDefinition.CheckPrerequisitesOnFleet(this.Fleet, this.failureInfos))
		{
			return false;
		}
		if (!this.Fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, this.failureInfos);
			return false;
		}
		ColonizedStarSystem firstSuitableSystem = groundBattleStarSystemActionDefinition.GetFirstSuitableSystem(this.Fleet, this.failureInfos);
		if (firstSuitableSystem == null)
		{
			FailureInfo.Add(FailureFlags.NoSuitableSystemFound, this.failureInfos);
			return false;
		}
		if (!firstSuitableSystem.IsUnderSiege)
		{
			FailureInfo.Add(FailureFlags.NotUnderSiege, this.failureInfos);
			return false;
		}
		// The fleet is passed as the context argument, and the system as the subject.
		EntityActionContext entityActionContext = this.EntityActionDefinition.BuildEntityActionContext(firstSuitableSystem, new object[]
		{
			this.Fleet
		});
		if (entityActionContext == null)
		{
			FailureInfo.Add(FailureFlags.NoSuitableSystemFound, this.failureInfos);
			return false;
		}
		if (!this.EntityActionDefinition.CanBeExecuted(firstSuitableSystem, entityActionContext, this.failureInfos))
		{
			return false;
		}
		return true;
	}

	protected override void OnClickCb(global::UnityEngine.GameObject obj = null)
	{
		// The whole chain is re-checked so the order is built only from a currently valid state.
		if (!this.CanBeExecuted())
		{
			return;
		}
		ColonizedStarSystem firstSuitableSystem = (this.EntityActionDefinition as GroundBattleStarSystemActionDefinition).GetFirstSuitableSystem(this.Fleet, null);
		EntityActionContext entityActionContext = this.EntityActionDefinition.BuildEntityActionContext(firstSuitableSystem, new object[]
		{
			this.Fleet
		});
		// The order carries the target system's empire index, not the player empire's, with the
		// system as the entity.
		Order order = new OrderEntityAction(firstSuitableSystem.Empire.Index, this.EntityActionDefinition, firstSuitableSystem, entityActionContext);
		Gui.GetActivePlayerController().PostOrder(order);
		Gui.PlaySound(4095162936u);
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		GroundBattleSpawnReport groundBattleSpawnReport = null;
		ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystem;
		// Calling CanBeExecuted here also refills failureInfos, so the content below lists current
		// failures.
		if (this.CanBeExecuted())
		{
			colonizedStarSystem = (this.EntityActionDefinition as GroundBattleStarSystemActionDefinition).GetFirstSuitableSystem(this.Fleet, null);
			// A spawn report is built only when the action can run; otherwise the cached system is
			// shown with a null report.
			groundBattleSpawnReport = GroundBattleSpawnReport.Instantiate(this.Fleet.Empire, this.Fleet.DisplayedEmpire, colonizedStarSystem, null, null, null, null, null);
		}
		GuiGroundBattle groundBattle = new GuiGroundBattle(this.Fleet, colonizedStarSystem, groundBattleSpawnReport, null, true);
		GuiEntityAction target = new GuiGroundBattleStarSystemAction(this.EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction, groundBattle, null);
		this.AgeTransform.AgeTooltip.Class = FleetActionButtonGroundBattle.ReadOnlyTooltipClass;
		this.AgeTransform.AgeTooltip.Target = target;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		string str = Gui.GetDescription(this.EntityActionDefinition.Name);
		if (colonizedStarSystem is ExploitedStarSystem)
		{
			// The suffix is appended to the description string itself whenever the chosen system
			// is an ExploitedStarSystem.
			str += "ExploitedStarSystem";
		}
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(str, this.failureInfos);
	}

	private void ColonizedStarSystem_OnSiegeStateChanged(object sender, EventArgs e)
	{
		this.Refresh();
	}

	private void ColonizedStarSystem_Refreshed(object sender)
	{
		this.Refresh();
	}
}
