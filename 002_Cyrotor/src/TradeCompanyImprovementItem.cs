/*
 * Base for trading company improvement widgets. Bind stores the improvement and parent that
 * subclasses read in Refresh and in their callbacks, Unbind clears both, and Refresh does nothing
 * at this level.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class TradeCompanyImprovementItem : GuiBehaviour
{
    public enum ImprovementResourceType
    {
        Dust,
        Luxury

    }
    public AgePrimitiveLabel ImprovementLabel;
    public AgePrimitiveImage ImprovementIcon;
    public ImprovementResourceType ResourceType;

    protected GameObject parent;
    protected TradingCompanyImprovementDefinition improvement;

    public virtual void Bind(TradingCompanyImprovementDefinition improvement, GameObject parent)
    {
        this.improvement = improvement;
        this.parent = parent;
    }

    public virtual void Refresh(TradingCompany tradingCompany)
    {
    }

    public virtual void Unbind()
    {
        this.improvement = null;
        this.parent = null;
    }
}
