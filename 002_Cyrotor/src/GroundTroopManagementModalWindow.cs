/*
 * Lets the player shift ground troop weight between troop types and pick manpower upgrades, shows
 * the combined cost, and posts one manpower order on validation. Load builds one
 * GroundTroopManagementLine per troop type from three prefabs and gives the array to a
 * GroundTroopRepartiterManager. The manager's RepartitionChanged event drives RefreshWeight, and
 * each line's UpgradeSelectionChanged event drives the upgrade handler. Both paths end in
 * RefreshCost, which aggregates pending operations and updates the cost table and the Reset and
 * Validate buttons. Showing binds the player empire and end-turn service; hiding unbinds them and
 * drops pending edits through Reset.
 */
#define ENABLE_DIAGNOSTICS
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundTroopManagementModalWindow : GuiModalWindow
{
	public GameObject RepartiterPrefab;
	public GameObject DescriptionPrefab;
	public GameObject UpgradeListPrefab;

	public AgeTransform RepartitersTable;
	public AgeTransform DescriptionsTable;
	public AgeTransform UpgradeListsTable;

	public ResourcesPanel EmpireResources;
	public GameObject ResourceItemPrefab;

	public AgeTransform CostGroup;
	public AgeTransform CostTable;

	public AgeControlButton ResetButton;
	public AgeControlButton ValidateButton;

	/// <summary>
	/// Same bound as the length of troopTypesLines, so loops over either cover every line.
	/// </summary>
	public readonly Int32 TroopTypesCount = GroundBattle.TroopTypeCount;

	private GroundTroopRepartiterManager repartiterManager;
	/// <summary>
	/// Indexed by the troop type cast to Int32 and filled in Load; Unload sets it to null, so Reset
	/// and BindEmpire must not run after Unload.
	/// </summary>
	private GroundTroopManagementLine[] troopTypesLines = new GroundTroopManagementLine[GroundBattle.TroopTypeCount];

	/// <summary>
	/// Names of the selected upgrades; as a set, a repeated select event for the same name adds no
	/// second operation.
	/// </summary>
	private HashSet<StaticString> pickedUpgrades = new HashSet<StaticString>();
	/// <summary>
	/// Scratch set of descriptor names, filled and emptied inside a single RefreshUpgrades call.
	/// </summary>
	private HashSet<StaticString> pickedUpgradesDesc = new HashSet<StaticString>();
	/// <summary>
	/// True while RefreshUpgrades runs, so selection events raised by the lines' Refresh only
	/// record a change instead of starting a nested refresh loop.
	/// </summary>
	private bool isRefreshingUpgrades = false;
	/// <summary>
	/// Set by the selection handler when a pick is added or removed; the handler's loop runs
	/// another refresh pass while it is true.
	/// </summary>
	private bool hasUpgradeStateChanged = false;

	private DepartmentOfDefense departmentOfDefense = null;
	private DepartmentOfTheTreasury departmentOfTreasury = null;

	/// <summary>
	/// operationRedistribution holds per-troop-type weight deltas; operationUpgrades holds only
	/// ManpowerUpgrade entries, with the redistribution appended just for the length of RefreshCost
	/// or OnValidateCb.
	/// </summary>
	private ManpowerRedistribution operationRedistribution = new ManpowerRedistribution();
	private List<ManpowerOperation> operationUpgrades = new List<ManpowerOperation>();
	/// <summary>
	/// Null when nothing is pending; CanAffordModifications then reports true.
	/// </summary>
	private ConstructionResourceStock[] totalCost = null;

	private static readonly StaticString ValidateDesc = new StaticString("%TroopManagementWindowValidateButtonDescription");
	private static readonly StaticString ValidateDescCannotAfford = new StaticString("%TroopManagementWindowValidateButtonDescriptionCannotAfford");

	public Boolean HasRedistribution { get { return this.operationRedistribution.HasModification; } }
	public Boolean HasUpgradePicked { get { return this.pickedUpgrades.Count > 0; } }
	public Boolean HasModification { get { return this.HasUpgradePicked || this.HasRedistribution; } }

	private IEndTurnService EndTurnService
	{
		get { return this.privateEndTurnService; }
		// Unsubscribes from the old service before subscribing to the new one, so setting null in
		// OnEndHide detaches the handler and repeated shows add no duplicate subscriptions.
		set
		{
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null)
			{
				this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	private IEndTurnService privateEndTurnService;

	protected override System.Collections.IEnumerator Load()
	{
		yield return base.Load();

		for (Int32 i = 0; i < GroundBattle.TroopTypeCount; i++)
		{
			GroundBattleTroopType troopType = (GroundBattleTroopType)i;

			this.CreateTroopTypeLine(troopType);
		}

		// Created only after every line exists, because it takes the whole array.
		this.repartiterManager = new GroundTroopRepartiterManager(this.troopTypesLines);
		this.repartiterManager.RepartitionChanged += this.OnRepartitionChanged;
	}

	protected override void Unload()
	{
		if (this.troopTypesLines != null)
		{
			for (Int32 i = 0; i < GroundBattle.TroopTypeCount; i++)
			{
				this.troopTypesLines[i].Clear();
			}

			this.troopTypesLines = null;
		}

		if (this.repartiterManager != null)
		{
			this.repartiterManager.Clear();
			this.repartiterManager = null;
		}

		base.Unload();
	}

	protected override void OnBeginShow(Boolean instant)
	{
		base.OnBeginShow(instant);

		this.EndTurnService = Services.GetService<IEndTurnService>();

		// Binding the empire also resets all pending edits, so each show starts clean.
		this.OnPlayerEmpireChanged(Gui.PlayerEmpire);

		IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
		if (prismGameService != null)
		{
			prismGameService.Notify(PrismDataType.ScreenOpened, this.name);
		}
	}

	protected override void Refresh()
	{
		base.Refresh();

		this.EmpireResources.RefreshNow();

		this.UpdateBottomButtons();
	}

	protected override void OnEndHide()
	{
		this.EndTurnService = null;

		this.Reset();

		this.EmpireResources.Unbind();
		this.EmpireResources.Hide();

		this.departmentOfDefense = null;
		this.departmentOfTreasury = null;

		base.OnEndHide();
	}

	private void BindEmpire(Empire empire)
	{
		// Clears edits left from the previous binding before any department changes.
		this.Reset();

		if (empire != null)
		{
			this.EmpireResources.Show();
			this.EmpireResources.Bind(empire, Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>());
			this.EmpireResources.RefreshNow();

			this.departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
			this.departmentOfTreasury = empire.GetAgency<DepartmentOfTheTreasury>();

			for (Int32 i = 0; i < this.troopTypesLines.Length; i++)
			{
				this.troopTypesLines[i].BindEmpire(empire);
			}

			// Runs again after the lines are bound to the new empire, so their reset and the
			// recomputed cost use it.
			this.Reset();
		}
		else
		{
			this.departmentOfDefense = null;

			this.EmpireResources.Hide();
			this.EmpireResources.Unbind();
		}

		// Null when there is no empire, matching the field.
		this.repartiterManager.DepartmentOfDefense = this.departmentOfDefense;
	}

	private void CreateTroopTypeLine(GroundBattleTroopType troopType)
	{
		AgeTransform newLine = null;

		// Each child is named after the troop type plus a suffix, one child per table.
		newLine = this.RepartitersTable.InstantiateChild(this.RepartiterPrefab, troopType.ToString() + "Repartiter");
		GroundTroopRepartiter repartiter = newLine.GetComponent<GroundTroopRepartiter>();
		Gui.AssertNotNull(repartiter);

		newLine = this.DescriptionsTable.InstantiateChild(this.DescriptionPrefab, troopType.ToString() + "Description");
		GroundTroopDescription description = newLine.GetComponent<GroundTroopDescription>();
		Gui.AssertNotNull(description);

		newLine = this.UpgradeListsTable.InstantiateChild(this.UpgradeListPrefab, troopType.ToString() + "UpgradeList");
		GroundTroopUpgradeList upgradeList = newLine.GetComponent<GroundTroopUpgradeList>();
		Gui.AssertNotNull(upgradeList);

		// Stored at its enum index, the same index RefreshWeight and Reset use.
		this.troopTypesLines[(Int32)troopType] = new GroundTroopManagementLine(troopType, repartiter, description, upgradeList);
		this.troopTypesLines[(Int32)troopType].UpgradeSelectionChanged += this.GroundTroopManagementLine_UpgradeSelectionChanged;
	}

	/// <summary>
	/// With no picks and zero deltas, the closing RefreshCost hides the cost group and disables
	/// Reset and Validate.
	/// </summary>
	private void Reset()
	{
		this.pickedUpgrades.Clear();
		this.pickedUpgradesDesc.Clear();

		this.operationUpgrades.Clear();
		this.operationRedistribution.ResetDeltas();

		for (Int32 i = 0; i < this.TroopTypesCount; i++)
		{
			this.troopTypesLines[i].Reset();
		}

		this.repartiterManager.Reset();

		this.RefreshCost();
	}

	/// <summary>
	/// Each delta is the repartitioned weight minus the current weight; for example current 10 and
	/// slider 12 gives +2. The assert checks that the totals match exactly, so the deltas sum to
	/// zero.
	/// </summary>
	private void RefreshWeight()
	{
		Single realTotalWeight = this.departmentOfDefense.GetTroopTotalWeight();
		Single repartiteTotalWeight = 0f;

		for (Int32 i = 0; i < GroundBattle.TroopTypeCount; i++)
		{
			GroundBattleTroopType troopType = (GroundBattleTroopType)i;

			Single repartiteWeight = this.repartiterManager.GetCurrentWeight(troopType);
			Single delta = repartiteWeight - this.departmentOfDefense.GetTroopWeight(troopType);

			this.operationRedistribution.SetDelta(troopType, delta);

			repartiteTotalWeight += repartiteWeight;
		}

		Gui.Assert(realTotalWeight == repartiteTotalWeight);

		// Costed here with true against the department's empire; RefreshCost recomputes with false
		// against the player empire.
		this.operationRedistribution.ComputeCost((Empire)this.departmentOfDefense.Empire, true);
		this.RefreshCost();
	}

	/// <summary>
	/// Expands each picked upgrade name into its descriptor names and passes that set to every
	/// line's Refresh; an unknown name is logged and skipped.
	/// </summary>
	private void RefreshUpgrades()
	{
		this.isRefreshingUpgrades = true;

		if (this.departmentOfDefense != null)
		{
			this.pickedUpgradesDesc.Clear();

			foreach (StaticString upgradeName in this.pickedUpgrades)
			{
				ManpowerUpgradeDefinition upgradeDefinition = null;

				if (!this.departmentOfDefense.TryGetManpowerUpgrade(upgradeName, out upgradeDefinition))
				{
					Gui.LogError("Unknown upgrade {0}", upgradeName);
					continue;
				}

				foreach (Cyrotor.Unity.Simulation.SimulationDescriptor descriptor in upgradeDefinition.Descriptors)
				{
					this.pickedUpgradesDesc.Add(descriptor.Name);
				}
			}

			for (Int32 i = 0; i < this.TroopTypesCount; i++)
			{
				this.troopTypesLines[i].Refresh(this.pickedUpgradesDesc);
			}

			this.pickedUpgradesDesc.Clear();
		}

		this.isRefreshingUpgrades = false;
	}

	/// <summary>
	/// The redistribution is appended last so AggregateCosts includes it, then removed from the
	/// end, keeping the list upgrade-only for the cast in the selection handler.
	/// </summary>
	private void RefreshCost()
	{
		this.totalCost = null;

		if (this.HasModification)
		{
			if (this.HasRedistribution)
			{
				this.operationUpgrades.Add(this.operationRedistribution);
			}

			for (Int32 i = 0; i < this.operationUpgrades.Count; i++)
			{
				this.operationUpgrades[i].ComputeCost(Gui.PlayerEmpire, false);
			}

			this.totalCost = ManpowerOperation.AggregateCosts(this.operationUpgrades);

			if (this.HasRedistribution)
			{
				this.operationUpgrades.RemoveAt(this.operationUpgrades.Count - 1);
			}
		}

		if (this.totalCost != null && this.totalCost.Length > 0)
		{
			this.CostGroup.Visible = true;
			// Destroying and reserving again leaves exactly one item per cost entry.
			this.CostTable.DestroyAllChildren();
			this.CostTable.ReserveChildren(this.totalCost.Length, this.ResourceItemPrefab.transform, "Item");
			this.CostTable.RefreshChildrenArray(this.totalCost, this.RefreshResourceItemCost);
		}
		else
		{
			this.CostGroup.Visible = false;
		}

		this.UpdateBottomButtons();
	}

	private void RefreshResourceItemCost(AgeTransform tableItem, ConstructionResourceStock resource, Int32 index)
	{
		ResourceItem resourceItem = tableItem.GetComponent<ResourceItem>();
		// Binds each item to the resource name and its cost amount for the player empire.
		GuiLocatedResource newAmount = new GuiLocatedResource(resource.PropertyName, Gui.PlayerEmpire.SimulationObject, this.departmentOfTreasury);
		resourceItem.Bind(newAmount, resource.Stock, true, true);
	}

	private Boolean CanAffordModifications()
	{
		if (this.totalCost != null)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>();
			for (Int32 i = 0; i < this.totalCost.Length; i++)
			{
				// The cost is negated into a minimum transfer, e.g. 50 becomes -50; any resource
				// that cannot cover its transfer makes the whole check fail.
				Single sourceTransferMinimum = -this.totalCost[i].Stock;
				if (!departmentOfTheTreasury.IsTransferOfResourcePossible(Gui.PlayerEmpire.SimulationObject, this.totalCost[i].PropertyName, ref sourceTransferMinimum))
				{
					return false;
				}
			}
		}
		return true;
	}

	private void UpdateBottomButtons()
	{
		Boolean hasModification = this.HasModification;
		Boolean canAfford = this.CanAffordModifications();

		this.ResetButton.Enable = hasModification;
		// Validate also waits for the client state to be ready; state-change events mark the
		// window dirty so this runs again.
		this.ValidateButton.Enable = hasModification && canAfford && Gui.GuiGameWindowService.IsCurrentClientStateReady();
		this.ValidateButton.AgeTransform.AgeTooltip.Content = Gui.Localize(GroundTroopManagementModalWindow.ValidateDesc);
		if (!canAfford)
		{
			// Appends the localized cannot-afford line in red after the normal description.
			this.ValidateButton.AgeTransform.AgeTooltip.Content += "\n#E73C3C#" + Gui.Localize(GroundTroopManagementModalWindow.ValidateDescCannotAfford) + Gui.RevertString;
		}
	}

	private void OnCancelCb()
	{
		this.Reset();
		Gui.GuiService.HideWindow(this);
	}

	private void OnResetCb()
	{
		this.Reset();
	}

	private void OnValidateCb()
	{
		if (this.HasModification && this.CanAffordModifications())
		{
			// A ManpowerRedistribution built from the current one goes into the order; GlobalDelta
			// away from zero means the deltas no longer cancel out.
			ManpowerRedistribution addedRedistribution = new ManpowerRedistribution(this.operationRedistribution);

			if (this.HasRedistribution)
			{
				this.operationUpgrades.Add(addedRedistribution);

				if (!Mathf.Approximately(addedRedistribution.GlobalDelta, 0f))
				{
					Gui.LogWarning("Weight balancing is apparently not preserved.");
				}
			}

			// The array holds the upgrades first and the redistribution, if any, last.
			Order order = new OrderManageManpower(Gui.PlayerEmpire.Index, this.operationUpgrades.ToArray());

			Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);

			if (this.HasRedistribution)
			{
				this.operationUpgrades.RemoveAt(this.operationUpgrades.Count - 1);
			}
		}
		else
		{
			// Even on this path the window resets and closes.
			Gui.LogError("Invalid operation detected");
		}

		this.Reset();
		Gui.GuiService.HideWindow(this);
	}

	/// <summary>
	/// Selecting adds a costed ManpowerUpgrade only for a new name; deselecting removes every
	/// matching entry, scanning backward so RemoveAt skips nothing.
	/// </summary>
	private void GroundTroopManagementLine_UpgradeSelectionChanged(StaticString upgradeName, Boolean selected)
	{
		if (selected)
		{
			if (this.pickedUpgrades.Add(upgradeName))
			{
				ManpowerUpgrade upgrade = new ManpowerUpgrade(upgradeName);
				upgrade.ComputeCost(Gui.PlayerEmpire, false);

				this.operationUpgrades.Add(upgrade);
				this.hasUpgradeStateChanged = true;
			}
		}
		else if (this.pickedUpgrades.Remove(upgradeName))
		{
			for (Int32 i = this.operationUpgrades.Count - 1; i >= 0; i--)
			{
				if (((ManpowerUpgrade)this.operationUpgrades[i]).UpgradeName == upgradeName)
				{
					this.operationUpgrades.RemoveAt(i);
				}
			}

			this.hasUpgradeStateChanged = true;
		}

		if (!this.isRefreshingUpgrades)
		{
			// Passes repeat while the lines report changes, capped at twice the number of defined
			// upgrades; with 5 upgrades at most 10 passes run, and hitting the cap trips the
			// assert.
			Int32 maxPasses = 2 * Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().ManpowerUpgrades.Length;
			Int32 pass = 0;
			for (; this.hasUpgradeStateChanged && pass < maxPasses; pass++)
			{
				this.hasUpgradeStateChanged = false;
				this.RefreshUpgrades();
			}
			Game.Assert(pass < maxPasses, "Stuck in a refresh loop");

			this.RefreshCost();
		}
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		this.BindEmpire(playerEmpire);
	}

	private void OnRepartitionChanged()
	{
		this.RefreshWeight();
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Only these two turn states mark the window dirty, which reruns UpdateBottomButtons
		// through Refresh.
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
		{
			this.Dirty = true;
		}
	}
}
