/*
 * Shows an improvement's medium icon. Each Refresh writes the company's current value of the
 * improvement's property as plain text.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class TradeCompanyImprovementCount : TradeCompanyImprovementItem
{
    public override void Bind(TradingCompanyImprovementDefinition improvement, GameObject parent)
    {
        base.Bind(improvement, parent);

        this.ImprovementIcon.Image = Gui.GetTexture(this.improvement.Name, Gui.ImageSize.Medium);
    }

    public override void Refresh(TradingCompany tradingCompany)
    {
        this.ImprovementLabel.Text = tradingCompany.GetPropertyValue(this.improvement.PropertyName).ToString();
    }
}
