/*
 * Rebellion suppression paid with the luxury resource that the star system names for rebellion, at
 * a cost read from the Senate. Triggering applies the base effects first. It then posts a resource
 * transfer order of minus the cost for the empire, through the active player controller.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class RebellionSuppressionAction_InvestLuxury : RebellionSuppressionAction
{
    private DepartmentOfTheTreasury departmentOfTheTreasury;

    public override StaticString ResourceName
    {
        get
        {
            return this.StarSystem.RebellionLuxuryResourceName;
        }
    }

    public RebellionSuppressionAction_InvestLuxury(ColonizedStarSystem starSystem)
        : base(starSystem)
    {
    }

    public override void TriggerAction()
    {
        base.TriggerAction();
        float value = this.GetCost();
        var orderTransferResource = new OrderTransferResource(this.StarSystem.Empire.Index, ResourceName, -value);
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        playerControllerRepositoryService.ActivePlayerController.PostOrder(orderTransferResource);
    }

    public override bool CanAffordCost()
    {
        // A null or empty resource name means there is nothing to pay with, so this check returns
        // false.
        if (StaticString.IsNullOrEmpty(ResourceName))
        {
            return false;
        }
        
        if (departmentOfTheTreasury == null)
        {
            departmentOfTheTreasury = StarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
        }

        var requiredCost = GetCost();
        float resourceStock;
        departmentOfTheTreasury.TryGetResourceStockValue(StarSystem.Empire.SimulationObject, ResourceName, out resourceStock, false);

        return resourceStock >= requiredCost;
    }

    public override float GetCost()
    {
        if (Senate == null)
        {
            // Without a Senate the cost is infinite, so any finite stock fails the affordability
            // check.
            return float.PositiveInfinity;
        }

        return Senate.GetPropertyValue(SimulationProperties.Senate.RebellionSuppressionActionInvestLuxuryCost);
    }

    public override void Release()
    {
        base.Release();
        // The cached treasury is dropped along with the base references.
        this.departmentOfTheTreasury = null;
    }
}
