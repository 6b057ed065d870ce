/*
 * Button for one trading company improvement. It shows the improvement's icon, a title tooltip and
 * the formatted costs, and it is enabled only when the company can afford every cost. A click
 * sends OnClickImprovement with the improvement to the parent object.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class TradeCompanyImprovementButton : TradeCompanyImprovementItem
{
    public AgePrimitiveLabel CostLabel;
    public AgeTooltip ButtonTooltip;

    public override void Bind(TradingCompanyImprovementDefinition improvement, GameObject parent)
    {
        base.Bind(improvement, parent);

        this.ImprovementIcon.Image = Gui.GetTexture(this.improvement.Name, Gui.ImageSize.Small);
    }

    public override void Refresh(TradingCompany tradingCompany)
    {
        this.ButtonTooltip.Content = Gui.GetTitle(this.improvement.Name);
        this.CostLabel.Text = Gui.FormatCosts(this.improvement, tradingCompany);

        bool enabled = true;
        // Null costs leave the button enabled; the loop stops at the first cost the company cannot
        // afford.
        if (this.improvement.Costs != null)
        {
            for (int i = 0; i < this.improvement.Costs.Length; i++)
            {
                if (!DepartmentOfTheTreasury.CanAffordCost(tradingCompany, this.improvement, this.improvement.Costs[i]))
                {
                    enabled = false;
                    break;
                }
            }
        }

        this.AgeTransform.Enable = enabled;
    }

    #region Callbacks 
    void OnButtonClick(GameObject obj = null)
    {
        // Bind must run first, since both the improvement and the parent it stores are asserted
        // here.
        Gui.AssertNotNull(this.improvement);
        Gui.AssertNotNull(this.parent);

        this.parent.SendMessage("OnClickImprovement", this.improvement);
    }
    #endregion
}
