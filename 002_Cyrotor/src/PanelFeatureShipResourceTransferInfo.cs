/*
 * Shows a ship's lifeforce leeching capacity and, when positive, its current transfer per turn.
 * Both come from a target implementing IShipResourceTransferInfoProvider and share the same
 * localized leeching format.
 */
using Cyrotor.Extensions;

public class PanelFeatureShipResourceTransferInfo : GuiPanelFeature
{
    public AgePrimitiveLabel LeechingCapacityValue;

    public AgeTransform LeechingValueGroup;

    public AgePrimitiveLabel LeechingValue;

    public PanelFeatureShipResourceTransferInfo()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
            return;
        }
        IShipResourceTransferInfoProvider transferInfoProvider = this.target as IShipResourceTransferInfoProvider;
        if (transferInfoProvider == null)
        {
            this.FailAndHide("Target '{0}' is not a IShipResourceTransferInfoProvider.", new object[] { this.target });
            return;
        }
        float maximumLifeforceTransferPerTurn = transferInfoProvider.MaximumLifeforceTransferPerTurn;
        // A capacity of zero or less hides the panel, and the method then continues writing the
        // labels.
        if (maximumLifeforceTransferPerTurn <= 0f)
        {
            base.AgeTransform.Visible = false;
        }
        this.LeechingCapacityValue.Text = Gui.Localize("%PanelFeatureLeechingFormat", new object[] { maximumLifeforceTransferPerTurn.ToString(0, false, true) });
        float lifeforceTransferPerTurn = transferInfoProvider.LifeforceTransferPerTurn;
        // A transfer of zero or less hides only the value group; a positive one shows the group
        // with its text.
        if (lifeforceTransferPerTurn <= 0f)
        {
            this.LeechingValueGroup.Visible = false;
        }
        else
        {
            this.LeechingValueGroup.Visible = true;
            this.LeechingValue.Text = Gui.Localize("%PanelFeatureLeechingFormat", new object[] { lifeforceTransferPerTurn.ToString(0, false, true) });
        }
        // Arranged last, so the layout follows the value group's visibility.
        base.AgeTransform.ArrangeChildren(false);
    }
}
