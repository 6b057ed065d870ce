/*
 * Represents buying one named manpower upgrade. The definition is looked up by name in the
 * ManpowerUpgradeDefinition database, either at construction or lazily through UpgradeDefinition
 * after Unpack. ComputeCost takes the definition's empire-specific stocks, and Pack/Unpack carry
 * the name and every cost entry. CheckValidity rejects unknown or already unlocked upgrades, and
 * ApplyEffect unlocks the upgrade and refreshes the empire.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.IO;

#endregion

public class ManpowerUpgrade : ManpowerOperation
{
    public static readonly int Id = 1;

    StaticString upgradeName;

    ManpowerUpgradeDefinition upgrade;

    ConstructionResourceStock[] cost;

    public ManpowerUpgrade(StaticString upgradeName)
    {
        this.upgradeName = upgradeName;
        this.upgrade = this.FindUpgradeDefinition();
        Game.AssertNotNull(this.upgrade);
    }

    /// <summary>
    /// Used before Unpack; upgradeName and upgrade stay unset until Unpack and the lazy lookup fill
    /// them.
    /// </summary>
    public ManpowerUpgrade()
    {

    }

    #region Properties
    public override int OperationId
    {
        get
        {
            return Id;
        }
    }

    /// <summary>
    /// Never returns null: a cost not yet computed reads as an empty array, which AggregateCosts
    /// and ApplyCost treat as costing nothing.
    /// </summary>
    public override ConstructionResourceStock[] Cost
    {
        get
        {
            if (cost == null)
            {
                cost = new ConstructionResourceStock[0];
            }
            return cost;
        }
    }

    public StaticString UpgradeName
    {
        get { return upgradeName; }
    }

    public ManpowerUpgradeDefinition UpgradeDefinition
    {
        get
        {
            // Resolves lazily, so an instance built empty and then unpacked finds its definition
            // on first use.
            if (this.upgrade == null)
            {
                this.upgrade = this.FindUpgradeDefinition();
                Game.AssertNotNull(this.upgrade);
            }
            return this.upgrade;
        }
    }
    #endregion

    #region ManpowerOperation contract

    /// <summary>
    /// Format: the name, the entry count, then (resource name, stock) for each entry. Unlike
    /// ManpowerRedistribution, resource names are written.
    /// </summary>
    public override void Pack(BinaryWriter writer)
    {
        writer.Write((string)upgradeName);

        writer.Write(cost == null ? 0 : cost.Length);

        for (int i = 0; cost != null && i < cost.Length; i++)
        {
            writer.Write((string)cost[i].PropertyName);
            writer.Write(cost[i].Stock);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        this.upgradeName = reader.ReadString();

        int costLength = reader.ReadInt32();
        // A zero length leaves cost null, so a later ComputeCost still fills it.
        if (costLength > 0)
        {
            cost = new ConstructionResourceStock[costLength];
            for (int i = 0; i < costLength; i++)
            {
                cost[i] = new ConstructionResourceStock(reader.ReadString(), reader.ReadSingle());
            }
        }
    }

    public override bool CheckValidity(Empire empire)
    {
        var errorTag = string.Format("[{0}] OrderManageManpower preprocessor failed: '{1}'", empire, upgradeName);

        // Verify that operation is valid
        var upgrade = FindUpgradeDefinition();
        if (upgrade == null)
        {
            Game.LogWarning(errorTag + " is unknown");
            return false;
        }
        if (upgrade.IsUnlocked(empire))
        {
            Game.LogWarning(errorTag + " is already unlocked");
            return false;
        }

        return true;
    }

    public override void ApplyEffect(Empire empire)
    {
        DepartmentOfDefense department = empire.GetAgency<DepartmentOfDefense>();
        department.UnlockManpowerUpgrade(upgradeName);

        // Runs after the unlock call, so the refresh sees the unlocked upgrade.
        empire.Refresh(false);
    }

    public override void ComputeCost(Empire empire, bool overwrite = false)
    {
        if (overwrite || cost == null)
        {
            cost = UpgradeDefinition.BuildResourceStocks(empire);
        }
    }

    #endregion

    ManpowerUpgradeDefinition FindUpgradeDefinition()
    {
        var defDB = Databases.GetDatabase<ManpowerUpgradeDefinition>(false);
        ManpowerUpgradeDefinition manpowerUpgradeDefinition = null;
        // Leaves the result null when the name is absent; callers assert on it or report it.
        defDB.TryGetValue(this.upgradeName, out manpowerUpgradeDefinition);
        return manpowerUpgradeDefinition;
    }
}
