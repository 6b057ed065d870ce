using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Offers a bunch of helpers to auto upgrade ship designs.
/// </summary>
public static class ShipDesignAutoUpgradeExtention
{
    /// <summary>
    /// Check whether at least one ship slot can be updated to a better module.
    /// </summary>
    /// <param name="shipDesign">
    /// Ship design to execute the check on.
    /// </param>
    /// <returns>
    /// Whether one or more of the ship's modules can be upgraded to a higher level.
    /// </returns>
    public static bool CanAutoUpgradeShipDesign(this ShipDesign shipDesign)
    {
        // The prerequisite check reads shipDesign.Ship.PrerequisiteContext, so a design with no
        // ship is rejected before any slot is examined.
        if (!CheckShipDesign(shipDesign))
        {
            return false;
        }

        var shipDesignLayout = shipDesign.Layout;
        for (var slotIndex = 0; shipDesignLayout.Slots.Count > slotIndex; slotIndex++)
        {
            var slot = shipDesignLayout.Slots[slotIndex];

            if (slot == null || slot.ModuleDefinition == null)
            {
                continue;
            }

            ModuleDefinition bestModule;
            if (TryGetBestAvailableModuleOfFamily(shipDesign, slot.ModuleDefinition, out bestModule))
            {
                // One upgradable slot is enough, so the scan stops at the first hit.
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Updates the <paramref name="shipDesign"/> to the best available modules, according to the prerequisites.
    /// </summary>
    /// <param name="shipDesign">The ship design to upgrade.</param>
    /// <param name="playerController">
    /// The controller (or null if no orders are to be actually assigned).
    /// </param>
    /// <param name="incrementDisplayedRevision">
    /// Whether the revision should be increased.
    /// </param>
    /// <returns>The number of changed modules.</returns>
    public static int AutoUpgradeShipDesign(this ShipDesign shipDesign, PlayerController playerController, bool incrementDisplayedRevision = true)
    {
        if (!CheckShipDesign(shipDesign))
        {
            return 0;
        }

        // The upgrade is applied to a copy with a zero GUID, so the passed design is never
        // modified and changes reach the game only through the posted order.
        var newShipDesign = new ShipDesign(GameEntityGUID.Zero, shipDesign.Model);
        newShipDesign.BuildShipDesignFromModel(shipDesign);
        newShipDesign.BindEmpire(shipDesign.Empire);

        var updatedModuleCount = 0;

        var shipDesignLayout = newShipDesign.Layout;

        for (var slotIndex = 0; shipDesignLayout.Slots.Count > slotIndex; slotIndex++)
        {
            var slot = shipDesignLayout.Slots[slotIndex];

            if (slot == null || slot.ModuleDefinition == null)
            {
                continue;
            }

            ModuleDefinition bestModule;
            // Prerequisites are checked against the original design, because the copy is only a
            // temporary holder.
            if (TryGetBestAvailableModuleOfFamily(shipDesign, slot.ModuleDefinition, out bestModule))
            {
                // silentSlot is true, so editing listeners are not rebound from here; each slot
                // gets its own check when the loop reaches it.
                slot.BindModule(bestModule, true, true);
                updatedModuleCount++;
            }
        }

        // With no controller, or with nothing upgraded, no order is posted, but the count is still
        // returned so callers can preview the result.
        if (playerController != null && updatedModuleCount > 0)
        {
            ApplyShipDesign(playerController, newShipDesign, incrementDisplayedRevision);
        }

        // The empire is detached from the temporary copy after the order has been built.
        newShipDesign.BindEmpire(null);

        return updatedModuleCount;
    }

    private static bool CheckShipDesign(ShipDesign shipDesign)
    {
        if (shipDesign.Ship == null)
        {
            Game.LogWarning("Ship design #{0} '{1}' cannot be updated, because it has no ship attached.", shipDesign.GUID, shipDesign.Name);
            return false;
        }
        
        return true;
    }

    private static readonly string[] ModulePrerequisiteFlags = { "Edition" };

    /// <summary>
    /// Keeps the highest-level module of the same family whose prerequisites pass. Each accepted
    /// candidate raises the bar: from a level 1 reference, if candidates at levels 3 and then 2
    /// both pass, 3 is kept and 2 is skipped because 2 &lt;= 3. Equal levels never replace the
    /// current choice.
    /// </summary>
    private static bool TryGetBestAvailableModuleOfFamily(ShipDesign shipDesign, ModuleDefinition referenceModule, out ModuleDefinition bestModule)
    {
        var modules = Databases.GetDatabase<ModuleDefinition>(false);

        bestModule = referenceModule;

        foreach (var newModule in modules)
        {
            if (newModule.Family != bestModule.Family || newModule.Level <= bestModule.Level)
            {
                continue;
            }

            // Perform the prerequisites check.
            if (PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(shipDesign.Ship.PrerequisiteContext, newModule, null, ModulePrerequisiteFlags))
            {
                bestModule = newModule;
            }
        }

        // This is a reference comparison, so the result is true only when a strictly higher-level
        // module was chosen.
        return bestModule != referenceModule;
    }

    private static void ApplyShipDesign(PlayerController playerController, ShipDesign shipDesign, bool incrementDisplayedRevision)
    {
        var orderCreateDesign = new OrderCreateShipDesign(shipDesign.Empire.Index, shipDesign, incrementDisplayedRevision);
        playerController.PostOrder(orderCreateDesign);
    }
}
