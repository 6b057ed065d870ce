/*
 * Keeps a star-system bonus in step with trade traffic. The base value of the outpost trade-route
 * crossing bonus is set to the number of trading routes passing through this system's node,
 * multiplied by the definition's growth multiplier. The count is taken when the action initializes
 * and again whenever the empire's commerce department reports a change to its trading companies or
 * their structures. Load finds that department and subscribes, and Release unsubscribes and drops
 * it.
 */
using System;
using System.Linq;

public class OutpostActionBoostGrowthWithTradeRoutes : OutpostAction
{
    private DepartmentOfCommerce departmentOfCommerce;

    public OutpostActionBoostGrowthWithTradeRoutesDefinition OutpostActionBoostGrowthWithTradeRoutesDefinition
    {
        get
        {
            return this.Definition as OutpostActionBoostGrowthWithTradeRoutesDefinition;
        }
    }

    public OutpostActionBoostGrowthWithTradeRoutes(ulong entityActionID, OutpostActionBoostGrowthWithTradeRoutesDefinition definition, ColonizedStarSystem initiator, EntityActionContext context)
        : base(entityActionID, definition, initiator, context)
    {
    }

    protected OutpostActionBoostGrowthWithTradeRoutes()
        : base()
    {
    }

    public override bool Load()
    {
        if (!base.Load())
        {
            return false;
        }
        Empire empire = base.Initiator.GetEmpire();
        this.departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
        if (this.departmentOfCommerce == null)
        {
            return false;
        }
        this.departmentOfCommerce.TradingCompanyCollectionChange += this.DepartmentOfCommerce_TradingCompanyCollectionChange;
        this.departmentOfCommerce.TradingCompanyStructureCollectionChanged += this.DepartmentOfCommerce_TradingCompanyStructureCreated;
        return true;
    }

    public override void Release()
    {
        if (this.departmentOfCommerce != null)
        {
            this.departmentOfCommerce.TradingCompanyCollectionChange -= this.DepartmentOfCommerce_TradingCompanyCollectionChange;
            this.departmentOfCommerce.TradingCompanyStructureCollectionChanged -= this.DepartmentOfCommerce_TradingCompanyStructureCreated;
            // Clearing the field makes any later refresh call a no-op.
            this.departmentOfCommerce = null;
        }
        base.Release();
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        // Runs after the base has set the start and end turns.
        this.RefreshNumberOfCrossingTradeRoutes();
    }

    private void DepartmentOfCommerce_TradingCompanyStructureCreated(object sender, TradingCompanyStructureCollectionChangedEventArgs e)
    {
        this.RefreshNumberOfCrossingTradeRoutes();
    }

    private void DepartmentOfCommerce_TradingCompanyCollectionChange(object sender, TradingCompanyCollectionChangeEventArgs e)
    {
        this.RefreshNumberOfCrossingTradeRoutes();
    }

    private void RefreshNumberOfCrossingTradeRoutes()
    {
        // Does nothing before Load has found the department or after Release.
        if (this.departmentOfCommerce != null)
        {
            var crossingTradeRoutes = this.departmentOfCommerce.GetTradingRoutesPassingThroughNode(this.ColonizedStarSystem.Node.NodePosition, true);
            int crossingTradeRoutesCount = crossingTradeRoutes.Count();
            // Example: 3 crossing routes with a multiplier of 2 set the base value to 6, and no
            // routes set it to 0; the system is refreshed afterwards.
            this.ColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OutpostActionTradeRoutesCrossingBonus, crossingTradeRoutesCount * this.OutpostActionBoostGrowthWithTradeRoutesDefinition.GrowthMultiplier);
            this.ColonizedStarSystem.Refresh(false);
        }
    }
}
