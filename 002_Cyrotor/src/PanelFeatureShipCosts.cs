/*
 * Extends the cost panel with a manpower line. After the base binding, it reads the optional
 * manpower cost stat from the target as IShipInfoProvider and rearranges the children.
 */
using Cyrotor;

public class PanelFeatureShipCosts : PanelFeatureCosts
{
    public AgePrimitiveLabel ManpowerCostLabel;

    public PanelFeatureShipCosts()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        IShipInfoProvider shipInfoProvider = this.target as IShipInfoProvider;
        Gui.AssertNotNull(shipInfoProvider);
        this.ManpowerCostLabel.Text = string.Format("{0} [manPower]", shipInfoProvider.GetStatValue("ShipStatManpowerOptionalCost", false));
        base.AgeTransform.ArrangeChildren(false);
    }
}
