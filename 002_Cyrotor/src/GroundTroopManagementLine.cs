/*
 * Ties together the three widgets for one troop type: the repartiter, the description and the
 * upgrade list. The constructor binds all three to the type and relays the upgrade list's
 * selection events through its own UpgradeSelectionChanged event. Clear removes that subscription
 * and drops the widgets, so it must be the last call made on the line. Reset updates the lock
 * hints, description values and upgrades only when a player empire exists.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GroundTroopManagementLine
{
	public GroundTroopManagementLine(GroundBattleTroopType troopType, GroundTroopRepartiter repartiter, GroundTroopDescription description, GroundTroopUpgradeList upgrades)
	{
		this.TroopType = troopType;
		this.Repartiter = repartiter;
		this.description = description;
		this.Upgrades = upgrades;
		this.Repartiter.Bind(troopType);
		this.description.Bind(troopType);
		this.Upgrades.Bind(troopType);
		// Forwarding continues until Clear removes this subscription.
		this.Upgrades.UpgradeSelectionChanged += this.Upgrades_OnUpgradeSelectionChangedCb;
	}

	public event Action<StaticString, bool> UpgradeSelectionChanged;

	public GroundTroopRepartiter Repartiter { get; private set; }

	public GroundTroopUpgradeList Upgrades { get; private set; }

	public GroundBattleTroopType TroopType { get; private set; }

	public void Clear()
	{
		this.Upgrades.UpgradeSelectionChanged -= this.Upgrades_OnUpgradeSelectionChangedCb;
		this.Repartiter = null;
		this.description = null;
		this.Upgrades = null;
	}

	public void BindEmpire(Empire empire)
	{
		this.Upgrades.BindEmpire(empire);
	}

	public void Refresh(HashSet<StaticString> upgrades)
	{
		this.Upgrades.RefreshUpgrades(upgrades);
	}

	public void Reset()
	{
		if (Gui.PlayerEmpire != null)
		{
			// failureInfos is a reused list passed to the unlock check and then formatted into the
			// hint tooltips.
			bool isUnlocked = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().HasUnlockedTroopType(this.TroopType, this.failureInfos);
			if (!isUnlocked)
			{
				this.Repartiter.HintButton.Visible = true;
				this.Repartiter.HintButton.Enable = true;
				this.description.HintButton.Visible = true;
				this.description.HintButton.Enable = true;
				// The tooltip text is built once for the repartiter's hint and copied to the
				// description's hint, so both show the same content.
				this.Repartiter.HintButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(GroundTroopUpgrade.LockedTroopTypePrereq, this.failureInfos);
				this.description.HintButton.AgeTransform.AgeTooltip.Content = this.Repartiter.HintButton.AgeTransform.AgeTooltip.Content;
				Gui.FormatButtonHint(this.Repartiter.HintButton.AgeTransform, this.failureInfos, true);
				Gui.FormatButtonHint(this.description.HintButton.AgeTransform, this.failureInfos, true);
			}
			else
			{
				this.Repartiter.HintButton.Visible = false;
				this.description.HintButton.Visible = false;
			}
			this.description.RefreshValues();
			this.Upgrades.Reset();
		}
	}

	/// <summary>
	/// Re-raises the selection only when something is subscribed.
	/// </summary>
	private void Upgrades_OnUpgradeSelectionChangedCb(StaticString upgrade, bool picked)
	{
		if (this.UpgradeSelectionChanged != null)
		{
			this.UpgradeSelectionChanged(upgrade, picked);
		}
	}

	private GroundTroopDescription description;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();
}
