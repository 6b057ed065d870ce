/*
 * Base for fleet action widgets. Its lifecycle runs Load (definition, icon and tutorial targets),
 * then Bind (entity and player empire), then repeated Refresh and PostRefresh, then Unbind and
 * Unload. Refresh goes through the tutorial disabler when present, whose callback runs DoRefresh.
 * DoRefresh enables the item if CanBeExecuted passes or an action is already running, hides it on
 * a "Discard" failure, and rebuilds the tooltip. The shared failureInfos list is cleared and
 * filled by CanBeExecuted and then read by the tooltip code, so the tooltip shows the failures of
 * the last check. PostRefresh adds or removes one tutorial key depending on visibility and enabled
 * state.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xna.Simulation;

public abstract class FleetActionControl : GuiBehaviour
{
	protected FleetActionItem fleetActionItem;

	/// <summary>
	/// Shared between the checks and the tooltip; each CanBeExecuted override clears it before
	/// refilling it.
	/// </summary>
	protected List<FailureInfo> failureInfos = new List<FailureInfo>();

	/// <summary>
	/// Null or empty when no key is registered; AddTutorialKeyIFN and RemoveTutorialKeyIFN use it
	/// as the registration flag.
	/// </summary>
	protected string tutorialKey;

	private GuiHighlightBaseTarget highlightTarget;

	private GuiTutorialDisablerTarget disablerTarget;

	public virtual EntityActionDefinition EntityActionDefinition { get; private set; }

	protected virtual Empire PlayerEmpire { get; set; }

	protected Fleet Fleet { get; set; }

	protected virtual IGameEntity Entity
	{
		get
		{
			return this.Fleet;
		}
		set
		{
			// Non-Fleet entities fail the assert; through the as cast, anything other than a Fleet
			// leaves Fleet null.
			Game.Assert(value == null || value is Fleet);
			this.Fleet = value as Fleet;
		}
	}

	public virtual void Load(StaticString actionDefinitionName)
	{
		// Requires a FleetActionItem on the same object; everything below dereferences it.
		this.fleetActionItem = base.GetComponent<FleetActionItem>();
		this.fleetActionItem.ToggleButtonBlink(false);
		this.EntityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(actionDefinitionName);
		Game.AssertNotNull(this.EntityActionDefinition);
		this.fleetActionItem.IconImage.Image = Gui.GetTexture(this.EntityActionDefinition.Name, Gui.ImageSize.Small, null);
		this.highlightTarget = base.GetComponent<GuiHighlightBaseTarget>();
		if (this.highlightTarget != null)
		{
			this.highlightTarget.Specify(actionDefinitionName);
		}
		this.disablerTarget = base.GetComponent<GuiTutorialDisablerTarget>();
		if (this.disablerTarget != null)
		{
			// The disabler calls back into DoRefresh through this delegate, which is how Refresh
			// reaches DoRefresh when a disabler exists.
			this.disablerTarget.OnRefresh = this.Disabler_OnRefresh;
		}
	}

	public virtual void Unload()
	{
		if (this.highlightTarget != null)
		{
			this.highlightTarget.Unregister();
		}
		this.EntityActionDefinition = null;
	}

	public virtual void Bind(IGameEntity entity, Empire playerEmpire)
	{
		this.Entity = entity;
		this.PlayerEmpire = playerEmpire;
		this.fleetActionItem.ExecutionStockGroup.Visible = false;
		this.fleetActionItem.DurationGroup.Visible = false;
		if (this.disablerTarget != null)
		{
			// Needs Load to have run first, since it reads the definition name.
			this.disablerTarget.Specify(this.EntityActionDefinition.Name);
		}
	}

	public virtual void Unbind()
	{
		if (this.disablerTarget != null)
		{
			this.disablerTarget.Unregister();
		}
		this.Entity = null;
		// The entity is cleared before the key is removed; removing the key only reads
		// tutorialKey.
		this.RemoveTutorialKeyIFN();
	}

	public void Refresh()
	{
		if (this.disablerTarget != null)
		{
			this.disablerTarget.Refresh();
		}
		else
		{
			this.DoRefresh();
		}
	}

	public virtual void PostRefresh()
	{
		Gui.AssertNotNull(this.EntityActionDefinition);
		// The key exists only while the control is both visible and enabled.
		if (base.AgeTransform.Visible && this.fleetActionItem.IsEnabled)
		{
			this.AddTutorialKeyIFN();
		}
		else
		{
			this.RemoveTutorialKeyIFN();
		}
	}

	protected virtual void DoRefresh()
	{
		// An already running action keeps the item enabled even when a new start would fail.
		bool enable = this.CanBeExecuted() || this.GetEntityAction() != null;
		this.fleetActionItem.SetEnable(enable);
		bool visible = false;
		// Any failure flagged "Discard" hides the whole control instead of just disabling it.
		foreach (FailureInfo failureInfo in this.failureInfos)
		{
			if (failureInfo.Flag == "Discard")
			{
				visible = true;
				break;
			}
		}
		base.AgeTransform.Visible = !visible;
		this.RefreshTooltip();
	}

	protected virtual void RefreshTooltip()
	{
		if (base.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		GuiEntityAction target = new GuiEntityAction(this.EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction, null);
		base.AgeTransform.AgeTooltip.Target = target;
		base.AgeTransform.AgeTooltip.Context = this.Entity;
		base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(this.EntityActionDefinition.Name), this.failureInfos);
	}

	protected virtual void StartEntityAction()
	{
		EntityActionContext entityActionContext = this.BuildEntityActionContext(null);
		// Stops silently when the definition needs a context and none could be built. The base
		// BuildEntityActionContext always returns null.
		if (entityActionContext == null && this.EntityActionDefinition.IsContextNeeded)
		{
			return;
		}
		// This check appends any failures to the shared list, and the order is posted only if it
		// passes.
		if (this.EntityActionDefinition.CanBeExecuted(this.Fleet, entityActionContext, this.failureInfos))
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			Game.AssertNotNull(playerControllerRepositoryService);
			// Issued on behalf of the bound player empire, with the fleet as the initiator.
			Order order = new OrderEntityAction(this.PlayerEmpire.Index, this.EntityActionDefinition, this.Fleet, entityActionContext);
			playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
			Gui.PlaySound(3860319225u);
		}
	}

	protected virtual void CancelEntityAction(EntityAction entityAction)
	{
		// Uses the initiator's empire index, so the cancel is issued for whichever empire started
		// the action.
		Order order = new OrderCancelEntityAction(entityAction.Initiator.EmpireIndex, entityAction.Id, false);
		Gui.GetActivePlayerController().PostOrder(order);
		Gui.PlaySound(1107245271u);
	}

	protected virtual bool CanBeExecuted()
	{
		this.failureInfos.Clear();
		Gui.AssertNotNull(this.Entity);
		if (!this.EntityActionDefinition.CanBeExecuted(this.Fleet, this.failureInfos))
		{
			return false;
		}
		ICostResolutionContext costResolutionContext = this.Entity as ICostResolutionContext;
		// With a null context, because the entity is not a cost resolution context, or with null
		// costs, the cost check passes.
		if (!this.CheckCosts(this.EntityActionDefinition.Costs, costResolutionContext, null))
		{
			FailureInfo.Add(FailureFlags.CannotAfford, this.EntityActionDefinition.Costs, costResolutionContext, this.failureInfos);
			return false;
		}
		// Reached only after both checks pass; it still returns false when the bound entity is not
		// a Fleet.
		return this.Fleet != null;
	}

	protected virtual EntityAction GetEntityAction()
	{
		if (this.Entity == null)
		{
			return null;
		}
		// Searches the active player controller's empire, which may differ from the PlayerEmpire
		// passed to Bind.
		DepartmentOfLabour departmentOfLabour = (Gui.GetActivePlayerController().Empire as Empire).GetAgency<DepartmentOfLabour>();
		for (int i = 0; i < departmentOfLabour.EntityActions.Count; i++)
		{
			EntityAction entityAction = departmentOfLabour.EntityActions[i];
			if (entityAction.Initiator != null)
			{
				// Returns the first action with the same initiator GUID and the same definition.
				if (entityAction.Initiator.GUID == this.Entity.GUID && entityAction.Definition == this.EntityActionDefinition)
				{
					return entityAction;
				}
			}
		}
		return null;
	}

	protected virtual EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		return null;
	}

	protected virtual bool CheckCosts(ICost[] costs, ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables = null)
	{
		if (costResolutionContext != null && costs != null)
		{
			for (int i = 0; i < costs.Length; i++)
			{
				ICost cost = costs[i];
				// Each cost is checked on its own; the first unaffordable one makes the result
				// false.
				if (!DepartmentOfTheTreasury.CanAffordCost(costResolutionContext, this.EntityActionDefinition, cost, interpreterVariables))
				{
					return false;
				}
			}
		}
		return true;
	}

	protected void AddTutorialKeyIFN()
	{
		// A key that is already set returns early, so each control registers at most one key at a
		// time.
		if (!string.IsNullOrEmpty(this.tutorialKey))
		{
			return;
		}
		Gui.AssertNotNull(this.EntityActionDefinition);
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(tutorialManagementService);
		// Example: a definition named X gives the key "FleetsScreen_X".
		this.tutorialKey = string.Format("FleetsScreen_{0}", this.EntityActionDefinition.Name);
		tutorialManagementService.AddKey(this.tutorialKey);
	}

	protected void RemoveTutorialKeyIFN()
	{
		if (string.IsNullOrEmpty(this.tutorialKey))
		{
			return;
		}
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
		// The key is cleared only when the service is found, so a later call can try again.
		if (tutorialManagementService != null)
		{
			tutorialManagementService.RemoveKey(this.tutorialKey);
			this.tutorialKey = null;
		}
	}

	private void Disabler_OnRefresh(out AgeTransform transform, out AgeTooltip tooltip)
	{
		// Hands the disabler this control's transform and tooltip, then refreshes.
		transform = base.AgeTransform;
		tooltip = transform.AgeTooltip;
		this.DoRefresh();
	}
}
