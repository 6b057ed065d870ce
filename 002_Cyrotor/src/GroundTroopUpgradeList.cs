/*
 * Builds the chain of upgrade items and links for one troop type from an empire's
 * DepartmentOfDefense, and re-raises each item's selection change as its own event.
 * RefreshUpgrades and Reset pass straight to every item and do nothing before the first
 * BindEmpire.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundTroopUpgradeList : GroundTroopParametrer
{
    #region Event
    public event Action<StaticString, bool> UpgradeSelectionChanged;
    #endregion

    #region Methods
    public void BindEmpire(Empire empire)
    {
        this.upgradesCache.Clear();
        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        ManpowerUpgradeDefinition item;
        // Indexes start at 1 and are read until TryGetManpowerUpgrade fails, so the chain ends at
        // the first missing index.
        for (int i = 1; departmentOfDefense.TryGetManpowerUpgrade(base.TroopType, i, out item); i++)
        {
            this.upgradesCache.Add(item);
        }
        // Children are rebuilt only when the upgrade count changes; otherwise the existing items,
        // links and subscriptions are reused and just rebound below. Old links are unbound first,
        // dropping their subscriptions to items about to be destroyed.
        if (this.upgradeItems == null || this.upgradesCache.Count != this.upgradeItems.Length)
        {
            if (this.upgradeLinks != null)
            {
                for (int j = 0; j < this.upgradeLinks.Length; j++)
                {
                    this.upgradeLinks[j].Unbind();
                }
            }
            this.UpgradeGroup.DestroyAllChildren();
            this.UpgradeGroup.ReserveChildren(this.upgradesCache.Count, this.GroundTroopUpgradePrefab.transform, "Item");
            this.upgradeItems = base.GetComponentsInChildren<GroundTroopUpgrade>();
            // Items are arranged before any link is bound, because Bind calls Refresh, which reads
            // item positions.
            this.UpgradeGroup.ArrangeChildren(false);
            this.LinkGroup.DestroyAllChildren();
            // n upgrades need n - 1 links; link k joins item k to item k + 1.
            this.LinkGroup.ReserveChildren(this.upgradesCache.Count - 1, this.LinkPrefab.transform, "Item");
            this.upgradeLinks = this.LinkGroup.GetComponentsInChildren<GroundTroopUpgradeLink>();
            for (int k = 0; k < this.upgradeItems.Length; k++)
            {
                this.upgradeItems[k].UpgradeSelectionChanged += this.Upgrade_OnToggledCb;
                if (k < this.upgradeItems.Length - 1)
                {
                    this.upgradeLinks[k].Bind(this.upgradeItems[k], this.upgradeItems[k + 1]);
                }
            }
        }
        for (int l = 0; l < this.upgradeItems.Length; l++)
        {
            this.upgradeItems[l].Bind(base.TroopType, this.upgradesCache[l]);
        }
        // Links are refreshed after the items are bound, so their enable state and colour follow
        // the new upgrade states.
        for (int m = 0; m < this.upgradeLinks.Length; m++)
        {
            this.upgradeLinks[m].Refresh();
        }
        this.upgradesCache.Clear();
    }

    public void RefreshUpgrades(HashSet<StaticString> upgrades = null)
    {
        if (this.upgradeItems != null)
        {
            for (int i = 0; i < this.upgradeItems.Length; i++)
            {
                this.upgradeItems[i].RefreshState(upgrades);
            }
        }
    }

    public void Reset()
    {
        if (this.upgradeItems != null)
        {
            for (int i = 0; i < this.upgradeItems.Length; i++)
            {
                this.upgradeItems[i].Reset();
            }
        }
    }

    private void Upgrade_OnToggledCb(StaticString upgradeName, bool picked)
    {
        if (this.UpgradeSelectionChanged != null)
        {
            this.UpgradeSelectionChanged(upgradeName, picked);
        }
    }
    #endregion

    #region Fields
    public GameObject GroundTroopUpgradePrefab;
    public AgeTransform UpgradeGroup;
    public GameObject LinkPrefab;
    public AgeTransform LinkGroup;
    private GroundTroopUpgrade[] upgradeItems;
    private GroundTroopUpgradeLink[] upgradeLinks;
    private List<ManpowerUpgradeDefinition> upgradesCache = new List<ManpowerUpgradeDefinition>();
    #endregion
}
