/*
 * Rebellion suppression paid in the EmpireManpower resource, with the cost read from the Senate.
 * Triggering applies the base effects, then posts a negative transfer order for the cost rounded
 * to an integer.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class RebellionSuppressionAction_InvestManpower : RebellionSuppressionAction
{
    public override StaticString ResourceName
    {
        get
        {
            return new StaticString("EmpireManpower");
        }
    }

    public RebellionSuppressionAction_InvestManpower(ColonizedStarSystem starSystem)
        : base(starSystem)
    {
    }

    public override void TriggerAction()
    {
        base.TriggerAction();
        // The order uses the rounded cost, so 12.6 becomes 13, while CanAffordCost compares the
        // unrounded cost with the stock.
        int value = UnityEngine.Mathf.RoundToInt(this.GetCost());
        var orderTransferResource = new OrderTransferResource(this.StarSystem.Empire.Index, ResourceName, -value);
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        playerControllerRepositoryService.ActivePlayerController.PostOrder(orderTransferResource);
    }

    public override bool CanAffordCost()
    {
        float cost = this.GetCost();
        // Affordability reads the empire's EmpireManpowerStock property; without a Senate the cost
        // is infinite and the check fails.
        float manpowerStock = this.StarSystem.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
        return manpowerStock >= cost;
    }

    public override float GetCost()
    {
        if (this.Senate == null)
        {
            return float.PositiveInfinity;
        }
        return this.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionSuppressionActionInvestManpowerCost);
    }
}
